/*
 * Holds the fuel level sensor readings as four fixed-size records and converts them to one byte
 * array and back in index order, with a length check before parsing.
 */
namespace SharpLib
{
    /// <summary>
    /// Датчики уровня топлива (ДУТ).
    /// Раскладка (TOTAL_SIZE = 40 байт): LLS_COUNT записей MirevelDiagLls по 10 байт.
    /// </summary>
    public class MirevelDiagBlockLls : MirevelDiagBlockBase
    {
        /// <summary>
        /// Число датчиков (вкладка мониторинга показывает ДУТ 1..4)
        /// </summary>
        public const int LLS_COUNT = 4;
        /// <summary>
        /// With 10-byte records, sensor k (1..4) starts at byte (k - 1) * 10, so sensor 4 occupies
        /// bytes 30..39.
        /// </summary>
        public const int TOTAL_SIZE = LLS_COUNT * MirevelDiagLls.TOTAL_SIZE;

        private MirevelDiagLls[] _lls;

        public MirevelDiagLls[] Lls
        {
            get { return _lls; }
            set { _lls = value; }
        }

        public MirevelDiagBlockLls()
            : base(MirevelDiagBlockTyp.Lls)
        {
            // Each slot is filled because both conversions read Lls[i].Buffer without null checks.
            Lls = new MirevelDiagLls[LLS_COUNT];
            for (int i = 0; i < Lls.Length; i++)
                Lls[i] = new MirevelDiagLls();
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < Lls.Length; i++)
                list.AddBufferLimited(Lls[i].Buffer, MirevelDiagLls.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < Lls.Length; i++)
                Lls[i].Buffer = list.GetBuffer(MirevelDiagLls.TOTAL_SIZE);
            return true;
        }
    }
}
