using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Параметры трекера. Раскладка: поля в порядке объявления, TOTAL_SIZE байт; Mode, Angle,
    /// FactorA, FactorB, IsAdaptiveMode и SpeedStart - по байту, FixedTime, TimeStop и TimeStart -
    /// по 2 байта, PDOPStart и HDOPStart - по 4 байта (float).
    /// </summary>
    public class DeviceBlockSibTrack : DeviceBlockBase
    {
        public const Int32 TOTAL_SIZE = 1 + 1 + 2 + 1 + 1 + 1 + 2 + 2 + 1 + 4 + 4;

        private SibTrackMode _mode;
        private Byte _angle;
        private UInt16 _fixedTime;
        private Byte _factorA;
        private Byte _factorB;
        private Boolean _isAdaptiveMode;
        private UInt16 _timeStop;
        private UInt16 _timeStart;
        private Byte _speedStart;
        private Single _pdopStart;
        private Single _hdopStart;
        private Boolean _isAdaptiveModeSupported = true;

        /// <summary>
        /// Режим: интервал записи по скорости или фиксированный
        /// </summary>
        public SibTrackMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Изменение курса, градусов, при котором делается запись
        /// </summary>
        public Byte Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        /// <summary>
        /// Фиксированный интервал записи: значение SibFixedTime
        /// </summary>
        public UInt16 FixedTime
        {
            get { return _fixedTime; }
            set { _fixedTime = value; }
        }

        /// <summary>
        /// Коэффициент A формулы интервала: TIME = A + B / (SPEED + 2)
        /// </summary>
        public Byte FactorA
        {
            get { return _factorA; }
            set { _factorA = value; }
        }

        /// <summary>
        /// Коэффициент B формулы интервала
        /// </summary>
        public Byte FactorB
        {
            get { return _factorB; }
            set { _factorB = value; }
        }

        /// <summary>
        /// Энергосбережение при выключенном зажигании и стоянке
        /// </summary>
        public Boolean IsAdaptiveMode
        {
            get { return _isAdaptiveMode; }
            set { _isAdaptiveMode = value; }
        }

        /// <summary>
        /// Интервал отправки неподвижного устройства: значение SibTimeStop
        /// </summary>
        public UInt16 TimeStop
        {
            get { return _timeStop; }
            set { _timeStop = value; }
        }

        /// <summary>
        /// Длительность включенного зажигания для начала записи
        /// </summary>
        public UInt16 TimeStart
        {
            get { return _timeStart; }
            set { _timeStart = value; }
        }

        /// <summary>
        /// Порог скорости начала записи
        /// </summary>
        public Byte SpeedStart
        {
            get { return _speedStart; }
            set { _speedStart = value; }
        }

        /// <summary>
        /// Порог PDOP начала записи
        /// </summary>
        public Single PDOPStart
        {
            get { return _pdopStart; }
            set { _pdopStart = value; }
        }

        /// <summary>
        /// Порог HDOP начала записи
        /// </summary>
        public Single HDOPStart
        {
            get { return _hdopStart; }
            set { _hdopStart = value; }
        }

        /// <summary>
        /// ПО устройства поддерживает энергосбережение (IsAdaptiveMode), версия 1.6.50 и выше
        /// </summary>
        [XmlIgnore]
        public Boolean IsAdaptiveModeSupported
        {
            get { return _isAdaptiveModeSupported; }
            set { _isAdaptiveModeSupported = value; }
        }

        public DeviceBlockSibTrack()
            : base(DeviceBlockBaseTyp.SibTrack)
        {
        }

        protected DeviceBlockSibTrack(DeviceBlockBaseTyp typ)
            : base(typ)
        {
        }

        protected override void OnFactory()
        {
            Mode = SibTrackMode.Speed;
            Angle = 15;
            FixedTime = 60;
            FactorA = 10;
            FactorB = 100;
            IsAdaptiveMode = false;
            TimeStop = 600;
            TimeStart = 3;
            SpeedStart = 5;
            PDOPStart = 5.0f;
            HDOPStart = 5.0f;
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8((Byte)Mode);
            list.AddByte8(Angle);
            list.AddByte16(FixedTime, Endianess.Little);
            list.AddByte8(FactorA);
            list.AddByte8(FactorB);
            list.AddByte8((Byte)(IsAdaptiveMode ? 1 : 0));
            list.AddByte16(TimeStop, Endianess.Little);
            list.AddByte16(TimeStart, Endianess.Little);
            list.AddByte8(SpeedStart);
            list.AddFloat(PDOPStart);
            list.AddFloat(HDOPStart);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // Короткий буфер отвергается до изменения полей.
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(TOTAL_SIZE));
            Mode = (SibTrackMode)list.GetByte8();
            Angle = list.GetByte8();
            FixedTime = list.GetByte16(Endianess.Little);
            FactorA = list.GetByte8();
            FactorB = list.GetByte8();
            IsAdaptiveMode = list.GetByte8() != 0;
            TimeStop = list.GetByte16(Endianess.Little);
            TimeStart = list.GetByte16(Endianess.Little);
            SpeedStart = list.GetByte8();
            PDOPStart = list.GetFloat();
            HDOPStart = list.GetFloat();
            return true;
        }

        protected override void OnSetVerDevice()
        {
            // Поле энергосбережения есть в раскладке всегда; старое ПО его не использует, и
            // флажок на закладке трекера скрыт.
            IsAdaptiveModeSupported = true;
            if (IsVerBelow(1, 6, 50))
                IsAdaptiveModeSupported = false;
        }
    }
}
