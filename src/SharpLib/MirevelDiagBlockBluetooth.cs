/*
 * Defines the Bluetooth profile and task codes and the 23-byte Bluetooth diagnostic block. The
 * block holds a presence byte, a task byte and one MirevelDiagBluetooth record for each profile.
 * The constructor fills every record, and OnRead and OnWrite walk them in the same profile order.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Профиль Bluetooth; значение - номер записи профиля в блоке MirevelDiagBlockBluetooth.Bt
    /// </summary>
    public enum DiagBtProfile
    {
        /// <summary>
        /// These values are indexes into Bt and fix the order of the 7-byte records in the layout.
        /// Reordering them changes which record is which profile.
        /// </summary>
        HeadSet = 0,
        HandsFree = 1,
        SerialPort = 2
    }

    /// <summary>
    /// Задача модуля Bluetooth
    /// </summary>
    public enum DiagBtTask
    {
        /// <summary>
        /// Sent as one byte. OnWrite casts whatever byte arrives, so a code outside 0..4 becomes a
        /// value with no Description.
        /// </summary>
        [Description("Выключен")]
        Off = 0,
        [Description("Инициализация")]
        Init = 1,
        [Description("Готов")]
        Ready = 2,
        [Description("Поиск устройств")]
        Search = 3,
        [Description("Подключение")]
        Connect = 4
    }

    /// <summary>
    /// Bluetooth устройства.
    /// Раскладка (TOTAL_SIZE = 23 байта): IsBtExist (1: 1 - модуль Bluetooth есть), Task (1),
    /// BT_COUNT записей MirevelDiagBluetooth по 7 байт в порядке DiagBtProfile.
    /// </summary>
    public class MirevelDiagBlockBluetooth : MirevelDiagBlockBase
    {
        /// <summary>
        /// Число профилей (значений DiagBtProfile)
        /// </summary>
        public const int BT_COUNT = 3;
        /// <summary>
        /// 2 + 3 * 7 = 23 bytes.
        /// </summary>
        public const int TOTAL_SIZE = 2 + BT_COUNT * MirevelDiagBluetooth.TOTAL_SIZE;

        private byte _isBtExist;
        private DiagBtTask _task;
        private MirevelDiagBluetooth[] _bt;

        public byte IsBtExist
        {
            get { return _isBtExist; }
            set { _isBtExist = value; }
        }

        public DiagBtTask Task
        {
            get { return _task; }
            set { _task = value; }
        }

        /// <summary>
        /// Соединения по профилям; индекс - (int)DiagBtProfile
        /// </summary>
        public MirevelDiagBluetooth[] Bt
        {
            get { return _bt; }
            set { _bt = value; }
        }

        public MirevelDiagBlockBluetooth()
            : base(MirevelDiagBlockTyp.Bluetooth)
        {
            // Filled in the constructor so no entry is null when OnRead or OnWrite loops over
            // Bt.Length.
            Bt = new MirevelDiagBluetooth[BT_COUNT];
            for (int i = 0; i < Bt.Length; i++)
                Bt[i] = new MirevelDiagBluetooth();
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8(IsBtExist);
            list.AddByte8((byte)Task);
            for (int i = 0; i < Bt.Length; i++)
                list.AddBufferLimited(Bt[i].Buffer, MirevelDiagBluetooth.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // A short buffer is rejected before any field or record changes.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            IsBtExist = list.GetByte8();
            Task = (DiagBtTask)list.GetByte8();
            for (int i = 0; i < Bt.Length; i++)
                Bt[i].Buffer = list.GetBuffer(MirevelDiagBluetooth.TOTAL_SIZE);
            return true;
        }
    }
}
