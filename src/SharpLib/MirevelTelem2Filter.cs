using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Фильтр одного канала телеметрии второго типа (DeviceBlockSibTelem2), того же индекса, что и
    /// канал в DeviceBlockSibTelem2Channels.TelemChannels. TOTAL_SIZE байт: TimeEna 1, TimeMax 4,
    /// DeltaEna 1, DeltaValue 4, DeltaTimeMin 4, LevelEna 1, LevelMax 4, LevelMin 4.
    /// </summary>
    public class MirevelTelem2Filter
    {
        public const Int32 TOTAL_SIZE = 1 + 4 + 1 + 4 + 4 + 1 + 4 + 4;

        private Boolean _timeEna;
        private Single _timeMax;
        private Boolean _deltaEna;
        private Single _deltaValue;
        private Single _deltaTimeMin;
        private Boolean _levelEna;
        private Single _levelMax;
        private Single _levelMin;

        /// <summary>
        /// Отправка не реже, чем раз в TimeMax секунд
        /// </summary>
        public Boolean TimeEna
        {
            get { return _timeEna; }
            set { _timeEna = value; }
        }

        public Single TimeMax
        {
            get { return _timeMax; }
            set { _timeMax = value; }
        }

        /// <summary>
        /// Отправка при изменении на DeltaValue, но не чаще, чем раз в DeltaTimeMin секунд
        /// </summary>
        public Boolean DeltaEna
        {
            get { return _deltaEna; }
            set { _deltaEna = value; }
        }

        public Single DeltaValue
        {
            get { return _deltaValue; }
            set { _deltaValue = value; }
        }

        public Single DeltaTimeMin
        {
            get { return _deltaTimeMin; }
            set { _deltaTimeMin = value; }
        }

        /// <summary>
        /// Отправка при выходе значения за пределы LevelMin..LevelMax
        /// </summary>
        public Boolean LevelEna
        {
            get { return _levelEna; }
            set { _levelEna = value; }
        }

        public Single LevelMax
        {
            get { return _levelMax; }
            set { _levelMax = value; }
        }

        public Single LevelMin
        {
            get { return _levelMin; }
            set { _levelMin = value; }
        }

        [XmlIgnore]
        public Byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        public MirevelTelem2Filter()
        {
        }

        /// <summary>
        /// Все фильтры выключены; так же сбрасывается фильтр канала, снятого с телеметрии
        /// </summary>
        public void Factory()
        {
            TimeEna = false;
            TimeMax = 0;
            DeltaEna = false;
            DeltaValue = 0;
            DeltaTimeMin = 0;
            LevelEna = false;
            LevelMax = 0;
            LevelMin = 0;
        }

        private Byte[] Read()
        {
            ByteList list = new ByteList();
            list.AddByte8((Byte)(TimeEna ? 1 : 0));
            list.AddFloat(TimeMax);
            list.AddByte8((Byte)(DeltaEna ? 1 : 0));
            list.AddFloat(DeltaValue);
            list.AddFloat(DeltaTimeMin);
            list.AddByte8((Byte)(LevelEna ? 1 : 0));
            list.AddFloat(LevelMax);
            list.AddFloat(LevelMin);
            return list.Buffer;
        }

        private void Write(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            TimeEna = list.GetByte8() != 0;
            TimeMax = list.GetFloat();
            DeltaEna = list.GetByte8() != 0;
            DeltaValue = list.GetFloat();
            DeltaTimeMin = list.GetFloat();
            LevelEna = list.GetByte8() != 0;
            LevelMax = list.GetFloat();
            LevelMin = list.GetFloat();
        }
    }
}
