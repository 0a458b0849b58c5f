using System;
using System.Collections.Generic;
using System.Linq;

namespace EVBEBEX.Protocols
{
    public static class HelpersMain
    {
        /// <summary>
        /// Очищает строку от нулей
        /// </summary>
        /// <param name="value">строка</param>
        /// <returns>строка после очистки</returns>
        public static string NullDelete(string value)
        {
            // An empty or all-zero string becomes "0" rather than empty.
            var str = value.TrimStart('0');
            if (string.IsNullOrWhiteSpace(str))
            {
                return "0";
            }

            return str;
        }

        /// <summary>
        /// Добавляет к значению нули до указаной длинны
        /// </summary>
        /// <param name="value">значение</param>
        /// <param name="len">длинна</param>
        /// <returns>дополенная строка</returns>
        public static string NullAdd(string value, int len)
        {
            // Longer input keeps only its leftmost len characters: NullAdd("12345", 3) gives
            // "123".
            var text = value.PadLeft(len, '0');
            if (text.Length > len)
            {
                return text.Substring(0, len);
            }

            return text;
        }

        /// <summary>
        /// Возвращает true, если в строке содержится шестнадцатеричное число
        /// </summary>
        /// <param name="value">строка</param>
        /// <returns>true - шестнадцатиричное число</returns>
        public static Tuple<bool, string> NumIsHex(string value)
        {
            long num;
            if (long.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out num))
            {
                // The parsed value is returned in decimal, not hex, and cut to its first 8 digits:
                // "FFFFFFFF" gives 4294967295, trimmed to "42949672". A leading minus never
                // appears because HexNumber allows no sign.
                var text = num.ToString().Length <= 8 ? num.ToString() : num.ToString().Substring(0, 8);
                return Tuple.Create(true, text);
            }

            return Tuple.Create(false, value);
        }

        /// <summary>
        /// Преобразует строку в массив байт
        /// </summary>
        /// <param name="value">строка для преобразования</param>
        /// <returns>массив байт</returns>
        public static byte[] HextToBytes(string value)
        {
            // Takes characters in pairs from even offsets; an odd length makes the last Substring
            // throw. "0A1F" gives {0x0A, 0x1F}.
            return Enumerable.Range(0, value.Length).Where(e => e % 2 == 0).Select(e => System.Convert.ToByte(value.Substring(e, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// Возвращает hex строку к массиву байт
        /// </summary>
        /// <param name="value">массив байт</param>
        /// <returns>hex строка</returns>
        public static string BytesToHex(byte[] value) => BitConverter.ToString(value).Replace("-", string.Empty);

        /// <summary>
        /// Преобразует число в шестнадцатерий вид
        /// </summary>
        /// <param name="value">число для преобразования</param>
        /// <returns>число в 16-ом виде</returns>
        public static string IntToHex(this string value)
        {
            try
            {
                // Non-numeric or out-of-range input comes back unchanged, so the caller cannot
                // tell a failed conversion from a hex result.
                var num = int.Parse(value);
                return num.ToString("X");
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Преобразует число в шестнадцатерий вид
        /// </summary>
        /// <param name="value">число для преобразования</param>
        /// <returns>число в 16-ом виде</returns>
        public static string IntToHex(int value) => value.ToString("X");

        /// <summary>
        /// Преобразует число из 16-го вида
        /// </summary>
        /// <param name="value">число для преобразования</param>
        /// <returns>число в 10-ом виде</returns>
        public static int HexToInt(string value)
        {
            try
            {
                return int.Parse(value, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                // -1 marks a failed parse; the input "FFFFFFFF" also yields -1 as a real value, so
                // the two cannot be told apart.
                return -1;
            }
        }

        /// <summary>
        /// Заменяет значения в стандарте Адемко на читабельный вид
        /// </summary>
        /// <param name="value">строка</param>
        /// <returns>заменённая строка</returns>
        public static string AdemcoCodeReplace(string value)
        {
            // Only the first character is changed, 1 to E and 3 to R; an empty string makes
            // Substring throw.
            return value.Substring(0, 1).Replace("1", "E").Replace("3", "R") + value.Substring(1);
        }

        /// <summary>
        /// Возвращает всех доступных COM-портов
        /// </summary>
        /// <returns>COM-порты</returns>
        public static List<string> GetSerialPorts()
        {
            var list = new List<string>(System.IO.Ports.SerialPort.GetPortNames());
            list.Sort();
            return list;
        }

        /// <summary>
        /// Возвращает всех свободных COM-портов
        /// </summary>
        /// <returns>COM-порты</returns>
        public static List<string> GetFreeSerialPorts()
        {
            var list = new List<string>();
            // One SerialPort object is reused; a port counts as free if it opens, and a port that
            // fails to open is simply skipped.
            var serialPort = new System.IO.Ports.SerialPort();
            foreach (var text in GetSerialPorts())
            {
                try
                {
                    serialPort.PortName = text;
                    serialPort.Open();
                    list.Add(text);
                    serialPort.Close();
                }
                catch
                {
                }
            }

            list.Sort();
            return list;
        }
    }
}
