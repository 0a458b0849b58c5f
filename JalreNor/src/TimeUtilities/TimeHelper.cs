#region Using Directives

using System;

using Bootstrap;
using System.Runtime.CompilerServices;

#endregion

namespace TimeUtilities
{
    partial class TimeHelper
    {
        /// <summary>
        /// Metoda koja provjerava da li se vrijeme nalazi u datom intervalu
        /// </summary>
        /// <param name="kolikoVreme">Vrijeme koje provjeravamo</param>
        /// <param name="startNaSat">Od kada do kada zelimo da se nalazi to neko vrijeme</param>
        /// <param name="krajNaSat"> Do kada zelimo da se takvo vrijeme nalazi</param>
        /// <returns> true ako se nalazi u intervalu ili false ako se ne nalazi</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsWithinRange(
            DateTime kolikoVreme, DateTime startNaSat, DateTime krajNaSat)
        {
            // Both ends are inclusive, so a time equal to the start or the end counts as inside; a
            // start later than the end always gives false.
            return ((kolikoVreme >= startNaSat) && (kolikoVreme <= krajNaSat));
        }

        /// <summary>
        /// Metoda koja provjerava da li je dato trajanje izmedju dva zadata intervala
        /// </summary>
        /// <param name="trajanGovora">Trajanje govora koji zelimo da provjerimo</param>
        /// <param name="trajanOd">Od kojeg trajanja se nalazi</param>
        /// <param name="trajanDo"> Do kojeg trajanja se nalazi</param>
        /// <returns> true ako je u intervalu ili false ako nije </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsWithinDurationRange(
            TimeSpan trajanGovora, TimeSpan trajanOd, TimeSpan trajanDo)
        {
            // Same inclusive rule as for dates: a duration equal to either limit is inside.
            return ((trajanGovora >= trajanOd) && (trajanGovora <= trajanDo));
        }

        /// <summary>
        /// Metoda koja pretvara datum u broj sekundi od 1.1.1970.
        /// </summary>
        /// <param name="tmstmp">TimeStamp</param>
        /// <returns>Broj sekundi</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long ToUnixTimestamp(DateTime tmstmp)
        {
            // The epoch has an unspecified kind and the input is not converted, so the result is
            // only correct for a time already in UTC.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan span = (tmstmp - epoch);
            // Fractions are cut toward zero, e.g. 1970-01-01 00:00:01.9 gives 1 and a time 0.5 s
            // before the epoch gives 0.
            return (long)span.TotalSeconds;
        }

        /// <summary>
        /// Metoda koja nam vraca razlike izmedju izabranog datuma i ovog datuma
        /// </summary>
        /// <param name="udate">Datum cija razlika sekundi nam je potrebna</param>
        /// <returns>Sekunde razlike</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int SecondsSince(DateTime udate)
        {
            // Local time is used, so the input should be local time as well; a future date gives a
            // negative result.
            DateTime todayDate = DateTime.Now;
            TimeSpan span = (todayDate - udate);
            // The cast to int covers about 68 years of difference; larger spans do not fit in the
            // result.
            return (int)span.TotalSeconds;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TimeHelper()
        {
            InitializeSupport();
            exRoe7HTdrqr6oPCsv2(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeSupport()
        { RuntimeInitializer.PMUOY5RzuQDT0(); }
    }
}
