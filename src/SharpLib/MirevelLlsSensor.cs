/*
 * Holds one fuel level sensor's settings (enable flag, network address and interface index) and
 * packs them as three single bytes in that order through Buffer. Factory resets all three to 0,
 * which means not connected, address 0, interface index 0.
 */
using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Датчик уровня топлива (LLS). TOTAL_SIZE байт: LlsEnable 1, LlsAddr 1, LlsInterface 1.
    /// </summary>
    public class MirevelLlsSensor
    {
        public const Int32 TOTAL_SIZE = 3;

        private Byte _llsEnable;
        private Byte _llsAddr;
        private Byte _llsInterface;

        /// <summary>
        /// Датчик подключен (1)
        /// </summary>
        public Byte LlsEnable
        {
            get { return _llsEnable; }
            set { _llsEnable = value; }
        }

        /// <summary>
        /// Сетевой адрес датчика
        /// </summary>
        public Byte LlsAddr
        {
            get { return _llsAddr; }
            set { _llsAddr = value; }
        }

        /// <summary>
        /// Индекс интерфейса в DeviceBlockSibLls.LlsIfaces: 0 - RS-485 (у Mirag_DT_01 единственный,
        /// RS-232), 1 - RS-232
        /// </summary>
        public Byte LlsInterface
        {
            get { return _llsInterface; }
            set { _llsInterface = value; }
        }

        /// <summary>
        /// XmlIgnore keeps Buffer out of XML, so only the three byte properties are stored.
        /// </summary>
        [XmlIgnore]
        public Byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        /// <summary>
        /// The fields start at their default 0, the same values Factory sets.
        /// </summary>
        public MirevelLlsSensor()
        {
        }

        public void Factory()
        {
            LlsEnable = 0;
            LlsAddr = 0;
            LlsInterface = 0;
        }

        private Byte[] Read()
        {
            ByteList list = new ByteList();
            // The bytes carry no tags, so this order must match the order in Write: enable,
            // address, interface.
            list.AddByte8(LlsEnable);
            list.AddByte8(LlsAddr);
            list.AddByte8(LlsInterface);
            return list.Buffer;
        }

        private void Write(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // Each byte is taken as sent, with no range check on the interface index.
            LlsEnable = list.GetByte8();
            LlsAddr = list.GetByte8();
            LlsInterface = list.GetByte8();
        }
    }
}
