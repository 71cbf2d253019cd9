using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Адрес IPv4: 4 байта в порядке записи (первый байт - первое число адреса).
    /// В XML сохраняется текстом.
    /// </summary>
    public class IpAddr
    {
        private const int SIZE = 4;

        private byte[] _addr;

        /// <summary>
        /// Текст "a.b.c.d". Текст, который не является адресом, дает 0.0.0.0.
        /// </summary>
        public string Text
        {
            get { return _addr[0] + "." + _addr[1] + "." + _addr[2] + "." + _addr[3]; }
            set
            {
                byte[] addr = new byte[SIZE];
                string[] parts = (value ?? "").Trim().Split('.');
                if (parts.Length == SIZE)
                {
                    for (int i = 0; i < SIZE; i++)
                    {
                        if (!byte.TryParse(parts[i], out addr[i]))
                        {
                            addr = new byte[SIZE];
                            break;
                        }
                    }
                }
                _addr = addr;
            }
        }

        /// <summary>
        /// 4 байта адреса для раскладки блока
        /// </summary>
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return (byte[])_addr.Clone(); }
            set
            {
                _addr = new byte[SIZE];
                if (value != null)
                    Array.Copy(value, _addr, Math.Min(SIZE, value.Length));
            }
        }

        public IpAddr()
        {
            _addr = new byte[SIZE];
        }
    }
}
