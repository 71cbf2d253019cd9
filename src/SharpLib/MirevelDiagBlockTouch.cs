/*
 * Serializes the Touch Memory reader diagnostic block as a one-byte new-key flag followed by the
 * 8-byte key code held in a MirevelDiagTmKey. OnRead emits IsNewKey and then the key bytes.
 * OnWrite checks the length first and then reads the fields back in the same order.
 */
namespace SharpLib
{
    /// <summary>
    /// Считыватель ключей Touch Memory: последний прочитанный ключ.
    /// Раскладка (TOTAL_SIZE = 9 байт): IsNewKey (1: не 0 - ключ приложен после прошлого
    /// запроса), Key (8).
    /// </summary>
    public class MirevelDiagBlockTouch : MirevelDiagBlockBase
    {
        /// <summary>
        /// The size is derived from MirevelDiagTmKey.TOTAL_SIZE, so the layout follows the key size
        /// if that constant changes.
        /// </summary>
        public const int TOTAL_SIZE = 1 + MirevelDiagTmKey.TOTAL_SIZE;

        private byte _isNewKey;
        private MirevelDiagTmKey _key;

        public byte IsNewKey
        {
            get { return _isNewKey; }
            set { _isNewKey = value; }
        }

        public MirevelDiagTmKey Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public MirevelDiagBlockTouch()
            : base(MirevelDiagBlockTyp.Touch)
        {
            // Key is created here so OnRead can use Key.Buffer before any answer has been parsed.
            // A fresh key reads as eight zero bytes.
            Key = new MirevelDiagTmKey();
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8(IsNewKey);
            list.AddBufferLimited(Key.Buffer, MirevelDiagTmKey.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // A buffer under 9 bytes returns false, and neither IsNewKey nor Key is changed.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            IsNewKey = list.GetByte8();
            // Key.Buffer is replaced with the returned array rather than filled in place, so a
            // caller still holding the old array keeps the previous key bytes.
            Key.Buffer = list.GetBuffer(MirevelDiagTmKey.TOTAL_SIZE);
            return true;
        }
    }
}
