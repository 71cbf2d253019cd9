using System;

namespace SharpLib
{
    /// <summary>
    /// Заголовок образа ПО в файле .sbin/.sbinx (раскладку см. в описании Sbin). Тот же
    /// заголовок передается устройству в первом пакете записи ПО.
    /// </summary>
    public class SbinHeader
    {
        /// <summary>Размер заголовка в байтах</summary>
        public const int SIZE = 32;
        /// <summary>Версия формата файла</summary>
        public const byte FORMAT = 1;
        /// <summary>Флаг: устройство принимает ПО только загрузчиком XMODEM через COM порт</summary>
        public const byte FLAG_XMODEM = 0x01;

        private static readonly byte[] MAGIC = { (byte)'S', (byte)'B', (byte)'I', (byte)'N' };

        private byte _flags;
        private MirevelDeviceTyp _deviceTyp;
        private byte _procRev;
        private byte _verHi;
        private byte _verLo;
        private byte _verLit;
        private ushort _verBase;
        private int _softSize;
        private uint _imageAddr;
        private uint _imageCrc;
        private uint _key;

        public SbinHeader()
        {
        }

        public byte Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        /// <summary>Тип устройства, для которого предназначено ПО</summary>
        public MirevelDeviceTyp DeviceTyp
        {
            get { return _deviceTyp; }
            set { _deviceTyp = value; }
        }

        /// <summary>Ревизия процессора (ревизия платы устройства), 0 - любая</summary>
        public byte ProcRev
        {
            get { return _procRev; }
            set { _procRev = value; }
        }

        public byte VerHi
        {
            get { return _verHi; }
            set { _verHi = value; }
        }

        public byte VerLo
        {
            get { return _verLo; }
            set { _verLo = value; }
        }

        public byte VerLit
        {
            get { return _verLit; }
            set { _verLit = value; }
        }

        /// <summary>Версия базы конфигурации, с которой работает ПО</summary>
        public ushort VerBase
        {
            get { return _verBase; }
            set { _verBase = value; }
        }

        /// <summary>Размер образа ПО в байтах</summary>
        public int SoftSize
        {
            get { return _softSize; }
            set { _softSize = value; }
        }

        /// <summary>Адрес первого байта образа в памяти программ устройства</summary>
        public uint ImageAddr
        {
            get { return _imageAddr; }
            set { _imageAddr = value; }
        }

        /// <summary>CRC-32 раскодированного образа (Sbin.Crc32)</summary>
        public uint ImageCrc
        {
            get { return _imageCrc; }
            set { _imageCrc = value; }
        }

        /// <summary>Начальное значение ключа кодирования образа в файле</summary>
        public uint Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public bool IsXmodem
        {
            get { return (_flags & FLAG_XMODEM) != 0; }
        }

        /// <summary>
        /// Заголовок из SIZE байт buffer с offset; null - не заголовок образа ПО (нет места, другая
        /// метка или версия формата, пустой образ)
        /// </summary>
        public static SbinHeader FromBytes(byte[] buffer, int offset)
        {
            if (buffer == null || offset < 0 || offset + SIZE > buffer.Length)
                return null;
            byte[] bytes = new byte[SIZE];
            Array.Copy(buffer, offset, bytes, 0, SIZE);
            ByteList list = new ByteList(bytes);
            if (!Mem.Compare(list.GetBuffer(MAGIC.Length), MAGIC))
                return null;
            if (list.GetByte8() != FORMAT)
                return null;
            SbinHeader header = new SbinHeader();
            header.Flags = list.GetByte8();
            header.DeviceTyp = (MirevelDeviceTyp)list.GetByte16();
            header.ProcRev = list.GetByte8();
            header.VerHi = list.GetByte8();
            header.VerLo = list.GetByte8();
            header.VerLit = list.GetByte8();
            header.VerBase = list.GetByte16();
            header.SoftSize = (int)list.GetByte32();
            header.ImageAddr = list.GetByte32();
            header.ImageCrc = list.GetByte32();
            header.Key = list.GetByte32();
            if (header.SoftSize <= 0)
                return null;
            return header;
        }
    }
}
