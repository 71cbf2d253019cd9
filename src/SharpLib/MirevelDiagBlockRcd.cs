/*
 * The security state travels as five single bytes: OnRead writes the mode and then the four alarm
 * bytes in a fixed order, and OnWrite reads them back in that same order, so the two methods must
 * change together. Mode is cast straight from its byte, so a value outside the listed modes is
 * still stored without error.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Режим охраны
    /// </summary>
    public enum DiagRcdMode
    {
        /// <summary>
        /// The numeric values are the byte that OnRead writes and OnWrite casts back to
        /// DiagRcdMode.
        /// </summary>
        [Description("Снят с охраны")]
        Disarmed = 0,
        [Description("На охране")]
        Armed = 1,
        [Description("Задержка на выход")]
        ExitDelay = 2,
        [Description("Задержка на вход")]
        EntryDelay = 3,
        [Description("Тревога")]
        Alarm = 4
    }

    /// <summary>
    /// Состояние охраны: режим и тревоги по источникам. В байте тревоги 0 - норма, 255 - значение
    /// недоступно, иначе тревога (у шлейфа 2 - неверное состояние).
    /// Раскладка (TOTAL_SIZE = 5 байт): Mode (1), AlarmShl (1), AlarmButton (1), AlarmSlave (1),
    /// AlarmTow (1).
    /// </summary>
    public class MirevelDiagBlockRcd : MirevelDiagBlockBase
    {
        /// <summary>
        /// Equals the five AddByte8 calls in OnRead; OnWrite rejects shorter buffers and ignores
        /// any bytes after the fifth.
        /// </summary>
        public const int TOTAL_SIZE = 5;

        private DiagRcdMode _mode;
        private byte _alarmShl;
        private byte _alarmButton;
        private byte _alarmSlave;
        private byte _alarmTow;

        public DiagRcdMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Тревога шлейфа
        /// </summary>
        public byte AlarmShl
        {
            get { return _alarmShl; }
            set { _alarmShl = value; }
        }

        /// <summary>
        /// Тревожная кнопка
        /// </summary>
        public byte AlarmButton
        {
            get { return _alarmButton; }
            set { _alarmButton = value; }
        }

        /// <summary>
        /// Тревога ведомого устройства
        /// </summary>
        public byte AlarmSlave
        {
            get { return _alarmSlave; }
            set { _alarmSlave = value; }
        }

        /// <summary>
        /// Тревога эвакуации (буксировки)
        /// </summary>
        public byte AlarmTow
        {
            get { return _alarmTow; }
            set { _alarmTow = value; }
        }

        public MirevelDiagBlockRcd()
            : base(MirevelDiagBlockTyp.Rcd)
        {
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            // The enum goes out as its number, e.g. Alarm is written as 4.
            list.AddByte8((byte)Mode);
            list.AddByte8(AlarmShl);
            list.AddByte8(AlarmButton);
            list.AddByte8(AlarmSlave);
            list.AddByte8(AlarmTow);
            return list.Buffer;
        }

        /// <summary>
        /// With fewer than 5 bytes it returns false before assigning anything, so every field keeps
        /// its previous value.
        /// </summary>
        protected override bool OnWrite(byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            // No range check here: a byte of 7 becomes a Mode that matches none of the named
            // values.
            Mode = (DiagRcdMode)list.GetByte8();
            AlarmShl = list.GetByte8();
            AlarmButton = list.GetByte8();
            AlarmSlave = list.GetByte8();
            AlarmTow = list.GetByte8();
            return true;
        }
    }
}
