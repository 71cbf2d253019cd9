using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Фильтр событий одного канала телеметрии второго типа (DeviceBlockSibTelemEvents), того же
    /// индекса, что и канал в DeviceBlockSibTelem2Channels.TelemChannels. TOTAL_SIZE байт: IsEna 1,
    /// Distance 2, StopTime 2.
    /// </summary>
    public class MirevelTelemFilterEvents
    {
        public const Int32 TOTAL_SIZE = 1 + 2 + 2;

        private Byte _isEna;
        private UInt16 _distance;
        private UInt16 _stopTime;

        /// <summary>
        /// Фильтр включен (не 0)
        /// </summary>
        public Byte IsEna
        {
            get { return _isEna; }
            set { _isEna = value; }
        }

        /// <summary>
        /// Расстояние, м
        /// </summary>
        public UInt16 Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        /// <summary>
        /// Время стоянки, с
        /// </summary>
        public UInt16 StopTime
        {
            get { return _stopTime; }
            set { _stopTime = value; }
        }

        [XmlIgnore]
        public Byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        public MirevelTelemFilterEvents()
        {
        }

        public void Factory()
        {
            IsEna = 0;
            Distance = 0;
            StopTime = 0;
        }

        private Byte[] Read()
        {
            ByteList list = new ByteList();
            list.AddByte8(IsEna);
            list.AddByte16(Distance, Endianess.Little);
            list.AddByte16(StopTime, Endianess.Little);
            return list.Buffer;
        }

        private void Write(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            IsEna = list.GetByte8();
            Distance = list.GetByte16(Endianess.Little);
            StopTime = list.GetByte16(Endianess.Little);
        }
    }
}
