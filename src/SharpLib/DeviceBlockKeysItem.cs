using System;

namespace SharpLib
{
    /// <summary>
    /// Ячейка базы электронных ключей: 8 байт ROM ключа или кода клавиатуры (см. DallasRomId).
    /// 8 нулей - пустая ячейка.
    /// </summary>
    public class DeviceBlockKeysItem
    {
        public const Int32 TOTAL_SIZE = 8;

        private byte[] _buffer;

        public byte[] Buffer
        {
            get { return _buffer; }
            set { _buffer = value; }
        }

        public DeviceBlockKeysItem()
        {
            _buffer = new byte[TOTAL_SIZE];
        }
    }
}
