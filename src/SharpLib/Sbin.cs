using System;
using System.IO;

namespace SharpLib
{
    /// <summary>
    /// Файл ПО устройства (.sbin, .sbinx) и его запись пакетами (окно WindowWriteSbin: GetBlock,
    /// MirevelDeviceConnect.WriteSbinPacket, DecodeBlock, NextBlock).
    ///
    /// Файл (числа - младшим байтом вперед): образы ПО подряд, в .sbin один, в .sbinx несколько
    /// (например, для разных ревизий процессора; DecodeFile берет образ с номером blockStart).
    /// Образ:
    ///   смещение размер
    ///   0        32     заголовок (SbinHeader):
    ///                     0  4  "SBIN"
    ///                     4  1  версия формата, 1
    ///                     5  1  флаги: бит 0 - устройство принимает ПО только загрузчиком XMODEM
    ///                           через COM порт
    ///                     6  2  тип устройства (MirevelDeviceTyp)
    ///                     8  1  ревизия процессора, 0 - любая
    ///                     9  3  версия ПО hi, lo, lit
    ///                     12 2  версия базы конфигурации
    ///                     14 4  размер образа S
    ///                     18 4  адрес образа в памяти программ устройства
    ///                     22 4  CRC-32 раскодированного образа
    ///                     26 4  ключ кодирования K
    ///                     30 2  0
    ///   32       S      образ, закодированный: x = K; для каждого байта x = x * 1103515245 + 12345
    ///                   (32 бита), байт файла = байт образа XOR (x >> 16) &amp; 0xFF
    ///   32+S     4      CRC-32 (Crc32) байтов 0..31+S образа в файле
    /// Образ с неверной меткой, версией формата, размером или CRC-32 не декодируется.
    ///
    /// Запись: пакет заголовка (PacketNum -1), затем пакеты образа 0..N-1 по PacketSize байт
    /// (последний короче): приборы Сибирь принимают 512 байт, прочие 256, XMODEM 128.
    /// Пакет - данные команды ProtoMsrv SbinPacket (адрес модуля - в кадре):
    ///   номер u16, 0xFFFF - пакет заголовка
    ///   заголовок: флаги u8 (бит 0 - разрешена смена версии базы, IsForceVerBaseChange),
    ///              адрес модуля u8, заголовок образа [32]
    ///   образ:     адрес в памяти программ u32, байты образа
    ///   CRC-16/CCITT-FALSE (ProtoMsrv.Crc16) предыдущих байтов пакета u16
    /// Ответ загрузчика: результат u8 (SbinResult), номер пакета u16.
    /// Загрузчик проверяет пакет заголовка: формат и CRC, адрес модуля (AddrWrong), тип
    /// устройства (DeviceWrong), ревизию процессора (ProcRevWrong), версию базы (BaseWrong, если
    /// смена не разрешена); пакет образа: CRC (CrcWrong), номер по порядку (OrderWrong), адрес
    /// (AddrWrong); после последнего - CRC-32 образа (ImageCrcWrong). Приняв последний пакет,
    /// устройство отвечает и перезагружается с новым ПО (может и не успеть ответить); при смене
    /// версии базы его конфигурация сбрасывается.
    ///
    /// XMODEM (загрузчик через COM порт, без протокола): SOH, номер u8 (пакет заголовка 0xFF -
    /// после сброса устройства запускает загрузчик), 255 - номер, 128 байт (флаги, адрес модуля
    /// и заголовок образа, либо байты образа; остаток 0x1A), сумма 128 байт u8. Ответ: ACK -
    /// принят, NAK - ошибка контрольной суммы, CAN и байт SbinResult - отказ.
    /// </summary>
    public class Sbin
    {
        public const ushort HEADER_PACKET_NUM = 0xFFFF;
        public const byte FLAG_FORCE_VER_BASE_CHANGE = 0x01;
        public const int PACKET_SIZE = 256;
        public const int PACKET_SIZE_SIBERIA = 512;
        public const int PACKET_SIZE_XMODEM = 128;
        public const int ANSWER_SIZE = 3;

        public const byte XMODEM_SOH = 0x01;
        public const byte XMODEM_ACK = 0x06;
        public const byte XMODEM_NAK = 0x15;
        public const byte XMODEM_CAN = 0x18;
        public const byte XMODEM_PAD = 0x1A;

        private int _addr;
        private bool _isSiberia;
        private SbinHeader _header;
        private byte[] _headerBytes;
        private byte[] _image;
        private int _packetSize;
        private int _packetNum;
        private bool _isForceVerBaseChange;
        private string _info;

        public Sbin()
            : this(0, false)
        {
        }

        /// <summary>
        /// addr - адрес модуля на RS-485, которому идет ПО (0 - сам прибор); isSiberia - прибор
        /// семейства Сибирь (размер пакета)
        /// </summary>
        public Sbin(int addr, bool isSiberia)
        {
            _addr = addr;
            _isSiberia = isSiberia;
            _header = null;
            _headerBytes = null;
            _image = null;
            _packetSize = PACKET_SIZE;
            _packetNum = -1;
            _isForceVerBaseChange = false;
            _info = "";
        }

        #region Свойства

        /// <summary>Заголовок декодированного образа (null до DecodeFile)</summary>
        public SbinHeader Header
        {
            get { return _header; }
        }

        /// <summary>Описание образа для окна</summary>
        public string Info
        {
            get { return _info; }
        }

        public bool IsXmodem
        {
            get { return _header != null && _header.IsXmodem; }
        }

        /// <summary>Байтов образа в пакете</summary>
        public int PacketSize
        {
            get { return _packetSize; }
        }

        /// <summary>Номер текущего пакета: -1 - заголовок, далее пакеты образа с 0</summary>
        public int PacketNum
        {
            get { return _packetNum; }
            set { _packetNum = value; }
        }

        /// <summary>Разрешить устройству смену версии базы (со сбросом конфигурации)</summary>
        public bool IsForceVerBaseChange
        {
            get { return _isForceVerBaseChange; }
            set { _isForceVerBaseChange = value; }
        }

        private int PacketCount
        {
            get { return (_header.SoftSize + _packetSize - 1) / _packetSize; }
        }

        #endregion

        #region Файл

        /// <summary>
        /// Читает файл и декодирует образ номер blockStart; запись начинается с пакета заголовка.
        /// false - файл не прочитан, образа нет или он поврежден.
        /// </summary>
        public bool DecodeFile(string path, byte blockStart)
        {
            byte[] file;
            try
            {
                file = File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                return false;
            }

            int offset = 0;
            SbinHeader header;
            for (int i = 0; ; i++)
            {
                header = SbinHeader.FromBytes(file, offset);
                if (header == null || header.SoftSize > file.Length - offset - SbinHeader.SIZE - 4)
                    return false;
                if (i == blockStart)
                    break;
                offset += SbinHeader.SIZE + header.SoftSize + 4;
            }

            int size = SbinHeader.SIZE + header.SoftSize;
            int p = offset + size;
            uint crc = (uint)(file[p] | (file[p + 1] << 8) | (file[p + 2] << 16) | (file[p + 3] << 24));
            if (Crc32(file, offset, size) != crc)
                return false;

            byte[] image = new byte[header.SoftSize];
            uint x = header.Key;
            unchecked
            {
                for (int i = 0; i < image.Length; i++)
                {
                    x = x * 1103515245 + 12345;
                    image[i] = (byte)(file[offset + SbinHeader.SIZE + i] ^ (x >> 16));
                }
            }

            _header = header;
            _headerBytes = new byte[SbinHeader.SIZE];
            Array.Copy(file, offset, _headerBytes, 0, SbinHeader.SIZE);
            _image = image;
            if (header.IsXmodem)
                _packetSize = PACKET_SIZE_XMODEM;
            else
                _packetSize = _isSiberia ? PACKET_SIZE_SIBERIA : PACKET_SIZE;
            _packetNum = -1;

            _info = "Устройство: " + header.DeviceTyp.ToText() + Environment.NewLine +
                "Версия ПО: " + header.VerHi + "." + header.VerLo + "." + header.VerLit + ", версия базы: " + header.VerBase + Environment.NewLine +
                "Ревизия процессора: " + (header.ProcRev == 0 ? "любая" : header.ProcRev.ToString()) + Environment.NewLine +
                "Размер: " + header.SoftSize + " байт";
            if (header.IsXmodem)
                _info += Environment.NewLine + "Загрузчик XMODEM: требуется подключение через COM порт";
            return true;
        }

        #endregion

        #region Пакеты

        /// <summary>
        /// Текущий пакет (PacketNum) для передачи устройству
        /// </summary>
        public byte[] GetBlock()
        {
            if (_header == null)
                return null;

            ByteList payload = new ByteList();
            uint imageAddr = 0;
            if (_packetNum < 0)
            {
                payload.AddByte8(_isForceVerBaseChange ? FLAG_FORCE_VER_BASE_CHANGE : (byte)0);
                payload.AddByte8((byte)_addr);
                payload.AddBufferLimited(_headerBytes, SbinHeader.SIZE);
            }
            else
            {
                int start = _packetNum * _packetSize;
                int count = Math.Min(_packetSize, _image.Length - start);
                byte[] bytes = new byte[count];
                Array.Copy(_image, start, bytes, 0, count);
                payload.AddBufferLimited(bytes, count);
                imageAddr = _header.ImageAddr + (uint)start;
            }

            ByteList packet = new ByteList();
            if (IsXmodem)
            {
                byte[] data = new byte[PACKET_SIZE_XMODEM];
                for (int i = 0; i < data.Length; i++)
                    data[i] = XMODEM_PAD;
                Array.Copy(payload.Buffer, data, payload.Buffer.Length);
                byte num = (byte)_packetNum;
                byte sum = 0;
                foreach (byte b in data)
                    sum += b;
                packet.AddByte8(XMODEM_SOH);
                packet.AddByte8(num);
                packet.AddByte8((byte)(255 - num));
                packet.AddBufferLimited(data, data.Length);
                packet.AddByte8(sum);
                return packet.Buffer;
            }

            packet.AddByte16(CurrentNum());
            if (_packetNum >= 0)
                packet.AddByte32(imageAddr);
            byte[] body = payload.Buffer;
            packet.AddBufferLimited(body, body.Length);
            byte[] withoutCrc = packet.Buffer;
            packet.AddByte16(ProtoMsrv.Crc16(withoutCrc, 0, withoutCrc.Length));
            return packet.Buffer;
        }

        /// <summary>
        /// Результат из ответа устройства на текущий пакет
        /// </summary>
        public SbinResult DecodeBlock(byte[] answer)
        {
            if (answer == null || answer.Length == 0)
                return SbinResult.AnswerWrong;

            if (IsXmodem)
            {
                byte last = answer[answer.Length - 1];
                if (last == XMODEM_ACK)
                    return SbinResult.Ok;
                if (last == XMODEM_NAK)
                    return SbinResult.CrcWrong;
                if (answer.Length >= 2 && answer[answer.Length - 2] == XMODEM_CAN)
                    return ToResult(last);
                return SbinResult.AnswerWrong;
            }

            if (answer.Length != ANSWER_SIZE)
                return SbinResult.AnswerWrong;
            if ((answer[1] | (answer[2] << 8)) != CurrentNum())
                return SbinResult.AnswerWrong;
            return ToResult(answer[0]);
        }

        /// <summary>
        /// Переход к следующему пакету; false - текущий пакет последний
        /// </summary>
        public bool NextBlock()
        {
            if (IsLastBlock())
                return false;
            _packetNum++;
            return true;
        }

        public bool IsLastBlock()
        {
            return _header != null && _packetNum >= PacketCount - 1;
        }

        public static string ResultToString(SbinResult result)
        {
            return result.ToText();
        }

        /// <summary>
        /// CRC-32 (IEEE 802.3: полином 0xEDB88320 с отражением, начальное 0xFFFFFFFF, инверсия)
        /// </summary>
        public static uint Crc32(byte[] buffer, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 1) != 0)
                        crc = (crc >> 1) ^ 0xEDB88320;
                    else
                        crc >>= 1;
                }
            }
            return ~crc;
        }

        private ushort CurrentNum()
        {
            return _packetNum < 0 ? HEADER_PACKET_NUM : (ushort)_packetNum;
        }

        private static SbinResult ToResult(byte code)
        {
            if (!Enum.IsDefined(typeof(SbinResult), code))
                return SbinResult.AnswerWrong;
            return (SbinResult)code;
        }

        #endregion
    }
}
