/*
 * Describes the CAN-bus diagnostic block. An enum names each bus parameter by its slot, and the
 * block class turns a baud rate plus one fixed-size record per slot into bytes and back. OnRead
 * writes the rate first, then each record's Buffer in array order. OnWrite checks the length, then
 * reads them back in the same order, so the two methods must keep identical field order.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Параметр, читаемый с CAN-шины; значение - номер параметра в блоке MirevelDiagBlockCan.Can
    /// </summary>
    public enum MirevelCanData
    {
        [Description("Общий расход топлива, л")]
        TotalFuel = 0,
        [Description("Уровень топлива, %")]
        FuelLevel = 1,
        [Description("Температура охлаждающей жидкости, °C")]
        CoolantTemp = 2,
        [Description("Обороты двигателя, об/мин")]
        EngineRpm = 3,
        [Description("Пробег, км")]
        Mileage = 4,
        [Description("Моточасы, ч")]
        EngineHours = 5,
        [Description("Скорость, км/ч")]
        Speed = 6,
        [Description("Нагрузка на ось 1, кг")]
        AxleLoad1 = 7,
        [Description("Нагрузка на ось 2, кг")]
        AxleLoad2 = 8,
        [Description("Нагрузка на ось 3, кг")]
        AxleLoad3 = 9,
        [Description("Нагрузка на ось 4, кг")]
        AxleLoad4 = 10,
        [Description("Нагрузка на ось 5, кг")]
        AxleLoad5 = 11,
        [Description("Положение педали газа, %")]
        AccelPedal = 12,
        [Description("Положение педали тормоза, %")]
        BrakePedal = 13,
        [Description("Нагрузка двигателя, %")]
        EngineLoad = 14,
        [Description("Мгновенный расход топлива, л/ч")]
        FuelRate = 15,
        [Description("Уровень топлива, л")]
        FuelLevelLiters = 16
    }

    /// <summary>
    /// CAN-шина: скорость обмена и параметры в порядке MirevelCanData.
    /// Раскладка (TOTAL_SIZE = 89 байт): BaudrateCan (UInt32, 4, бит/с), CAN_COUNT записей
    /// MirevelDiagCan по 5 байт.
    /// </summary>
    public class MirevelDiagBlockCan : MirevelDiagBlockBase
    {
        /// <summary>
        /// Число параметров (значений MirevelCanData, строк таблицы CAN на вкладке мониторинга)
        /// </summary>
        public const int CAN_COUNT = 17;
        /// <summary>
        /// Four bytes for the baud rate come first, so record i starts at byte 4 + i *
        /// MirevelDiagCan.TOTAL_SIZE; with the 5-byte records described above, Speed (6) starts at
        /// byte 34.
        /// </summary>
        public const int TOTAL_SIZE = 4 + CAN_COUNT * MirevelDiagCan.TOTAL_SIZE;

        private uint _baudrateCan;
        private MirevelDiagCan[] _can;

        public uint BaudrateCan
        {
            get { return _baudrateCan; }
            set { _baudrateCan = value; }
        }

        /// <summary>
        /// Параметры; индекс - (int)MirevelCanData
        /// </summary>
        public MirevelDiagCan[] Can
        {
            get { return _can; }
            set { _can = value; }
        }

        public MirevelDiagBlockCan()
            : base(MirevelDiagBlockTyp.Can)
        {
            // Every slot gets an object here because OnRead and OnWrite dereference each element
            // without null checks.
            Can = new MirevelDiagCan[CAN_COUNT];
            for (int i = 0; i < Can.Length; i++)
                Can[i] = new MirevelDiagCan();
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte32(BaudrateCan);
            // The loop runs over Can.Length rather than CAN_COUNT, so the produced size follows
            // whatever array was last assigned to Can.
            for (int i = 0; i < Can.Length; i++)
                list.AddBufferLimited(Can[i].Buffer, MirevelDiagCan.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // A shorter buffer is rejected before anything is assigned, so the rate and every
            // record keep their previous values.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            BaudrateCan = list.GetByte32();
            // Each record receives its own slice, taken in enum order; its Buffer is replaced but
            // the record object itself stays the same.
            for (int i = 0; i < Can.Length; i++)
                Can[i].Buffer = list.GetBuffer(MirevelDiagCan.TOTAL_SIZE);
            return true;
        }
    }
}
