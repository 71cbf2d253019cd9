/*
 * Holds the main and backup power source records and converts them to one byte array and back,
 * main source first.
 */
namespace SharpLib
{
    /// <summary>
    /// Источники питания: основной (Bp) и резервный (Bat, аккумулятор).
    /// Раскладка (TOTAL_SIZE = 8 байт): Bp (4), Bat (4).
    /// </summary>
    public class MirevelDiagBlockPower : MirevelDiagBlockBase
    {
        /// <summary>
        /// The block holds two records of MirevelDiagPower.TOTAL_SIZE each; with 4-byte records, Bp
        /// fills bytes 0..3 and Bat bytes 4..7.
        /// </summary>
        public const int TOTAL_SIZE = 2 * MirevelDiagPower.TOTAL_SIZE;

        private MirevelDiagPower _bp;
        private MirevelDiagPower _bat;

        /// <summary>
        /// Основной источник
        /// </summary>
        public MirevelDiagPower Bp
        {
            get { return _bp; }
            set { _bp = value; }
        }

        /// <summary>
        /// Резервный источник (аккумулятор)
        /// </summary>
        public MirevelDiagPower Bat
        {
            get { return _bat; }
            set { _bat = value; }
        }

        public MirevelDiagBlockPower()
            : base(MirevelDiagBlockTyp.Power)
        {
            // Both objects are created up front because OnRead and OnWrite use their Buffer
            // without null checks.
            Bp = new MirevelDiagPower();
            Bat = new MirevelDiagPower();
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(Bp.Buffer, MirevelDiagPower.TOTAL_SIZE);
            list.AddBufferLimited(Bat.Buffer, MirevelDiagPower.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            // The order here must match OnRead: the first slice goes to Bp and the second to Bat.
            Bp.Buffer = list.GetBuffer(MirevelDiagPower.TOTAL_SIZE);
            Bat.Buffer = list.GetBuffer(MirevelDiagPower.TOTAL_SIZE);
            return true;
        }
    }
}
