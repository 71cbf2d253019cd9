using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Состояние ответа сервера (поле status пакета ProtoMjgs)
    /// </summary>
    public enum MjgsStatus
    {
        [Description("ОК")]
        Ok = 0,
        [Description("Неверный формат запроса")]
        BadRequest = 1,
        [Description("Неверное имя пользователя или пароль")]
        WrongLogin = 2,
        [Description("Вход на сервер не выполнен")]
        NotLoggedIn = 3,
        [Description("Устройства нет в списке сервера")]
        DeviceUnknown = 4,
        [Description("Устройство не на связи с сервером")]
        DeviceOffline = 5
    }

    /// <summary>
    /// Протокол обмена программы с сервером (ПЦН) по TCP: запрос - ответ пакетами одного вида
    /// (MjgsPacket). Сервер отдает списки групп, объектов и приборов в форматах записей
    /// MS_GroupData, MS_ObjectData, MS_DeviceData, MD_ObjectData и передает кадры протокола
    /// устройства (ProtoMsrv) прибору, который на связи с сервером. Пароль связи прибора знает
    /// сервер: он сам входит в прибор, программа в прибор не входит.
    ///
    /// Пакет (числа младшим байтом вперед):
    ///   смещение размер
    ///   0        4      "MJGS" - начало пакета
    ///   4        2      команда; ответ повторяет ее
    ///   6        2      состояние: в запросе 0, в ответе MjgsStatus
    ///   8        4      seq - номер запроса; ответ повторяет его
    ///   12       4      серийный номер прибора, к которому идет кадр (0 - сам сервер)
    ///   16       4      E - данные зашифрованы с этого смещения (E = N - не зашифрованы)
    ///   20       4      N - длина данных
    ///   24       N      данные
    /// Ответ с состоянием, кроме Ok, без данных: текст состояния становится LastError.
    ///
    /// Шифрование (после входа): байты данных [E, N) складываются (XOR) с потоком
    /// SHA-256(ключ || seq u32 || направление u8 (0 запрос, 1 ответ) || номер блока u32), по 32
    /// байта на блок; ключ сеанса = SHA-256(пароль в UTF-8 || nonce). Так передаются кадры
    /// устройства (E = 0) и список приборов (E = 4: их записи несут пароли).
    ///
    /// Команды (данные запроса -> данные ответа Ok):
    ///   1   Hello   -  -> версия сервера u32 (старшие 16 бит - major, младшие - minor, 2.2 -
    ///               0x00020002), ID сервера u32, nonce[16]; без входа
    ///   2   Login   вид программы u8 (0 - Drive, 1 - Sibir), длина имени u8, имя UTF-8,
    ///               SHA-256(nonce || имя UTF-8 || 0 || пароль UTF-8)[32] -> -;
    ///               неверное имя или пароль - WrongLogin
    ///   3   Logout  -  -> -
    ///   100 объекты: число объектов i32, затем записи MD_ObjectData.LoadBytes (сервер до 2.2 и
    ///               до смены нумерации версий)
    ///   119 приборы: число приборов i32, затем записи MS_DeviceData (шифрованы с 4-го байта)
    ///   123 группы: записи MS_GroupData подряд
    ///   168 состояния объектов (сервер с 2.2): длина записи объекта i32 (16), число объектов
    ///               i32, затем записи MD_ObjectData.LoadBytesEx (номер, номер прибора,
    ///               состояние, динамическое состояние: бит 0 - прибор на связи)
    ///   200 кадр устройства: в поле прибора - его серийный номер, данные - кадр ProtoMsrv
    ///               (шифрован) -> кадр ответа прибора (шифрован); прибор не на связи -
    ///               DeviceOffline, нет в списке - DeviceUnknown
    /// Нумерация версий: сервер 4.6 .. 4.9 - до смены нумерации (IsBeforeVersionDecrease),
    /// после нее версии начаты заново с 2.0.
    /// </summary>
    public class ProtoMjgs : ProtoBase
    {
        public const int HEADER_SIZE = 24;
        public const int MAX_DATA_SIZE = 16 * 1024 * 1024;
        public const int NONCE_SIZE = 16;
        public const int PROOF_SIZE = 32;
        public static readonly byte[] SIGNATURE = { (byte)'M', (byte)'J', (byte)'G', (byte)'S' };

        public const int CMD_HELLO = 1;
        public const int CMD_LOGIN = 2;
        public const int CMD_LOGOUT = 3;
        public const int CMD_OBJECT_LIST = 100;
        public const int CMD_DEVICE_LIST = 119;
        public const int CMD_GROUP_LIST = 123;
        public const int CMD_OBJECT_STATES = 168;
        public const int CMD_DEVICE_FRAME = 200;

        public const byte DIRECTION_REQUEST = 0;
        public const byte DIRECTION_ANSWER = 1;

        /// <summary>Ожидание ответа сервера на свой запрос</summary>
        private const int TIMEOUT_MS = 10000;

        private LinkBase _channel;
        private string _user;
        private string _pass;
        private bool _isSibir;
        private List<byte> _rx;
        private AutoResetEvent _rxEvent;
        private uint _seq;
        private byte _frameSeq;
        private readonly object _requestLock = new object();
        private byte[] _key;
        private uint _pcnVersion;
        private uint _pcnId;
        private uint _deviceSerial;

        public ProtoMjgs(LinkBase channel, string user, string pass, bool isSibir) : base(ModuleTyp.DeviceConnect, "MJGS")
        {
            _channel = channel;
            _user = user ?? "";
            _pass = pass ?? "";
            _isSibir = isSibir;
            _rx = new List<byte>();
            _rxEvent = new AutoResetEvent(false);
            _seq = 0;
            _frameSeq = 0;
            _key = null;
            _channel.DataReceived += ChannelDataReceived;
        }

        #region Свойства

        /// <summary>
        /// Канал до сервера (TCP)
        /// </summary>
        public LinkBase Channel
        {
            get { return _channel; }
        }

        /// <summary>
        /// Версия сервера из ответа на Hello: 0xMMMMmmmm (major, minor)
        /// </summary>
        public uint PcnVersion
        {
            get { return _pcnVersion; }
        }

        public string PcnVersionString
        {
            get { return (_pcnVersion >> 16) + "." + (_pcnVersion & 0xFFFF); }
        }

        /// <summary>
        /// ID сервера из ответа на Hello
        /// </summary>
        public uint PcnId
        {
            get { return _pcnId; }
        }

        /// <summary>
        /// Версия сервера в нумерации до ее смены (4.x); после смены нумерация начата с 2.0
        /// </summary>
        public bool IsBeforeVersionDecrease
        {
            get { return _pcnVersion >= 0x00040000; }
        }

        /// <summary>
        /// Серийный номер прибора, которому идут кадры устройства (Request)
        /// </summary>
        public uint DeviceSerial
        {
            get { return _deviceSerial; }
            set { _deviceSerial = value; }
        }

        #endregion

        #region Сеанс

        /// <summary>
        /// Вход на сервер в открытом канале: Hello (версия, ID, nonce), затем Login
        /// </summary>
        public bool Login()
        {
            _key = null;
            MjgsPacket hello = MjgsSendPacketGetAnswer(CMD_HELLO, null, 0, 0);
            if (hello == null)
                return false;
            byte[] nonce;
            try
            {
                ByteList list = new ByteList(hello._pData);
                _pcnVersion = list.GetByte32();
                _pcnId = list.GetByte32();
                nonce = list.GetBuffer(NONCE_SIZE);
            }
            catch (IndexOutOfRangeException)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Неверный формат ответа сервера");
                return false;
            }

            byte[] user = Encoding.UTF8.GetBytes(_user);
            int userSize = Math.Min(user.Length, 255);
            ByteList data = new ByteList();
            data.AddByte8((byte)(_isSibir ? 1 : 0));
            data.AddByte8((byte)userSize);
            data.AddBufferLimited(user, userSize);
            data.AddBufferLimited(LoginProof(nonce, _user, _pass), PROOF_SIZE);
            byte[] buffer = data.Buffer;
            if (MjgsSendPacketGetAnswer(CMD_LOGIN, buffer, buffer.Length, 0) == null)
                return false;
            _key = SessionKey(nonce, _pass);
            return true;
        }

        /// <summary>
        /// Выход из сервера (ответ ждется не дольше timeoutMs)
        /// </summary>
        public void Logout(int timeoutMs)
        {
            MjgsPacket answer;
            SendPacket(CMD_LOGOUT, null, 0, 0, false, timeoutMs, out answer);
            _key = null;
        }

        #endregion

        #region Обмен

        /// <summary>
        /// Запрос к серверу: команда command с первыми dataSize байтами data (data может быть
        /// null), к прибору с серийным номером device (0 - к самому серверу). Возвращает ответ
        /// или null (ошибка в LastError).
        /// </summary>
        public MjgsPacket MjgsSendPacketGetAnswer(int command, byte[] data, int dataSize, int device)
        {
            MjgsPacket answer;
            if (!SendPacket(command, data, dataSize, (uint)device, false, TIMEOUT_MS, out answer))
                return null;
            return answer;
        }

        /// <summary>
        /// Кадр устройства прибору DeviceSerial через сервер
        /// </summary>
        public override bool Request(int addr, DeviceCmd cmd, byte[] data, int timeoutMs, out byte[] answer)
        {
            answer = null;
            lock (_requestLock)
            {
                _frameSeq++;
                byte[] frame = new ProtoMsrv.Frame(_frameSeq, (byte)addr, (byte)cmd, 0, data).ToBytes();
                MjgsPacket packet;
                if (!SendPacket(CMD_DEVICE_FRAME, frame, frame.Length, _deviceSerial, true, timeoutMs, out packet))
                    return false;
                byte[] received = packet._pDataPartiallyDecrypted.Length != 0 ? packet._pDataPartiallyDecrypted : packet._pData;
                ModuleError error;
                bool result = DeviceFrameAnswer(received, _frameSeq, cmd, out answer, out error);
                LastError = error;
                return result;
            }
        }

        /// <summary>
        /// Разбор кадра ответа прибора (ProtoMsrv) на запрос seq, cmd: данные при Ok, иначе
        /// ошибка с текстом состояния (или текстом прибора при Error)
        /// </summary>
        public static bool DeviceFrameAnswer(byte[] received, byte seq, DeviceCmd cmd, out byte[] answer, out ModuleError error)
        {
            answer = null;
            ProtoMsrv.Frame frame = ProtoMsrv.Frame.Extract(new List<byte>(received ?? new byte[0]));
            if (frame == null || frame.Seq != seq || frame.Cmd != (byte)cmd)
            {
                error = new ModuleError(ModuleErrorCode.Exception, "Неверный кадр ответа устройства");
                return false;
            }
            MsrvCommandResult status = (MsrvCommandResult)frame.Status;
            if (status == MsrvCommandResult.Ok)
            {
                answer = frame.Data;
                error = new ModuleError(ModuleErrorCode.None, "");
                return true;
            }
            string text = MsrvCommand.GetText(status);
            if (status == MsrvCommandResult.Error && frame.Data.Length > 0)
                text = Encoding.UTF8.GetString(frame.Data);
            error = new ModuleError(ModuleErrorCode.Exception, text);
            return false;
        }

        private bool SendPacket(int command, byte[] data, int dataSize, uint device, bool isEncrypted, int timeoutMs, out MjgsPacket answer)
        {
            answer = null;
            lock (_requestLock)
            {
                _seq++;
                MjgsPacket request = new MjgsPacket();
                request._nCommand = command;
                request._nSeq = _seq;
                request._nDevice = device;
                request._pData = new byte[data == null ? 0 : Math.Min(dataSize, data.Length)];
                if (data != null)
                    Array.Copy(data, request._pData, request._pData.Length);
                request._nEncryptedFrom = request._pData.Length;
                if (isEncrypted && _key != null)
                {
                    request._nEncryptedFrom = 0;
                    request._pData = Crypt(_key, request._nSeq, DIRECTION_REQUEST, request._pData, 0);
                }

                lock (_rx)
                {
                    _rx.Clear();
                }
                _rxEvent.Reset();

                if (!_channel.SendBytes(ToBytes(request)))
                {
                    LastError = new ModuleError(ModuleErrorCode.Timeout, _channel.LastError.Message);
                    return false;
                }

                DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
                while (true)
                {
                    MjgsPacket received = null;
                    lock (_rx)
                    {
                        MjgsPacket p;
                        while ((p = Extract(_rx)) != null)
                        {
                            // Ответы на прежние (прерванные) запросы пропускаются
                            if (p._nSeq == request._nSeq && p._nCommand == command)
                            {
                                received = p;
                                break;
                            }
                        }
                    }
                    if (received != null)
                    {
                        if (received._nStatus != (int)MjgsStatus.Ok)
                        {
                            LastError = new ModuleError(ModuleErrorCode.Exception, ((MjgsStatus)received._nStatus).ToText());
                            return false;
                        }
                        if (received._nEncryptedFrom < received._pData.Length && _key != null)
                            received._pDataPartiallyDecrypted = Crypt(_key, received._nSeq, DIRECTION_ANSWER, received._pData, received._nEncryptedFrom);
                        LastError = new ModuleError(ModuleErrorCode.None, "");
                        answer = received;
                        return true;
                    }

                    if (!WaitReceived(_rxEvent, end, "Сервер не отвечает"))
                        return false;
                }
            }
        }

        private void ChannelDataReceived(object sender, byte[] buffer)
        {
            lock (_rx)
            {
                _rx.AddRange(buffer);
            }
            _rxEvent.Set();
        }

        #endregion

        #region Пакет

        /// <summary>
        /// Байты пакета: заголовок и _pData
        /// </summary>
        public static byte[] ToBytes(MjgsPacket packet)
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(SIGNATURE, SIGNATURE.Length);
            list.AddByte16((ushort)packet._nCommand);
            list.AddByte16((ushort)packet._nStatus);
            list.AddByte32(packet._nSeq);
            list.AddByte32(packet._nDevice);
            list.AddByte32((uint)packet._nEncryptedFrom);
            list.AddByte32((uint)packet._pData.Length);
            list.AddBufferLimited(packet._pData, packet._pData.Length);
            return list.Buffer;
        }

        /// <summary>
        /// Извлекает первый целый пакет из начала буфера (байты до него и сам пакет удаляются);
        /// null - целого пакета пока нет. Данные не расшифровываются.
        /// </summary>
        public static MjgsPacket Extract(List<byte> buffer)
        {
            while (buffer.Count > 0)
            {
                int match = 0;
                while (match < SIGNATURE.Length && match < buffer.Count && buffer[match] == SIGNATURE[match])
                    match++;
                if (match < SIGNATURE.Length && match < buffer.Count)
                {
                    buffer.RemoveAt(0);
                    continue;
                }
                if (buffer.Count < HEADER_SIZE)
                    return null;
                ByteList header = new ByteList(buffer.GetRange(0, HEADER_SIZE).ToArray());
                header.GetBuffer(SIGNATURE.Length);
                MjgsPacket packet = new MjgsPacket();
                packet._nCommand = header.GetByte16();
                packet._nStatus = header.GetByte16();
                packet._nSeq = header.GetByte32();
                packet._nDevice = header.GetByte32();
                uint encryptedFrom = header.GetByte32();
                uint size = header.GetByte32();
                if (size > MAX_DATA_SIZE || encryptedFrom > size)
                {
                    buffer.RemoveAt(0);
                    continue;
                }
                if (buffer.Count < HEADER_SIZE + (int)size)
                    return null;
                packet._nEncryptedFrom = (int)encryptedFrom;
                packet._pData = buffer.GetRange(HEADER_SIZE, (int)size).ToArray();
                buffer.RemoveRange(0, HEADER_SIZE + (int)size);
                return packet;
            }
            return null;
        }

        /// <summary>
        /// Копия data, у которой байты с from сложены (XOR) с потоком ключа пакета seq в
        /// направлении direction; то же действие и расшифровывает
        /// </summary>
        public static byte[] Crypt(byte[] key, uint seq, byte direction, byte[] data, int from)
        {
            byte[] result = (byte[])data.Clone();
            using (SHA256 sha = SHA256.Create())
            {
                byte[] block = new byte[key.Length + 9];
                Array.Copy(key, block, key.Length);
                BitConverter.GetBytes(seq).CopyTo(block, key.Length);
                block[key.Length + 4] = direction;
                byte[] stream = null;
                for (int i = from; i < result.Length; i++)
                {
                    int pos = i - from;
                    if (pos % 32 == 0)
                    {
                        BitConverter.GetBytes((uint)(pos / 32)).CopyTo(block, key.Length + 5);
                        stream = sha.ComputeHash(block);
                    }
                    result[i] ^= stream[pos % 32];
                }
            }
            return result;
        }

        /// <summary>
        /// Подпись входа: SHA-256(nonce || имя UTF-8 || 0 || пароль UTF-8)
        /// </summary>
        public static byte[] LoginProof(byte[] nonce, string user, string pass)
        {
            byte[] u = Encoding.UTF8.GetBytes(user ?? "");
            byte[] p = Encoding.UTF8.GetBytes(pass ?? "");
            byte[] buffer = new byte[nonce.Length + u.Length + 1 + p.Length];
            Array.Copy(nonce, 0, buffer, 0, nonce.Length);
            Array.Copy(u, 0, buffer, nonce.Length, u.Length);
            Array.Copy(p, 0, buffer, nonce.Length + u.Length + 1, p.Length);
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(buffer);
            }
        }

        /// <summary>
        /// Ключ сеанса: SHA-256(пароль UTF-8 || nonce)
        /// </summary>
        public static byte[] SessionKey(byte[] nonce, string pass)
        {
            byte[] p = Encoding.UTF8.GetBytes(pass ?? "");
            byte[] buffer = new byte[p.Length + nonce.Length];
            Array.Copy(p, 0, buffer, 0, p.Length);
            Array.Copy(nonce, 0, buffer, p.Length, nonce.Length);
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(buffer);
            }
        }

        #endregion
    }
}
