/*
 * Packs one input's tactic byte and its measured float value into 5 bytes and parses them back.
 * Buffer calls Read on get and Write on set.
 */
namespace SharpLib
{
    /// <summary>
    /// Один вход: тактика входа (1) и измеренное значение (float, 4); TOTAL_SIZE = 5 байт
    /// </summary>
    public class MirevelDiagIn
    {
        public const int TOTAL_SIZE = 5;

        private InputTactic _tactic;
        private float _value;

        public InputTactic Tactic
        {
            get { return _tactic; }
            set { _tactic = value; }
        }

        public float Value
        {
            get { return _value; }
            set { _value = value; }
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
            list.AddFloat(Value);
            return list.Buffer;
        }

        private void Write(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // The byte is cast straight to InputTactic, so a code with no named member is kept as
            // an unnamed value rather than rejected.
            Tactic = (InputTactic)list.GetByte8();
            Value = list.GetFloat();
        }
    }
}
