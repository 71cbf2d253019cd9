/*
 * Packs one fuel level sensor reading as two pairs of flag and float, level first and temperature
 * second, 10 bytes in all. Read and Write walk the four fields in the same order, so Buffer
 * round-trips the layout.
 */
namespace SharpLib
{
    /// <summary>
    /// Один датчик уровня топлива: LevelValid (1), LevelValue (float, 4), TempValid (1),
    /// TempValue (float, 4, °C); TOTAL_SIZE = 10 байт. Признак *Valid не 0 - значение достоверно.
    /// </summary>
    public class MirevelDiagLls
    {
        public const int TOTAL_SIZE = 10;

        private byte _levelValid;
        private float _levelValue;
        private byte _tempValid;
        private float _tempValue;

        public byte LevelValid
        {
            get { return _levelValid; }
            set { _levelValid = value; }
        }

        public float LevelValue
        {
            get { return _levelValue; }
            set { _levelValue = value; }
        }

        public byte TempValid
        {
            get { return _tempValid; }
            set { _tempValid = value; }
        }

        public float TempValue
        {
            get { return _tempValue; }
            set { _tempValue = value; }
        }

        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        private byte[] Read()
        {
            ByteList list = new ByteList();
            // Each value has its own flag, so level and temperature are valid independently. For
            // example, flags 1 and 0 mean a usable level with no usable temperature.
            list.AddByte8(LevelValid);
            list.AddFloat(LevelValue);
            list.AddByte8(TempValid);
            list.AddFloat(TempValue);
            return list.Buffer;
        }

        private void Write(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // Values are stored as sent even when their flag is 0, so check LevelValid and
            // TempValid before using LevelValue or TempValue.
            LevelValid = list.GetByte8();
            LevelValue = list.GetFloat();
            TempValid = list.GetByte8();
            TempValue = list.GetFloat();
        }
    }
}
