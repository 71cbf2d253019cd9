/*
 * Parses text into numbers without throwing. The integer parsers trim the text, drop a 0x prefix
 * in radix 16 and turn any exception into 0. The fractional parsers accept a point or a comma as
 * the decimal separator. GetBetween walks successive delimited fragments through a shared
 * position, and SplitEx treats null text as empty.
 */
using System;
using System.Globalization;

namespace SharpLib
{
    /// <summary>
    /// Разбор текста: при ошибке разбора возвращается 0
    /// </summary>
    public static class ExtensionString
    {
        public static int ToIntEx(this string text, int radix = 10)
        {
            try
            {
                // Null text fails at Trim in Prepare and lands in the catch, as does text outside
                // the int range or with digits invalid for the radix. A radix other than 2, 8, 10
                // or 16 also gives 0.
                return Convert.ToInt32(Prepare(text, radix), radix);
            }
            catch
            {
                return 0;
            }
        }

        public static byte ToByteEx(this string text, int radix = 10)
        {
            try
            {
                // Out-of-range text such as "300" overflows and gives 0, not a truncated byte.
                return Convert.ToByte(Prepare(text, radix), radix);
            }
            catch
            {
                return 0;
            }
        }

        public static UInt16 ToUInt16Ex(this string text, int radix = 10)
        {
            try
            {
                return Convert.ToUInt16(Prepare(text, radix), radix);
            }
            catch
            {
                return 0;
            }
        }

        public static UInt32 ToUInt32Ex(this string text, int radix = 10)
        {
            try
            {
                return Convert.ToUInt32(Prepare(text, radix), radix);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Дробное число; десятичный разделитель - точка или запятая
        /// </summary>
        public static float ToFloatEx(this string text)
        {
            return (float)text.ToDoubleEx();
        }

        public static double ToDoubleEx(this string text)
        {
            double value;
            // Commas become points before parsing with the invariant culture, so "1,5" and "1.5"
            // both give 1.5. Text that holds both, such as "1,234.5", becomes "1.234.5" and gives
            // 0.
            if (text != null && double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }

        /// <summary>
        /// Текст между start и end, начиная с позиции pos; pos переходит за end. null, если не найдено
        /// </summary>
        public static string GetBetween(this string text, string start, string end, ref int pos)
        {
            if (text == null || pos < 0 || pos >= text.Length)
                return null;
            int s = text.IndexOf(start, pos, StringComparison.Ordinal);
            if (s < 0)
                return null;
            s += start.Length;
            int e = text.IndexOf(end, s, StringComparison.Ordinal);
            if (e < 0)
                return null;
            // pos moves only on success, so repeated calls walk the text. In "a[1]b[2]" with "["
            // and "]" from 0, the first call returns "1" and sets pos to 4, and the next returns
            // "2". On any miss pos is left as it was.
            pos = e + end.Length;
            return text.Substring(s, e - s);
        }

        /// <summary>
        /// Разбиение по строке-разделителю
        /// </summary>
        public static string[] SplitEx(this string text, string separator)
        {
            if (text == null)
                return new string[0];
            // None keeps empty pieces: "a;;b" split by ";" gives three items, with an empty middle
            // one.
            return text.Split(new string[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// Текст задан: не null и не из одних пробелов
        /// </summary>
        public static bool IsValid(this string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        private static string Prepare(string text, int radix)
        {
            string value = text.Trim();
            if (radix == 16 && value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                value = value.Substring(2);
            return value;
        }
    }
}
