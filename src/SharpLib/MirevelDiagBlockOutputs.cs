/*
 * Holds the device outputs as eight fixed-size records and converts them to one byte array and
 * back in index order.
 */
namespace SharpLib
{
    /// <summary>
    /// Состояние выходов.
    /// Раскладка (TOTAL_SIZE = 16 байт): OUTPUTS_COUNT записей MirevelDiagOutput по 2 байта.
    /// </summary>
    public class MirevelDiagBlockOutputs : MirevelDiagBlockBase
    {
        /// <summary>
        /// Наибольшее число выходов в блоке; у устройства с меньшим числом выходов лишние равны 0
        /// </summary>
        public const int OUTPUTS_COUNT = 8;
        /// <summary>
        /// With 2-byte records, output k (1..8) starts at byte (k - 1) * 2, so output 8 takes bytes
        /// 14..15 of the 16.
        /// </summary>
        public const int TOTAL_SIZE = OUTPUTS_COUNT * MirevelDiagOutput.TOTAL_SIZE;

        private MirevelDiagOutput[] _outputs;

        public MirevelDiagOutput[] Outputs
        {
            get { return _outputs; }
            set { _outputs = value; }
        }

        public MirevelDiagBlockOutputs()
            : base(MirevelDiagBlockTyp.Outputs)
        {
            // All eight slots are created here even when the device has fewer outputs, so the
            // block size stays 16 bytes.
            Outputs = new MirevelDiagOutput[OUTPUTS_COUNT];
            for (int i = 0; i < Outputs.Length; i++)
                Outputs[i] = new MirevelDiagOutput();
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < Outputs.Length; i++)
                list.AddBufferLimited(Outputs[i].Buffer, MirevelDiagOutput.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // A buffer under 16 bytes returns false and keeps every record unchanged.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < Outputs.Length; i++)
                Outputs[i].Buffer = list.GetBuffer(MirevelDiagOutput.TOTAL_SIZE);
            return true;
        }
    }
}
