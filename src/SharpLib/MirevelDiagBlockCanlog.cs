using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Параметр, читаемый адаптером CAN-LOG; значение - номер в блоке
    /// MirevelDiagBlockCanlog.CanlogValues
    /// </summary>
    public enum MirevelCanlogData
    {
        [Description("Пробег, км")]
        Mileage = 0,
        [Description("Общий расход топлива, л")]
        TotalFuel = 1,
        [Description("Уровень топлива, %")]
        FuelLevel = 2,
        [Description("Уровень топлива, л")]
        FuelLevelLiters = 3,
        [Description("Обороты двигателя, об/мин")]
        EngineRpm = 4,
        [Description("Температура охлаждающей жидкости, °C")]
        CoolantTemp = 5,
        [Description("Скорость, км/ч")]
        Speed = 6,
        [Description("Моточасы, ч")]
        EngineHours = 7,
        [Description("Положение педали газа, %")]
        AccelPedal = 8,
        [Description("Нагрузка двигателя, %")]
        EngineLoad = 9,
        [Description("Нагрузка на ось, кг")]
        AxleLoad = 10,
        [Description("Пробег до ТО, км")]
        ServiceDistance = 11,
        [Description("GPS Z-axis")]
        GpsZAxis = 12
    }

    /// <summary>
    /// Адаптер CAN-LOG: состояние и значения в порядке MirevelCanlogData.
    /// Раскладка (TOTAL_SIZE = 53 байта): CanlogState (1: 0 - выкл., 1 - инициализация,
    /// 2 - вкл., 3 - спящий режим), CANLOG_COUNT значений float по 4 байта.
    /// </summary>
    public class MirevelDiagBlockCanlog : MirevelDiagBlockBase
    {
        /// <summary>
        /// Число значений (MirevelCanlogData; таблица CAN-лога на вкладке мониторинга - строка
        /// состояния и по строке на значение)
        /// </summary>
        public const int CANLOG_COUNT = 13;
        public const int TOTAL_SIZE = 1 + CANLOG_COUNT * 4;

        private byte _canlogState;
        private float[] _canlogValues;

        public byte CanlogState
        {
            get { return _canlogState; }
            set { _canlogState = value; }
        }

        /// <summary>
        /// Значения; индекс - (int)MirevelCanlogData
        /// </summary>
        public float[] CanlogValues
        {
            get { return _canlogValues; }
            set { _canlogValues = value; }
        }

        public MirevelDiagBlockCanlog()
            : base(MirevelDiagBlockTyp.Canlog)
        {
            CanlogValues = new float[CANLOG_COUNT];
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8(CanlogState);
            for (int i = 0; i < CanlogValues.Length; i++)
                list.AddFloat(CanlogValues[i]);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            CanlogState = list.GetByte8();
            for (int i = 0; i < CanlogValues.Length; i++)
                CanlogValues[i] = list.GetFloat();
            return true;
        }
    }
}
