/*
 * Holds the case-tamper state as a single byte and converts it to a one-byte array and back, with
 * an enum naming the two known codes.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Состояние тампера (датчика вскрытия корпуса)
    /// </summary>
    public enum DiagTamperState
    {
        [Description("Норма")]
        Closed = 0,
        [Description("Вскрыт")]
        Open = 1
    }

    /// <summary>
    /// Тампер устройства.
    /// Раскладка (TOTAL_SIZE = 1 байт): State (1).
    /// </summary>
    public class MirevelDiagBlockTamper : MirevelDiagBlockBase
    {
        public const int TOTAL_SIZE = 1;

        private DiagTamperState _state;

        public DiagTamperState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public MirevelDiagBlockTamper()
            : base(MirevelDiagBlockTyp.Tamper)
        {
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            // Closed is written as 0 and Open as 1.
            list.AddByte8((byte)State);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            // The byte is cast without checking, so a value such as 2 is stored as an undefined
            // DiagTamperState rather than rejected.
            State = (DiagTamperState)list.GetByte8();
            return true;
        }
    }
}
