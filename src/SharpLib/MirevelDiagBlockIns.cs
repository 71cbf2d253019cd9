/*
 * Holds the state of the device inputs as an array of fixed-size records and converts the whole
 * block to one byte array and back, record by record in index order.
 */
namespace SharpLib
{
    /// <summary>
    /// Состояние входов.
    /// Раскладка (TOTAL_SIZE = 50 байт): INS_COUNT записей MirevelDiagIn по 5 байт.
    /// </summary>
    public class MirevelDiagBlockIns : MirevelDiagBlockBase
    {
        /// <summary>
        /// Число входов (вкладка мониторинга показывает входы 1..10)
        /// </summary>
        public const int INS_COUNT = 10;
        /// <summary>
        /// Input i occupies the bytes from i * MirevelDiagIn.TOTAL_SIZE onward; with 5-byte
        /// records, input 3 (index 2) starts at byte 10.
        /// </summary>
        public const int TOTAL_SIZE = INS_COUNT * MirevelDiagIn.TOTAL_SIZE;

        private MirevelDiagIn[] _ins;

        public MirevelDiagIn[] Ins
        {
            get { return _ins; }
            set { _ins = value; }
        }

        public MirevelDiagBlockIns()
            : base(MirevelDiagBlockTyp.Ins)
        {
            Ins = new MirevelDiagIn[INS_COUNT];
            for (int i = 0; i < Ins.Length; i++)
                Ins[i] = new MirevelDiagIn();
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < Ins.Length; i++)
                list.AddBufferLimited(Ins[i].Buffer, MirevelDiagIn.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // A short buffer returns false and leaves every record untouched.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            // Only each record's Buffer is replaced; the MirevelDiagIn objects created in the
            // constructor stay the same, so references held elsewhere see the new values.
            for (int i = 0; i < Ins.Length; i++)
                Ins[i].Buffer = list.GetBuffer(MirevelDiagIn.TOTAL_SIZE);
            return true;
        }
    }
}
