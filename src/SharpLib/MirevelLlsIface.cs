/*
 * Holds the baud rate of the fuel sensor interface and packs it as one explicitly little-endian
 * 32-bit field through Buffer. Factory sets the rate to 0.
 */
using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Интерфейс датчиков уровня топлива (LLS): скорость обмена, 0 - интерфейс выключен.
    /// TOTAL_SIZE байт: BaudRate 4.
    /// </summary>
    public class MirevelLlsIface
    {
        public const Int32 TOTAL_SIZE = 4;

        private UInt32 _baudRate;

        public UInt32 BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        /// <summary>
        /// XmlIgnore keeps the computed Buffer out of XML serialization, so only BaudRate is stored
        /// and loading XML never runs Write.
        /// </summary>
        [XmlIgnore]
        public Byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        public MirevelLlsIface()
        {
        }

        public void Factory()
        {
            BaudRate = 0;
        }

        private Byte[] Read()
        {
            ByteList list = new ByteList();
            // Because the endianness is given explicitly, 9600 (0x2580) is written as the bytes 80
            // 25 00 00.
            list.AddByte32(BaudRate, Endianess.Little);
            return list.Buffer;
        }

        private void Write(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            BaudRate = list.GetByte32(Endianess.Little);
        }
    }
}
