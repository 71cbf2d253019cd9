using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Соединение с устройством: канал (LinkBase) и протокол обмена (ProtoMsrv, см. его описание).
    /// Окна и менеджеры обращаются к устройству только через этот класс: подключение (вход по
    /// паролю связи), чтение и запись блоков конфигурации, диагностика, команды управления.
    /// Методы операций возвращают false (или null), текст ошибки - в LastError; код Timeout
    /// означает, что устройство не отвечает (см. DisconnectIfNotResponding).
    ///
    /// Виды подключения (конструкторы): USB (виртуальный COM порт), RS-232, DATA модем (ChannelModem
    /// поверх COM порта), TCP, web (Wia: те же кадры через HTTP с токеном, без пароля связи),
    /// XMODEM через RS-232 для загрузчика (только WriteSbinPacket, без протокола) и сервер: свой
    /// протокол сервера по TCP (PcnDrive, ProtoMjgs) или модуль связи производителя сервера
    /// (Pcn, ProtoMscLib). Соединение с сервером - вход на сервер по имени и паролю; кадры
    /// устройства идут прибору, заданному PcnApplySameTypSerial (или Connect), в прибор входит
    /// сам сервер.
    /// Lock/IsLocked - монитор общего соединения, который берут вызывающие (см.
    /// MirevelDeviceModel.GetDeviceConnect).
    /// </summary>
    public class MirevelDeviceConnect : ModuleBase
    {
        #region Константы

        /// <summary>Ожидание ответа на запрос</summary>
        private const int TIMEOUT_MS = 3000;
        /// <summary>Ожидание ответа через DATA модем</summary>
        private const int TIMEOUT_MODEM_MS = 10000;
        /// <summary>Ожидание ответа web сервера</summary>
        private const int TIMEOUT_WEB_MS = 15000;
        /// <summary>Ожидание ответа на пакет ПО</summary>
        private const int TIMEOUT_SBIN_MS = 10000;
        /// <summary>Ожидание ответа на завершение сеанса</summary>
        private const int TIMEOUT_SIGN_OUT_MS = 500;
        /// <summary>Ожидание ответа прибора через сервер</summary>
        private const int TIMEOUT_PCN_MS = 15000;

        public const int BLUETOOTH_SEARCH_COUNT = 5;
        public const int TEMPERATURE_SENSORS_COUNT = 8;

        #endregion

        #region Поля

        private DeviceConnectTyp _connectTyp;
        private LinkBase _channel;
        private ProtoBase _prot;
        private MirevelDeviceVersion _version;
        private string _linkPass;
        private MirevelDeviceTyp _typ;
        private uint _serial;
        private bool _isConnected;
        private bool _isLocked;
        private readonly object _lock = new object();
        private bool _isXmodem;
        private bool _isSignInPlain;
        private int _timeoutMs;
        /// <summary>
        /// Принятые части блоков, читаемых по частям: (прибор, адрес, тип блока) - байты частей;
        /// общие для всех соединений, чтобы повтор части через новое соединение с тем же прибором
        /// продолжил блок
        /// </summary>
        private static readonly Dictionary<string, List<byte>> _parts = new Dictionary<string, List<byte>>();

        #endregion

        #region Конструкторы

        /// <summary>
        /// USB: виртуальный COM порт устройства
        /// </summary>
        public MirevelDeviceConnect(string port, string linkPass, MirevelDeviceTyp typ, uint serial)
            : this(DeviceConnectTyp.Usb, new ChannelSerial(port, Hardware.USB_BAUDRATE), linkPass, typ, serial, TIMEOUT_MS)
        {
        }

        /// <summary>
        /// RS-232: COM порт с заданной скоростью
        /// </summary>
        public MirevelDeviceConnect(string port, int baudrate, string linkPass, MirevelDeviceTyp typ, uint serial)
            : this(DeviceConnectTyp.Rs232, new ChannelSerial(port, baudrate), linkPass, typ, serial, TIMEOUT_MS)
        {
        }

        /// <summary>
        /// DATA модем на COM порту: набор номера telNum, строка инициализации initString
        /// (пустая - строка по умолчанию)
        /// </summary>
        public MirevelDeviceConnect(string port, int baudrate, string telNum, string initString, string linkPass, MirevelDeviceTyp typ, uint serial)
            : this(DeviceConnectTyp.Data, CreateModem(port, baudrate, telNum, initString), linkPass, typ, serial, TIMEOUT_MODEM_MS)
        {
        }

        /// <summary>
        /// TCP: адрес и порт устройства
        /// </summary>
        public MirevelDeviceConnect(string address, string port, string linkPass, MirevelDeviceTyp typ, uint serial)
            : this(DeviceConnectTyp.Tcp, new ChannelTcp(address, port.ToIntEx()), linkPass, typ, serial, TIMEOUT_MS)
        {
        }

        /// <summary>
        /// Web (Wia): адрес web сервера и токен доступа; пароль связи не нужен
        /// </summary>
        public MirevelDeviceConnect(string wiaHost, string wiaToken)
            : this(DeviceConnectTyp.Wia, new ChannelWeb(wiaHost, wiaToken), "", MirevelDeviceTyp.Unknow, 0, TIMEOUT_WEB_MS)
        {
        }

        /// <summary>
        /// XMODEM через RS-232 для загрузчика устройства: только WriteSbinPacket
        /// </summary>
        public MirevelDeviceConnect(string port, int baudrate)
            : this(DeviceConnectTyp.Rs232, new ChannelSerial(port, baudrate), "", MirevelDeviceTyp.Unknow, 0, TIMEOUT_SBIN_MS)
        {
            _isXmodem = true;
        }

        /// <summary>
        /// Сервер (PcnDrive): протокол сервера ProtoMjgs по TCP, вход по имени и паролю
        /// пользователя сервера; isSibir - вход программой Sibir
        /// </summary>
        public MirevelDeviceConnect(bool isSibir, string pcnAddr, int pcnPort, string pcnUser, string pcnPass)
            : this(DeviceConnectTyp.PcnDrive, null, new ProtoMjgs(new ChannelTcp(pcnAddr, pcnPort), pcnUser, pcnPass, isSibir), "PCN " + pcnAddr + ":" + pcnPort, "", MirevelDeviceTyp.Unknow, 0, TIMEOUT_PCN_MS)
        {
        }

        /// <summary>
        /// Сервер через модуль связи (Pcn): MS_ServerClientLib*.dll по пути dllPath, вид клиента
        /// cliTyp передается модулю; isSibir модулю не нужен
        /// </summary>
        public MirevelDeviceConnect(bool isSibir, string pcnAddr, int pcnPort, string pcnUser, string pcnPass, string dllPath, int cliTyp)
            : this(DeviceConnectTyp.Pcn, null, new ProtoMscLib(dllPath, pcnAddr, pcnPort, pcnUser, pcnPass, cliTyp), "PCN " + pcnAddr + ":" + pcnPort, "", MirevelDeviceTyp.Unknow, 0, TIMEOUT_PCN_MS)
        {
        }

        private MirevelDeviceConnect(DeviceConnectTyp connectTyp, LinkBase channel, string linkPass, MirevelDeviceTyp typ, uint serial, int timeoutMs)
            : this(connectTyp, channel, new ProtoMsrv(channel), "DEV " + channel.LinkName, linkPass, typ, serial, timeoutMs)
        {
        }

        /// <summary>
        /// channel null - канал протокола сервера (ProtoMjgs.Channel) или его нет (модуль связи)
        /// </summary>
        private MirevelDeviceConnect(DeviceConnectTyp connectTyp, LinkBase channel, ProtoBase prot, string name, string linkPass, MirevelDeviceTyp typ, uint serial, int timeoutMs)
            : base(ModuleTyp.DeviceConnect, name)
        {
            _connectTyp = connectTyp;
            _channel = channel;
            if (_channel == null && prot is ProtoMjgs)
                _channel = ((ProtoMjgs)prot).Channel;
            _prot = prot;
            _version = null;
            _linkPass = linkPass ?? "";
            _typ = typ;
            _serial = serial;
            _isConnected = false;
            _isLocked = false;
            _isXmodem = false;
            _isSignInPlain = false;
            _timeoutMs = timeoutMs;
        }

        private static LinkBase CreateModem(string port, int baudrate, string telNum, string initString)
        {
            ChannelModem modem = new ChannelModem();
            modem.Channel = new ChannelSerial(port, baudrate);
            modem.Telephone = telNum;
            modem.InitString = initString;
            return modem;
        }

        #endregion

        #region Свойства

        public DeviceConnectTyp ConnectTyp
        {
            get { return _connectTyp; }
        }

        /// <summary>
        /// Канал передачи данных
        /// </summary>
        public LinkBase Channel
        {
            get { return _channel; }
        }

        /// <summary>
        /// Протокол обмена
        /// </summary>
        public ProtoBase Prot
        {
            get { return _prot; }
        }

        /// <summary>
        /// Версия, которую устройство сообщило при входе (null до первого входа)
        /// </summary>
        public MirevelDeviceVersion Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Пароль связи для входа
        /// </summary>
        public string LinkPass
        {
            get { return _linkPass; }
            set { _linkPass = value ?? ""; }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        /// <summary>
        /// Монитор соединения, общего для нескольких потоков
        /// </summary>
        public object Lock
        {
            get { return _lock; }
        }

        /// <summary>
        /// Монитор Lock взят вызывающим, который должен его освободить
        /// </summary>
        public bool IsLocked
        {
            get { return _isLocked; }
            set { _isLocked = value; }
        }

        #endregion

        #region Подключение

        /// <summary>
        /// Открывает канал и входит в устройство по паролю связи (шифрованным входом, или открытым,
        /// если последним удался UnencryptedVersion). Устройство другого типа или с другим
        /// серийным номером (если они заданы здесь или в конструкторе) не принимается.
        /// eventInterrupt прерывает набор номера модема и ожидание ответов.
        /// </summary>
        public bool Connect(MirevelDeviceTyp typ, uint serial, ManualResetEvent eventInterrupt)
        {
            if (_isConnected)
                return true;
            if (typ != MirevelDeviceTyp.Unknow)
                _typ = typ;
            if (serial != 0)
                _serial = serial;
            if (IsPcn)
                return PcnConnect(eventInterrupt);
            _channel.EventInterrupt = eventInterrupt;
            _prot.EventInterrupt = eventInterrupt;

            if (!_channel.Open())
            {
                LastError = new ModuleError(ModuleErrorCode.Timeout, _channel.LastError.Message);
                return false;
            }
            if (_isXmodem)
            {
                _isConnected = true;
                return true;
            }

            bool result;
            if (_connectTyp == DeviceConnectTyp.Wia)
            {
                // Web сервер проверяет токен в каждом запросе
                byte[] answer;
                result = Request(0, DeviceCmd.Ping, null, _timeoutMs, out answer);
            }
            else
            {
                result = SignIn(!_isSignInPlain);
                if (result && !IsExpectedDevice())
                    result = false;
            }
            if (!result)
            {
                _channel.Close();
                return false;
            }
            _isConnected = true;
            trace_NOTIFY("Подключено " + _connectTyp.ToText() + (_version != null ? ", " + _version.Title : ""));
            return true;
        }

        /// <summary>
        /// Закрывает соединение; без isAbort устройству сначала передается завершение сеанса
        /// </summary>
        public void Disconnect(bool isAbort)
        {
            if (IsPcn)
            {
                PcnDisconnect(isAbort);
                return;
            }
            if (_isConnected && !isAbort && !_isXmodem && _connectTyp != DeviceConnectTyp.Wia)
            {
                byte[] answer;
                _prot.Request(0, DeviceCmd.SignOut, null, TIMEOUT_SIGN_OUT_MS, out answer);
            }
            _isConnected = false;
            _channel.Close();
        }

        /// <summary>
        /// Закрывает соединение, если последняя ошибка - молчание устройства или потеря канала,
        /// чтобы следующая попытка подключилась заново
        /// </summary>
        public void DisconnectIfNotResponding()
        {
            if (LastError != null && LastError.Code == ModuleErrorCode.Timeout)
                Disconnect(true);
        }

        /// <summary>
        /// Вход открытым паролем связи и чтение версии (Version); затем сеанс завершается и порт
        /// закрывается (следующая операция входит сама)
        /// </summary>
        public bool UnencryptedVersion()
        {
            return SignInVersion(false);
        }

        /// <summary>
        /// Вход шифрованным паролем связи и чтение версии (Version); затем сеанс завершается и
        /// порт закрывается (следующая операция входит сама)
        /// </summary>
        public bool EncryptedVersion()
        {
            return SignInVersion(true);
        }

        /// <summary>
        /// Сброс конфигурации к заводской после входа открытым паролем; устройство
        /// перезагружается, соединение закрывается
        /// </summary>
        public bool UnencryptedFactory()
        {
            if (!_isConnected && !SignInSession(false))
                return false;
            byte[] answer;
            bool result = Exec(0, DeviceCmd.Factory, null, _timeoutMs, out answer);
            _isConnected = false;
            _channel.Close();
            return result;
        }

        /// <summary>
        /// Для соединения через сервер: следующее обращение идет к устройству этого типа и номера
        /// </summary>
        public void PcnApplySameTypSerial(MirevelDeviceTyp typ, uint serial)
        {
            _typ = typ;
            _serial = serial;
            PcnApplySerial();
        }

        /// <summary>
        /// Соединение с сервером (PcnDrive или Pcn)
        /// </summary>
        private bool IsPcn
        {
            get { return _connectTyp == DeviceConnectTyp.PcnDrive || _connectTyp == DeviceConnectTyp.Pcn; }
        }

        /// <summary>
        /// Вход на сервер: по своему протоколу (открыть TCP канал, Hello и Login) или модулем связи
        /// </summary>
        private bool PcnConnect(ManualResetEvent eventInterrupt)
        {
            _prot.EventInterrupt = eventInterrupt;
            ProtoMscLib msc = _prot as ProtoMscLib;
            if (msc != null)
            {
                if (!msc.MscConnect())
                {
                    LastError = msc.LastError;
                    return false;
                }
            }
            else
            {
                _channel.EventInterrupt = eventInterrupt;
                if (!_channel.Open())
                {
                    LastError = new ModuleError(ModuleErrorCode.Timeout, _channel.LastError.Message);
                    return false;
                }
                if (!((ProtoMjgs)_prot).Login())
                {
                    LastError = _prot.LastError;
                    _channel.Close();
                    return false;
                }
            }
            PcnApplySerial();
            _isConnected = true;
            LastError = new ModuleError(ModuleErrorCode.None, "");
            trace_NOTIFY("Подключено " + _connectTyp.ToText() + " " + ModuleName);
            return true;
        }

        private void PcnDisconnect(bool isAbort)
        {
            ProtoMscLib msc = _prot as ProtoMscLib;
            if (msc != null)
            {
                if (_isConnected)
                    msc.MscDisconnect();
            }
            else
            {
                if (_isConnected && !isAbort)
                    ((ProtoMjgs)_prot).Logout(TIMEOUT_SIGN_OUT_MS);
                _channel.Close();
            }
            _isConnected = false;
        }

        /// <summary>
        /// Кадры устройства - прибору с серийным номером _serial
        /// </summary>
        private void PcnApplySerial()
        {
            if (_prot is ProtoMjgs)
                ((ProtoMjgs)_prot).DeviceSerial = _serial;
            else if (_prot is ProtoMscLib)
                ((ProtoMscLib)_prot).DeviceSerial = _serial;
        }

        private bool SignInVersion(bool encrypted)
        {
            if (!SignInSession(encrypted))
                return false;
            Disconnect(false);
            return true;
        }

        /// <summary>
        /// Открывает канал и входит; соединение остается открытым
        /// </summary>
        private bool SignInSession(bool encrypted)
        {
            if (!_channel.IsOpen && !_channel.Open())
            {
                LastError = new ModuleError(ModuleErrorCode.Timeout, _channel.LastError.Message);
                return false;
            }
            if (!SignIn(encrypted))
            {
                _isConnected = false;
                _channel.Close();
                return false;
            }
            _isSignInPlain = !encrypted;
            _isConnected = true;
            return true;
        }

        private bool SignIn(bool encrypted)
        {
            ByteList data = new ByteList();
            byte[] answer;
            if (encrypted)
            {
                if (!Request(0, DeviceCmd.GetNonce, null, _timeoutMs, out answer))
                    return false;
                if (answer.Length != ProtoMsrv.NONCE_SIZE)
                {
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Неверный формат ответа устройства");
                    return false;
                }
                data.AddByte8(ProtoMsrv.SIGN_IN_ENCRYPTED);
                data.AddBufferLimited(ProtoMsrv.SignInHash(answer, _linkPass), 32);
            }
            else
            {
                byte[] pass = Encoding.UTF8.GetBytes(_linkPass);
                data.AddByte8(ProtoMsrv.SIGN_IN_PLAIN);
                data.AddBufferLimited(pass, pass.Length);
            }
            if (!Request(0, DeviceCmd.SignIn, data.Buffer, _timeoutMs, out answer))
                return false;
            try
            {
                ByteList list = new ByteList(answer);
                MirevelDeviceTyp typ = (MirevelDeviceTyp)list.GetByte16();
                uint serial = list.GetByte32();
                int hi = list.GetByte8();
                int lo = list.GetByte8();
                int lit = list.GetByte8();
                int verBase = list.GetByte16();
                int hwRev = list.GetByte8();
                int swRev = list.GetByte8();
                _version = new MirevelDeviceVersion(typ, hi, lo, lit, verBase, hwRev, swRev);
                _version.Serial = serial;
            }
            catch (IndexOutOfRangeException)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Неверный формат версии устройства");
                return false;
            }
            return true;
        }

        private bool IsExpectedDevice()
        {
            if ((_typ != MirevelDeviceTyp.Unknow && _version.Typ != _typ) || (_serial != 0 && _version.Serial != _serial))
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Подключено другое устройство: " + _version.Title);
                return false;
            }
            return true;
        }

        #endregion

        #region Конфигурация и диагностика

        /// <summary>
        /// Чтение блока конфигурации модуля addr; part - часть блока (-1 - весь блок). Блок,
        /// читаемый по частям, разбирается после приема последней части.
        /// </summary>
        public bool ReadConfig(int addr, ref DeviceBlockBase block, int part)
        {
            if (block.CmdRead == DeviceCmd.Unknown)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Блок '" + block.Desc + "' не читается");
                return false;
            }
            int parts = part < 0 ? 1 : block.GetPartialParts();
            byte[] answer;
            if (!Exec(addr, block.CmdRead, PartHeader((byte)block.Typ, part, parts), _timeoutMs, out answer))
                return false;
            byte[] buffer = CollectParts("C" + addr + "." + (int)block.Typ, answer, part, parts);
            if (buffer == null)
                return true;
            if (!block.Write(buffer))
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Неверный размер блока '" + block.Desc + "': " + buffer.Length);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Запись блока конфигурации модуля addr; part - часть блока (-1 - весь блок)
        /// </summary>
        public bool WriteConfig(int addr, DeviceBlockBase block, int part)
        {
            if (block.CmdWrite == DeviceCmd.Unknown)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Блок '" + block.Desc + "' не записывается");
                return false;
            }
            byte[] bytes = block.Read();
            if (bytes == null)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка сборки блока '" + block.Desc + "'");
                return false;
            }
            int parts = part < 0 ? 1 : block.GetPartialParts();
            ByteList data = new ByteList(PartHeader((byte)block.Typ, part, parts));
            byte[] piece = ProtoMsrv.GetPart(bytes, part, parts);
            data.AddBufferLimited(piece, piece.Length);
            byte[] answer;
            return Exec(addr, block.CmdWrite, data.Buffer, _timeoutMs, out answer);
        }

        /// <summary>
        /// Чтение диагностического блока модуля addr; part - часть блока (-1 - весь блок)
        /// </summary>
        public bool ReadDiag(int addr, ref MirevelDiagBlockBase block, int part)
        {
            int parts = part < 0 ? 1 : block.DiagGetPartialParts();
            byte[] answer;
            if (!Exec(addr, DeviceCmd.ReadDiag, PartHeader((byte)block.Typ, part, parts), _timeoutMs, out answer))
                return false;
            byte[] buffer = CollectParts("D" + addr + "." + (int)block.Typ, answer, part, parts);
            if (buffer == null)
                return true;
            if (!block.Write(buffer))
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Неверный размер блока диагностики '" + block.Typ.ToText() + "': " + buffer.Length);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Сервисный запрос к модулю addr: данные запроса блока, ответ - в блок
        /// </summary>
        public bool ReadService(int addr, ref MirevelServiceBlockBase block, int timeoutMs)
        {
            ByteList data = new ByteList();
            data.AddByte8((byte)block.Typ);
            byte[] request = block.Read();
            if (request != null)
                data.AddBufferLimited(request, request.Length);
            byte[] answer;
            if (!Exec(addr, DeviceCmd.ReadService, data.Buffer, timeoutMs, out answer))
                return false;
            if (!block.Write(answer))
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Неверный ответ на запрос '" + block.Typ.ToText() + "'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Температуры внешних датчиков телеметрии
        /// </summary>
        public bool GetTelemExDiag(ref float[] values)
        {
            byte[] answer;
            if (!Exec(0, DeviceCmd.TelemExDiag, null, _timeoutMs, out answer))
                return false;
            float[] result = null;
            if (!Parse(answer, delegate(ByteList list)
            {
                result = new float[list.GetByte8()];
                for (int i = 0; i < result.Length; i++)
                    result[i] = list.GetFloat();
            }))
                return false;
            values = result;
            return true;
        }

        private static byte[] PartHeader(byte typ, int part, int parts)
        {
            return new byte[] { typ, (byte)(sbyte)part, (byte)parts };
        }

        /// <summary>
        /// Байты блока для разбора: весь ответ (part -1), или накопленные части после последней;
        /// null - ждем следующие части
        /// </summary>
        private byte[] CollectParts(string key, byte[] answer, int part, int parts)
        {
            if (part < 0 || parts <= 1)
                return answer;
            key = (int)_typ + "." + _serial + "." + key;
            lock (_parts)
            {
                List<byte> collected;
                if (part == 0 || !_parts.TryGetValue(key, out collected))
                {
                    collected = new List<byte>();
                    _parts[key] = collected;
                }
                collected.AddRange(answer);
                if (part < parts - 1)
                    return null;
                _parts.Remove(key);
                return collected.ToArray();
            }
        }

        #endregion

        #region Команды

        /// <summary>
        /// Постановка раздела razdel (с 0) на охрану (state 1) или снятие (state 0)
        /// </summary>
        public bool SetGuard(int razdel, int state)
        {
            byte[] answer;
            return Exec(0, DeviceCmd.SetGuard, new byte[] { (byte)razdel, (byte)state }, _timeoutMs, out answer);
        }

        /// <summary>
        /// Включение или выключение выхода по глобальному номеру
        /// </summary>
        public bool SetRele(int index, bool isOn)
        {
            ByteList data = new ByteList();
            data.AddByte16((ushort)index);
            data.AddByte8((byte)(isOn ? 1 : 0));
            byte[] answer;
            return Exec(0, DeviceCmd.SetRele, data.Buffer, _timeoutMs, out answer);
        }

        /// <summary>
        /// Установка часов устройства по часам компьютера (местное время)
        /// </summary>
        public bool SetTime()
        {
            DateTime now = DateTime.Now;
            ByteList data = new ByteList();
            data.AddByte16((ushort)now.Year);
            data.AddByte8((byte)now.Month);
            data.AddByte8((byte)now.Day);
            data.AddByte8((byte)now.Hour);
            data.AddByte8((byte)now.Minute);
            data.AddByte8((byte)now.Second);
            byte[] answer;
            return Exec(0, DeviceCmd.SetTime, data.Buffer, _timeoutMs, out answer);
        }

        /// <summary>
        /// Перезагрузка устройства; после ответа соединение закрывается (соединение с сервером
        /// остается: в перезагруженный прибор снова входит сервер)
        /// </summary>
        public bool RemoteRestart()
        {
            byte[] answer;
            if (!Exec(0, DeviceCmd.Restart, null, _timeoutMs, out answer))
                return false;
            if (IsPcn)
                return true;
            _isConnected = false;
            _channel.Close();
            return true;
        }

        /// <summary>
        /// Счетчик часов работы АКБ модуля addr
        /// </summary>
        public bool BatteryHoursGet(int addr, ref int hours)
        {
            byte[] answer;
            if (!Exec(addr, DeviceCmd.BatteryHoursGet, null, _timeoutMs, out answer))
                return false;
            int result = 0;
            if (!Parse(answer, delegate(ByteList list) { result = (int)list.GetByte32(); }))
                return false;
            hours = result;
            return true;
        }

        public bool BatteryHoursSet(int addr, int hours)
        {
            ByteList data = new ByteList();
            data.AddByte32((uint)hours);
            byte[] answer;
            return Exec(addr, DeviceCmd.BatteryHoursSet, data.Buffer, _timeoutMs, out answer);
        }

        /// <summary>
        /// Запись секрета ключей: этап 1 - подготовка (secret null), этап 2 - запись 8 байт
        /// секрета; пока устройство занято, ошибка "Команда выполняется"
        /// </summary>
        public bool KeysSecretWrite(int addr, int stage, byte[] secret)
        {
            ByteList data = new ByteList();
            data.AddByte8((byte)stage);
            if (secret != null)
                data.AddBufferLimited(secret, 8);
            byte[] answer;
            return Exec(addr, DeviceCmd.KeysSecretWrite, data.Buffer, _timeoutMs, out answer);
        }

        /// <summary>
        /// Поиск устройств Bluetooth: BLUETOOTH_SEARCH_COUNT записей (MAC может быть пустым);
        /// null - ошибка или поиск еще идет (LastError "Команда выполняется")
        /// </summary>
        public BluetoothId[] SearchBluetooth()
        {
            byte[] answer;
            if (!Exec(0, DeviceCmd.SearchBluetooth, null, _timeoutMs, out answer))
                return null;
            BluetoothId[] result = null;
            if (!Parse(answer, delegate(ByteList list)
            {
                result = new BluetoothId[BLUETOOTH_SEARCH_COUNT];
                for (int i = 0; i < result.Length; i++)
                {
                    BluetoothMac mac = new BluetoothMac();
                    mac.Buffer = list.GetBuffer(BluetoothMac.SIZE);
                    int nameLength = list.GetByte8();
                    result[i] = new BluetoothId(mac);
                    result[i].BTName = Encoding.UTF8.GetString(list.GetBuffer(nameLength));
                }
            }))
                return null;
            return result;
        }

        /// <summary>
        /// Поиск датчиков температуры: TEMPERATURE_SENSORS_COUNT ROM кодов (0 - пусто);
        /// null - ошибка или поиск еще идет (LastError "Команда выполняется")
        /// </summary>
        public DallasRomId[] SearchTemperatureSensors()
        {
            byte[] answer;
            if (!Exec(0, DeviceCmd.SearchTemperatureSensors, null, _timeoutMs, out answer))
                return null;
            DallasRomId[] result = null;
            if (!Parse(answer, delegate(ByteList list)
            {
                result = new DallasRomId[TEMPERATURE_SENSORS_COUNT];
                for (int i = 0; i < result.Length; i++)
                {
                    ulong lo = list.GetByte32();
                    ulong hi = list.GetByte32();
                    result[i] = new DallasRomId(lo | (hi << 32));
                }
            }))
                return null;
            return result;
        }

        /// <summary>
        /// Значение аналогового входа и соответствующее ему реальное значение
        /// </summary>
        public bool GetSibAnalogIn(int input, ref float value, ref float valueReal)
        {
            byte[] answer;
            if (!Exec(0, DeviceCmd.SibAnalogIn, new byte[] { (byte)input }, _timeoutMs, out answer))
                return false;
            float v = 0, real = 0;
            if (!Parse(answer, delegate(ByteList list) { v = list.GetFloat(); real = list.GetFloat(); }))
                return false;
            value = v;
            valueReal = real;
            return true;
        }

        /// <summary>
        /// Значение входа input группы group
        /// </summary>
        public bool GetSibAnalogIn2(int group, int input, ref float value)
        {
            byte[] answer;
            if (!Exec(0, DeviceCmd.SibAnalogIn2, new byte[] { (byte)group, (byte)input }, _timeoutMs, out answer))
                return false;
            float v = 0;
            if (!Parse(answer, delegate(ByteList list) { v = list.GetFloat(); }))
                return false;
            value = v;
            return true;
        }

        /// <summary>
        /// Проверка уровня вибросигнала КТС с мощностью power
        /// </summary>
        public bool DiagKtsVibroTest(uint power)
        {
            ByteList data = new ByteList();
            data.AddByte32(power);
            byte[] answer;
            return Exec(0, DeviceCmd.KtsVibroTest, data.Buffer, _timeoutMs, out answer);
        }

        /// <summary>
        /// Передача пакета файла ПО модулю addr; возвращает пакет ответа (null - ошибка в
        /// LastError). Через XMODEM пакет передается как есть, ответ - принятые байты.
        /// </summary>
        public byte[] WriteSbinPacket(int addr, byte[] packet)
        {
            if (_isXmodem)
                return XmodemSend(packet);
            byte[] answer;
            if (!Exec(addr, DeviceCmd.SbinPacket, packet, TIMEOUT_SBIN_MS, out answer))
                return null;
            return answer;
        }

        /// <summary>
        /// Чтение журнала bank модуля addr: не больше count записей с записи first (байты каждой
        /// записи, раскладка - в описании ProtoMsrv); total - всего записей в журнале.
        /// null - ошибка в LastError.
        /// </summary>
        public List<byte[]> JournalRead(int addr, int bank, int first, int count, ref int total)
        {
            ByteList data = new ByteList();
            data.AddByte8((byte)bank);
            data.AddByte32((uint)first);
            data.AddByte16((ushort)count);
            byte[] answer;
            if (!Exec(addr, DeviceCmd.JournalRead, data.Buffer, _timeoutMs, out answer))
                return null;
            List<byte[]> records = new List<byte[]>();
            int all = 0;
            if (!Parse(answer, delegate(ByteList list)
            {
                all = (int)list.GetByte32();
                int pos = 4;
                while (pos < answer.Length)
                {
                    byte[] record = list.GetBuffer(list.GetByte16());
                    records.Add(record);
                    pos += 2 + record.Length;
                }
            }))
                return null;
            total = all;
            return records;
        }

        /// <summary>
        /// Очистка журнала bank модуля addr
        /// </summary>
        public bool JournalClear(int addr, int bank)
        {
            byte[] answer;
            return Exec(addr, DeviceCmd.JournalClear, new byte[] { (byte)bank }, _timeoutMs, out answer);
        }

        #endregion

        #region Обмен

        /// <summary>
        /// Запрос к устройству в открытом соединении
        /// </summary>
        private bool Exec(int addr, DeviceCmd cmd, byte[] data, int timeoutMs, out byte[] answer)
        {
            answer = null;
            if (!_isConnected)
            {
                LastError = new ModuleError(ModuleErrorCode.Timeout, "Нет соединения с устройством");
                return false;
            }
            return Request(addr, cmd, data, timeoutMs, out answer);
        }

        private bool Request(int addr, DeviceCmd cmd, byte[] data, int timeoutMs, out byte[] answer)
        {
            if (!_prot.Request(addr, cmd, data, timeoutMs, out answer))
            {
                LastError = _prot.LastError;
                return false;
            }
            LastError = new ModuleError(ModuleErrorCode.None, "");
            return true;
        }

        /// <summary>
        /// Разбор ответа; ответ короче раскладки - ошибка формата
        /// </summary>
        private bool Parse(byte[] answer, Action<ByteList> parse)
        {
            try
            {
                parse(new ByteList(answer));
                return true;
            }
            catch (IndexOutOfRangeException)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Неверный формат ответа устройства");
                return false;
            }
        }

        private byte[] XmodemSend(byte[] packet)
        {
            if (!_isConnected)
            {
                LastError = new ModuleError(ModuleErrorCode.Timeout, "Нет соединения с устройством");
                return null;
            }
            List<byte> received = new List<byte>();
            AutoResetEvent receivedEvent = new AutoResetEvent(false);
            ModuleDataReceivedEventHandler handler = delegate(object sender, byte[] buffer)
            {
                lock (received)
                {
                    received.AddRange(buffer);
                }
                receivedEvent.Set();
            };
            _channel.DataReceived += handler;
            try
            {
                if (!_channel.SendBytes(packet))
                {
                    LastError = new ModuleError(ModuleErrorCode.Timeout, _channel.LastError.Message);
                    return null;
                }
                if (!receivedEvent.WaitOne(TIMEOUT_SBIN_MS))
                {
                    LastError = new ModuleError(ModuleErrorCode.Timeout, "Нет ответа загрузчика");
                    return null;
                }
                // Ответ загрузчика короткий: остаток приходит следом
                Thread.Sleep(50);
                lock (received)
                {
                    return received.ToArray();
                }
            }
            finally
            {
                _channel.DataReceived -= handler;
            }
        }

        #endregion
    }
}
