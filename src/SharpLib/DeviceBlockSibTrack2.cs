using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Параметры трекера второго типа: поля DeviceBlockSibTrack, время сна и пробуждения модема на
    /// стоянке и контроль эвакуации. Раскладка: раскладка DeviceBlockSibTrack, затем TimeSleep,
    /// TimeWakeup и Tow по байту, TOTAL_SIZE байт.
    /// </summary>
    public class DeviceBlockSibTrack2 : DeviceBlockSibTrack
    {
        public new const Int32 TOTAL_SIZE = DeviceBlockSibTrack.TOTAL_SIZE + 1 + 1 + 1;

        private Byte _timeSleep;
        private Byte _timeWakeup;
        private Byte _tow;
        private Boolean _isTowSupported = true;

        /// <summary>
        /// Время сна модема на стоянке
        /// </summary>
        public Byte TimeSleep
        {
            get { return _timeSleep; }
            set { _timeSleep = value; }
        }

        /// <summary>
        /// Время пробуждения модема на стоянке
        /// </summary>
        public Byte TimeWakeup
        {
            get { return _timeWakeup; }
            set { _timeWakeup = value; }
        }

        /// <summary>
        /// Контроль эвакуации (не 0 - включен)
        /// </summary>
        public Byte Tow
        {
            get { return _tow; }
            set { _tow = value; }
        }

        /// <summary>
        /// ПО устройства поддерживает контроль эвакуации (Tow), версия 1.7.20 и выше
        /// </summary>
        [XmlIgnore]
        public Boolean IsTowSupported
        {
            get { return _isTowSupported; }
            set { _isTowSupported = value; }
        }

        public DeviceBlockSibTrack2()
            : base(DeviceBlockBaseTyp.SibTrack2)
        {
        }

        protected override void OnFactory()
        {
            base.OnFactory();
            TimeSleep = 0;
            TimeWakeup = 0;
            Tow = 0;
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList(base.OnRead());
            list.AddByte8(TimeSleep);
            list.AddByte8(TimeWakeup);
            list.AddByte8(Tow);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // Короткий буфер отвергается до изменения полей.
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(TOTAL_SIZE));
            base.OnWrite(list.GetBuffer(DeviceBlockSibTrack.TOTAL_SIZE));
            TimeSleep = list.GetByte8();
            TimeWakeup = list.GetByte8();
            Tow = list.GetByte8();
            return true;
        }

        protected override void OnSetVerDevice()
        {
            // Поля энергосбережения и эвакуации есть в раскладке всегда; старое ПО их не
            // использует, и их настройки скрыты на закладках.
            IsAdaptiveModeSupported = !IsVerBelow(1, 7, 0);
            IsTowSupported = !IsVerBelow(1, 7, 20);
        }
    }
}
