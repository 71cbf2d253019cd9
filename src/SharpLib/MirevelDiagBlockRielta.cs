namespace SharpLib
{
    /// <summary>
    /// Радиодатчики приемника: по байту состояния на датчик (0 - норма, иначе код нарушения).
    /// Приемник сообщает RIELTA_PARTS * SENSORS_PER_PART датчиков либо одним блоком, читаемым по
    /// частям (RIELTA_PARTS частей по SENSORS_PER_PART датчиков), либо блоками Rielta..Rielta4 по
    /// SENSORS_PER_PART датчиков.
    /// Раскладка (TOTAL_SIZE = partialParts * SENSORS_PER_PART байт): SensorState[...]; часть p -
    /// байты с p * SENSORS_PER_PART.
    /// </summary>
    public class MirevelDiagBlockRielta : MirevelDiagBlockBase
    {
        public const int SENSORS_PER_PART = 16;
        public const int RIELTA_PARTS = 4;

        private int _partialParts;
        private byte[] _sensorState;

        public byte[] SensorState
        {
            get { return _sensorState; }
            set { _sensorState = value; }
        }

        /// <param name="typ">Rielta, Rielta2, Rielta3 или Rielta4</param>
        /// <param name="partialParts">Число частей блока (1 - блок читается целиком)</param>
        public MirevelDiagBlockRielta(MirevelDiagBlockTyp typ, int partialParts)
            : base(typ)
        {
            _partialParts = partialParts;
            SensorState = new byte[partialParts * SENSORS_PER_PART];
        }

        public override int GetPartialParts()
        {
            return _partialParts;
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(SensorState, _partialParts * SENSORS_PER_PART);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            if (buffer.Length < _partialParts * SENSORS_PER_PART)
                return false;
            ByteList list = new ByteList(buffer);
            SensorState = list.GetBuffer(_partialParts * SENSORS_PER_PART);
            return true;
        }
    }
}
