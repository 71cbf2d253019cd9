/*
 * Holds a Bluetooth MAC address as colon-separated text, which is the only form written to XML,
 * and converts it to and from six bytes when asked. The byte view is recomputed from the text on
 * every read, and validation checks the text itself rather than the bytes.
 */
using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// MAC-адрес Bluetooth: текст "00:1A:7D:DA:71:13" или 6 байт в порядке текста
    /// </summary>
    public class BluetoothMac
    {
        public const int SIZE = 6;
        private const string EMPTY = "00:00:00:00:00:00";

        private string _macString = EMPTY;

        public string MacString
        {
            get { return _macString; }
            set { _macString = value; }
        }

        /// <summary>
        /// 6 байт адреса; текст, который не разбирается, дает нули
        /// </summary>
        [XmlIgnore]
        public byte[] Buffer
        {
            get
            {
                byte[] bytes = new byte[SIZE];
                // Text that does not split into exactly six parts gives all zero bytes; for
                // example "00:1A" has only two parts.
                string[] parts = (_macString ?? "").Split(':');
                if (parts.Length == SIZE)
                {
                    for (int i = 0; i < SIZE; i++)
                        bytes[i] = parts[i].ToByteEx(16);
                }
                return bytes;
            }
            set { _macString = Conv.BufferToAscii(value, ":"); }
        }

        public void ToMac(string mac)
        {
            _macString = mac;
        }

        /// <summary>
        /// Адрес задан: 6 шестнадцатеричных байт, не все нули и не все FF
        /// </summary>
        public bool IsValid()
        {
            string[] parts = (_macString ?? "").Split(':');
            if (parts.Length != SIZE)
                return false;
            bool allZero = true;
            bool allFf = true;
            foreach (string part in parts)
            {
                // Each part must be exactly two hex digits, so a single-digit part is rejected
                // even though it could be parsed as a number.
                if (part.Length != 2 || !Uri.IsHexDigit(part[0]) || !Uri.IsHexDigit(part[1]))
                    return false;
                allZero &= part == "00";
                allFf &= part.ToUpperInvariant() == "FF";
            }
            // All-zero and all-FF addresses are rejected; FF is compared case-insensitively, so
            // "ff" parts count too.
            return !allZero && !allFf;
        }

        public override string ToString()
        {
            return _macString;
        }
    }
}
