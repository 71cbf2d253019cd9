/*
 * Packs one CAN-bus parameter as a validity byte followed by a float value, 5 bytes in all, and
 * parses the same layout back. Buffer calls Read on get and Write on set.
 */
namespace SharpLib
{
    /// <summary>
    /// Один параметр, прочитанный с CAN-шины: ItemValid (1: не 0 - значение достоверно),
    /// ItemValue (float, 4); TOTAL_SIZE = 5 байт
    /// </summary>
    public class MirevelDiagCan
    {
        public const int TOTAL_SIZE = 5;

        private byte _itemValid;
        private float _itemValue;

        public byte ItemValid
        {
            get { return _itemValid; }
            set { _itemValid = value; }
        }

        public float ItemValue
        {
            get { return _itemValue; }
            set { _itemValue = value; }
        }

        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        private byte[] Read()
        {
            ByteList list = new ByteList();
            // The validity byte goes first, matching the order in which Write reads the fields.
            list.AddByte8(ItemValid);
            list.AddFloat(ItemValue);
            return list.Buffer;
        }

        private void Write(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // ItemValid stays a raw byte, so test it against 0 rather than 1.
            ItemValid = list.GetByte8();
            ItemValue = list.GetFloat();
        }
    }
}
