/*
 * Stores 32 electronic-key cells of 8 raw bytes each and converts them to a 256-byte block without
 * interpreting the bytes. The protected constructor lets DeviceBlockKeysMars reuse the layout
 * under its own block type. OnWrite parses every cell before it assigns any of them.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// База электронных ключей: KEYS_COUNT ячеек по 8 байт подряд, 256 байт.
    /// </summary>
    public class DeviceBlockKeys : DeviceBlockBase
    {
        public const Int32 KEYS_COUNT = 32;
        /// <summary>
        /// 32 cells × 8 bytes gives 256 bytes.
        /// </summary>
        public const Int32 TOTAL_SIZE = KEYS_COUNT * DeviceBlockKeysItem.TOTAL_SIZE;

        private DeviceBlockKeysItem[] _keys;

        public DeviceBlockKeysItem[] Keys
        {
            get { return _keys; }
            set { _keys = value; }
        }

        public DeviceBlockKeys()
            : this(DeviceBlockBaseTyp.Keys)
        {
        }

        /// <summary>
        /// The public constructor passes Keys. Subclasses pass their own block type and keep the
        /// same cells.
        /// </summary>
        protected DeviceBlockKeys(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            _keys = new DeviceBlockKeysItem[KEYS_COUNT];
            for (int i = 0; i < _keys.Length; i++)
                _keys[i] = new DeviceBlockKeysItem();
        }

        protected override void OnFactory()
        {
            // New all-zero arrays mark every cell as empty, and no cell shares an array with
            // another.
            for (int i = 0; i < _keys.Length; i++)
                _keys[i].Buffer = new byte[DeviceBlockKeysItem.TOTAL_SIZE];
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < KEYS_COUNT; i++)
                list.AddBufferLimited(_keys[i].Buffer, DeviceBlockKeysItem.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // Все ячейки разбираются до изменения блока: короткий буфер не меняет ключи
            byte[][] keys = new byte[KEYS_COUNT][];
            for (int i = 0; i < KEYS_COUNT; i++)
                keys[i] = list.GetBuffer(DeviceBlockKeysItem.TOTAL_SIZE);
            for (int i = 0; i < KEYS_COUNT; i++)
                _keys[i].Buffer = keys[i];
            return true;
        }
    }
}
