using System.Globalization;
using System.Text;

namespace SharpLib
{
    /// <summary>
    /// Преобразования значений и буферов в текст
    /// </summary>
    public static class Conv
    {
        public static string DoubleToStr(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Текст из байтов (кодировка ANSI по умолчанию, если не указана)
        /// </summary>
        public static string BufferToString(byte[] buffer, Encoding encoding)
        {
            if (buffer == null)
                return "";
            return (encoding ?? Encoding.Default).GetString(buffer);
        }

        /// <summary>
        /// Байты в шестнадцатеричном виде через разделитель, например "0A 1B"
        /// </summary>
        public static string BufferToAscii(byte[] buffer, string separator)
        {
            if (buffer == null)
                return "";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < buffer.Length; i++)
            {
                if (i > 0)
                    sb.Append(separator);
                sb.Append(buffer[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
