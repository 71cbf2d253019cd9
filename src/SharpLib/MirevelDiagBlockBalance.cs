/*
 * Keeps the SIM balance diagnostic block and converts it to and from its 10-byte protocol layout.
 * Base Read calls OnRead, which writes the four fields in layout order. Base Write calls OnWrite,
 * which first checks the length and then takes the fields back in the same order. The field order
 * in OnRead, in OnWrite and in the layout must match.
 */
namespace SharpLib
{
    /// <summary>
    /// Баланс обеих SIM-карт, полученный устройством по запросу USSD.
    /// Раскладка (TOTAL_SIZE = 10 байт): Detect_1 (1), Value_1 (float, 4), Detect_2 (1),
    /// Value_2 (float, 4).
    /// </summary>
    public class MirevelDiagBlockBalance : MirevelDiagBlockBase
    {
        /// <summary>
        /// 2 * (1 + 4) = 10. A longer buffer is accepted and its extra bytes are ignored.
        /// </summary>
        public const int TOTAL_SIZE = 2 * (1 + 4);

        private byte _detect_1;
        private float _value_1;
        private byte _detect_2;
        private float _value_2;

        /// <summary>
        /// Баланс SIM 1 определен (не 0)
        /// </summary>
        public byte Detect_1
        {
            get { return _detect_1; }
            set { _detect_1 = value; }
        }

        public float Value_1
        {
            get { return _value_1; }
            set { _value_1 = value; }
        }

        /// <summary>
        /// Баланс SIM 2 определен (не 0)
        /// </summary>
        public byte Detect_2
        {
            get { return _detect_2; }
            set { _detect_2 = value; }
        }

        public float Value_2
        {
            get { return _value_2; }
            set { _value_2 = value; }
        }

        public MirevelDiagBlockBalance()
            : base(MirevelDiagBlockTyp.Balance)
        {
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8(Detect_1);
            list.AddFloat(Value_1);
            list.AddByte8(Detect_2);
            list.AddFloat(Value_2);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // A short buffer returns false before any field changes, so the previous values stay
            // and base Write does not set IsReadAtLeastOnce.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            // Fields are taken in sequence: Detect_1 is byte 0, Value_1 is bytes 1-4, Detect_2 is
            // byte 5 and Value_2 is bytes 6-9.
            ByteList list = new ByteList(buffer);
            Detect_1 = list.GetByte8();
            Value_1 = list.GetFloat();
            Detect_2 = list.GetByte8();
            Value_2 = list.GetFloat();
            return true;
        }
    }
}
