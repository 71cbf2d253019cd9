namespace SharpLib
{
    /// <summary>
    /// Один вход блока входов
    /// </summary>
    public class DeviceBlockIn
    {
        private InputTactic _inTactic;
        private ushort _inTime;
        private byte _inInvert;
        private uint _inFactor;
        private float _inValue_0;
        private float _inValue_1;
        private byte _inRange;
        private ushort _uRef;

        public InputTactic InTactic
        {
            get { return _inTactic; }
            set { _inTactic = value; }
        }

        /// <summary>
        /// Длительность фильтрации, значение InputDuration2 (мс)
        /// </summary>
        public ushort InTime
        {
            get { return _inTime; }
            set { _inTime = value; }
        }

        /// <summary>
        /// 0 - прямой, 1 - инверсный
        /// </summary>
        public byte InInvert
        {
            get { return _inInvert; }
            set { _inInvert = value; }
        }

        /// <summary>
        /// Коэффициент датчика (аналоговый, частотный, импульсный вход), не меньше 1
        /// </summary>
        public uint InFactor
        {
            get { return _inFactor; }
            set { _inFactor = value; }
        }

        /// <summary>
        /// Уровень срабатывания 0
        /// </summary>
        public float InValue_0
        {
            get { return _inValue_0; }
            set { _inValue_0 = value; }
        }

        /// <summary>
        /// Уровень срабатывания 1
        /// </summary>
        public float InValue_1
        {
            get { return _inValue_1; }
            set { _inValue_1 = value; }
        }

        /// <summary>
        /// Диапазон аналогового входа: 0 - 5 В, 1 - 28 В
        /// </summary>
        public byte InRange
        {
            get { return _inRange; }
            set { _inRange = value; }
        }

        /// <summary>
        /// Опорное напряжение аналогового входа, мВ
        /// </summary>
        public ushort URef
        {
            get { return _uRef; }
            set { _uRef = value; }
        }

        public DeviceBlockIn()
        {
        }
    }
}
