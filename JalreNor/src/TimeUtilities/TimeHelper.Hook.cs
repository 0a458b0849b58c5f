namespace TimeUtilities
{
    partial class TimeHelper
    {
        /// <summary>
        /// The protector's per-class hook, whose half is not part of this source: it does nothing.
        /// </summary>
        private static void exRoe7HTdrqr6oPCsv2(TimeHelper helper) { }
    }
}
