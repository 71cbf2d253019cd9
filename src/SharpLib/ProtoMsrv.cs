using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Протокол обмена программы с устройством (прибором) по прямому каналу: COM порт (USB,
    /// RS-232), DATA модем, TCP; web подключение (Wia) передает те же кадры через HTTP
    /// (см. ChannelWeb). Запрос - ответ: программа передает кадр запроса и ждет кадр ответа с
    /// тем же номером.
    ///
    /// Кадр (запрос и ответ одинаковы, числа - младшим байтом вперед):
    ///   смещение размер
    ///   0        1      0xA5 - начало кадра
    ///   1        2      L = 4 + N - длина полей seq..data
    ///   3        1      seq - номер запроса, ответ повторяет его
    ///   4        1      addr - адрес модуля на RS-485 (0 - сам прибор)
    ///   5        1      cmd - код команды (DeviceCmd), ответ повторяет его
    ///   6        1      status - в запросе 0, в ответе MsrvCommandResult
    ///   7        N      data - данные команды
    ///   7+N      2      CRC-16/CCITT-FALSE (полином 0x1021, начальное 0xFFFF) байтов 1..6+N
    /// Приемник ищет 0xA5, при неверной длине или CRC отбрасывает один байт и ищет дальше.
    /// Ответ без кадра с номером запроса за время ожидания - MsrvCommandResult.Timeout.
    /// Состояние Error: данные ответа - текст ошибки в UTF-8, он становится LastError; другие
    /// состояния, кроме Ok, дают LastError с текстом MsrvCommand.GetText(status).
    ///
    /// Вход: после открытия канала прибор выполняет только Ping, GetNonce и SignIn, на прочие
    /// команды отвечает NotSignedIn, пока SignIn не пройдет. Web сервер проверяет токен в
    /// каждом HTTP запросе, кадры с верным токеном выполняются как после входа.
    ///
    /// Команды (данные запроса -> данные ответа Ok):
    ///   Ping            -                                   -> -
    ///   GetNonce        -                                   -> nonce[16], новое на каждый запрос
    ///   SignIn          mode u8, 0 - открытый пароль: пароль в UTF-8;
    ///                   1 - шифрованный: SHA-256(nonce || пароль в UTF-8)[32] с nonce
    ///                   последнего GetNonce                 -> версия (13 байт): тип u16
    ///                   (MirevelDeviceTyp), серийный номер u32, hi u8, lo u8, lit u8, base u16,
    ///                   hwRev u8, swRev u8; неверный пароль - WrongPassword
    ///   SignOut         -                                   -> -, сеанс закрыт
    ///   ReadBlock       тип блока u8 (DeviceBlockBaseTyp), часть i8 (-1 весь блок),
    ///                   частей u8                           -> байты блока (или его части)
    ///   WriteBlock      тип блока u8, часть i8, частей u8, байты блока (или части) -> -
    ///                   Часть p из n: байты [p*s, min((p+1)*s, длина)), s = ceil(длина / n)
    ///   ReadDiag        тип u8 (MirevelDiagBlockTyp), часть i8, частей u8 -> байты
    ///                   диагностического блока (или части)
    ///   ReadService     тип u8 (MirevelServiceBlockTyp), данные запроса -> данные ответа
    ///   SetGuard        раздел u8 (с 0), состояние u8 (0 снят, 1 на охране) -> -
    ///   SetRele         глобальный номер выхода u16, состояние u8 (0/1) -> -
    ///   SetTime         год u16, месяц, день, час, минута, секунда u8 (местное время) -> -
    ///   Restart         -                                   -> -, затем прибор перезагружается
    ///   Factory         -                                   -> -, затем заводская конфигурация
    ///   BatteryHoursGet -                                   -> часы работы АКБ u32
    ///   BatteryHoursSet часы u32                            -> -
    ///   KeysSecretWrite этап u8 (1 - подготовка, 2 - запись), для этапа 2 секрет[8] -> -
    ///   SearchBluetooth -                                   -> InProgress, пока идет поиск;
    ///                   затем 5 записей: MAC[6], длина имени u8, имя UTF-8
    ///   SearchTemperatureSensors -                          -> InProgress, пока идет поиск;
    ///                   затем 8 ROM кодов u64 (0 - пусто)
    ///   SibAnalogIn     вход u8                             -> значение float, реальное float
    ///   SibAnalogIn2    группа u8, вход u8                  -> значение float
    ///   KtsVibroTest    мощность u32                        -> -
    ///   SbinPacket      пакет файла ПО (см. Sbin)           -> результат u8 (SbinResult), номер
    ///                   пакета u16
    ///   JournalRead     банк u8, первая запись u32, число записей u16 -> всего записей u32,
    ///                   затем записи с первой (от старых к новым): длина u16, байты записи.
    ///                   Запись: номер u32 (счетчик прибора, 0 - без номера), время: год u16,
    ///                   месяц, день, час, минута, секунда u8 (местное время), длина текста u8,
    ///                   текст события UTF-8, длина GPS u8, координаты GPS текстом UTF-8 (длина 0 -
    ///                   без координат)
    ///   JournalClear    банк u8                             -> -
    ///                   Журнал с банком, которого у прибора нет (MirevelDeviceModelConst.GetJournals),
    ///                   не читается и не очищается: Error
    ///   TelemExDiag     -                                   -> число датчиков u8, затем
    ///                   температуры float
    /// </summary>
    public class ProtoMsrv : ProtoBase
    {
        public const byte FRAME_START = 0xA5;
        /// <summary>Байты кадра вне данных: начало, длина, seq, addr, cmd, status, CRC</summary>
        public const int FRAME_OVERHEAD = 9;
        public const int NONCE_SIZE = 16;
        public const int VERSION_SIZE = 13;
        public const byte SIGN_IN_PLAIN = 0;
        public const byte SIGN_IN_ENCRYPTED = 1;

        private LinkBase _channel;
        private List<byte> _rx;
        private AutoResetEvent _rxEvent;
        private byte _seq;
        private readonly object _requestLock = new object();

        /// <summary>
        /// Кадр протокола
        /// </summary>
        public class Frame
        {
            private byte _seq;
            private byte _addr;
            private byte _cmd;
            private byte _status;
            private byte[] _data;

            public byte Seq { get { return _seq; } set { _seq = value; } }
            public byte Addr { get { return _addr; } set { _addr = value; } }
            public byte Cmd { get { return _cmd; } set { _cmd = value; } }
            public byte Status { get { return _status; } set { _status = value; } }
            public byte[] Data { get { return _data; } set { _data = value; } }

            public Frame(byte seq, byte addr, byte cmd, byte status, byte[] data)
            {
                _seq = seq;
                _addr = addr;
                _cmd = cmd;
                _status = status;
                _data = data ?? new byte[0];
            }

            public byte[] ToBytes()
            {
                int len = 4 + _data.Length;
                byte[] frame = new byte[FRAME_OVERHEAD + _data.Length];
                frame[0] = FRAME_START;
                frame[1] = (byte)len;
                frame[2] = (byte)(len >> 8);
                frame[3] = _seq;
                frame[4] = _addr;
                frame[5] = _cmd;
                frame[6] = _status;
                Array.Copy(_data, 0, frame, 7, _data.Length);
                ushort crc = Crc16(frame, 1, 6 + _data.Length);
                frame[7 + _data.Length] = (byte)crc;
                frame[8 + _data.Length] = (byte)(crc >> 8);
                return frame;
            }

            /// <summary>
            /// Извлекает первый целый кадр из начала буфера (байты до него и сам кадр удаляются);
            /// null - целого кадра пока нет
            /// </summary>
            public static Frame Extract(List<byte> buffer)
            {
                while (buffer.Count > 0)
                {
                    if (buffer[0] != FRAME_START)
                    {
                        buffer.RemoveAt(0);
                        continue;
                    }
                    if (buffer.Count < 3)
                        return null;
                    int len = buffer[1] | (buffer[2] << 8);
                    if (len < 4)
                    {
                        buffer.RemoveAt(0);
                        continue;
                    }
                    int total = len + 5;
                    if (buffer.Count < total)
                        return null;
                    byte[] frame = buffer.GetRange(0, total).ToArray();
                    ushort crc = Crc16(frame, 1, len + 2);
                    if (frame[total - 2] != (byte)crc || frame[total - 1] != (byte)(crc >> 8))
                    {
                        buffer.RemoveAt(0);
                        continue;
                    }
                    buffer.RemoveRange(0, total);
                    byte[] data = new byte[len - 4];
                    Array.Copy(frame, 7, data, 0, data.Length);
                    return new Frame(frame[3], frame[4], frame[5], frame[6], data);
                }
                return null;
            }
        }

        public ProtoMsrv(LinkBase channel) : base(ModuleTyp.DeviceConnect, "MSRV")
        {
            _channel = channel;
            _rx = new List<byte>();
            _rxEvent = new AutoResetEvent(false);
            _seq = 0;
            _channel.DataReceived += ChannelDataReceived;
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE: полином 0x1021, начальное значение 0xFFFF, без отражения
        /// </summary>
        public static ushort Crc16(byte[] buffer, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(buffer[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    else
                        crc = (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Подпись шифрованного входа: SHA-256(nonce || пароль в UTF-8)
        /// </summary>
        public static byte[] SignInHash(byte[] nonce, string password)
        {
            byte[] pass = Encoding.UTF8.GetBytes(password ?? "");
            byte[] buffer = new byte[nonce.Length + pass.Length];
            Array.Copy(nonce, 0, buffer, 0, nonce.Length);
            Array.Copy(pass, 0, buffer, nonce.Length, pass.Length);
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(buffer);
            }
        }

        /// <summary>
        /// Часть part из parts байтов блока (part -1 - весь блок)
        /// </summary>
        public static byte[] GetPart(byte[] buffer, int part, int parts)
        {
            if (part < 0 || parts <= 1)
                return buffer;
            int size = (buffer.Length + parts - 1) / parts;
            int offset = Math.Min(part * size, buffer.Length);
            int count = Math.Min(size, buffer.Length - offset);
            byte[] result = new byte[count];
            Array.Copy(buffer, offset, result, 0, count);
            return result;
        }

        public override bool Request(int addr, DeviceCmd cmd, byte[] data, int timeoutMs, out byte[] answer)
        {
            answer = null;
            lock (_requestLock)
            {
                _seq++;
                byte seq = _seq;
                byte[] frame = new Frame(seq, (byte)addr, (byte)cmd, 0, data).ToBytes();

                lock (_rx)
                {
                    _rx.Clear();
                }
                _rxEvent.Reset();

                if (!_channel.SendBytes(frame))
                {
                    // Канал потерян - как и молчание устройства, это повод переподключиться
                    LastError = new ModuleError(ModuleErrorCode.Timeout, _channel.LastError.Message);
                    return false;
                }

                DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
                while (true)
                {
                    Frame received = null;
                    lock (_rx)
                    {
                        Frame f;
                        while ((f = Frame.Extract(_rx)) != null)
                        {
                            // Ответы на прежние (прерванные) запросы пропускаются
                            if (f.Seq == seq && f.Cmd == (byte)cmd)
                            {
                                received = f;
                                break;
                            }
                        }
                    }
                    if (received != null)
                        return Answer(received, out answer);

                    if (!WaitReceived(_rxEvent, end, MsrvCommand.GetText(MsrvCommandResult.Timeout)))
                        return false;
                }
            }
        }

        private bool Answer(Frame frame, out byte[] answer)
        {
            answer = null;
            MsrvCommandResult status = (MsrvCommandResult)frame.Status;
            if (status == MsrvCommandResult.Ok)
            {
                answer = frame.Data;
                LastError = new ModuleError(ModuleErrorCode.None, "");
                return true;
            }
            string text = MsrvCommand.GetText(status);
            if (status == MsrvCommandResult.Error && frame.Data.Length > 0)
                text = Encoding.UTF8.GetString(frame.Data);
            LastError = new ModuleError(ModuleErrorCode.Exception, text);
            return false;
        }

        private void ChannelDataReceived(object sender, byte[] buffer)
        {
            lock (_rx)
            {
                _rx.AddRange(buffer);
            }
            _rxEvent.Set();
        }
    }
}
