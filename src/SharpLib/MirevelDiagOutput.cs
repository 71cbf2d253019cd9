/*
 * Packs one output's tactic and on/off state into two bytes and parses them back. Buffer calls
 * Read on get and Write on set.
 */
namespace SharpLib
{
    /// <summary>
    /// Один выход: тактика выхода (1) и состояние (1: 1 - включен, иначе выключен);
    /// TOTAL_SIZE = 2 байта
    /// </summary>
    public class MirevelDiagOutput
    {
        public const int TOTAL_SIZE = 2;

        private OutputTactic _tactic;
        private byte _state;

        public OutputTactic Tactic
        {
            get { return _tactic; }
            set { _tactic = value; }
        }

        public byte State
        {
            get { return _state; }
            set { _state = value; }
        }

        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        private byte[] Read()
        {
            ByteList list = new ByteList();
            list.AddByte8((byte)Tactic);
            // State stays a raw byte. Only 1 means on, so a byte of 2 reads as off under the
            // layout rule.
            list.AddByte8(State);
            return list.Buffer;
        }

        private void Write(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // The tactic byte is cast without a range check, so unknown codes become unnamed
            // OutputTactic values.
            Tactic = (OutputTactic)list.GetByte8();
            State = list.GetByte8();
        }
    }
}
