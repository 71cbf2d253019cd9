using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SharpLib
{
    /// <summary>
    /// Подключение к серверу ПЦН через модуль связи производителя сервера
    /// (MS_ServerClientLib*.dll, только Windows): модуль загружается по пути DllPath
    /// (LoadLibrary), его функции берутся по имени (GetProcAddress). Модуль сам ведет сеанс с
    /// сервером; программа только вызывает его функции (stdcall, строки ANSI):
    ///   int  MscConnect(char* host, int port, char* user, char* password, int clientType)
    ///        0 - подключено
    ///   int  MscDisconnect()
    ///   int  MscIsConnected()                       не 0 - сеанс с сервером жив
    ///   uint MscGetServerId()                       ID сервера
    ///   int  MscIoCtrl(int code, byte* in, int inSize, byte* out, int outSize, int* outReturned)
    ///        0 - выполнено, outReturned - длина ответа; MSC_ERROR_MORE_DATA - буфер out мал
    ///        (или null), outReturned - нужная длина
    ///   int  MscGetLastError(char* text, int size)  текст последней ошибки
    /// Коды MscIoCtrl: 1 CLIENT_LIB_IOCTRL_GET_DEVICE_IDS - идентификаторы приборов (u32 подряд);
    /// 4 CLIENT_LIB_IOCTRL_GET_OBJECT_BY_DEVICE и 5 CLIENT_LIB_IOCTRL_GET_DEVICE_BY_ID (вход -
    /// идентификатор прибора u32) - xml объекта и прибора (строка ANSI);
    /// 6 CLIENT_LIB_IOCTRL_DEVICE_FRAME (вход - серийный номер прибора u32, ожидание ответа, мс
    /// u32, кадр ProtoMsrv) - кадр ответа прибора.
    /// </summary>
    public class ProtoMscLib : ProtoBase
    {
        public const int CLIENT_LIB_IOCTRL_DEVICE_FRAME = 6;

        public const int MSC_OK = 0;
        public const int MSC_ERROR_MORE_DATA = 234;
        /// <summary>Буфер ответа, когда его длина не запрашивается заранее</summary>
        private const int ANSWER_BUFFER_SIZE = 65536;
        private const int ERROR_TEXT_SIZE = 1024;

        #region Функции модуля

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private delegate int MscConnectFunc(string host, int port, string user, string password, int clientType);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int MscDisconnectFunc();

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int MscIsConnectedFunc();

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint MscGetServerIdFunc();

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int MscIoCtrlFunc(int code, byte[] inData, int inSize, [In, Out] byte[] outData, int outSize, out int outReturned);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int MscGetLastErrorFunc([In, Out] byte[] text, int size);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string name);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr module);

        #endregion

        private string _dllPath;
        private string _host;
        private int _port;
        private string _user;
        private string _pass;
        private int _cliTyp;
        private uint _pcnId;
        private uint _deviceSerial;
        private byte _frameSeq;
        private readonly object _requestLock = new object();

        private IntPtr _module;
        private string _modulePath;
        private MscConnectFunc _mscConnect;
        private MscDisconnectFunc _mscDisconnect;
        private MscIsConnectedFunc _mscIsConnected;
        private MscGetServerIdFunc _mscGetServerId;
        private MscIoCtrlFunc _mscIoCtrl;
        private MscGetLastErrorFunc _mscGetLastError;

        public ProtoMscLib(string dllPath, string host, int port, string user, string pass, int cliTyp) : base(ModuleTyp.DeviceConnect, "MSCLIB")
        {
            _dllPath = dllPath ?? "";
            _host = host ?? "";
            _port = port;
            _user = user ?? "";
            _pass = pass ?? "";
            _cliTyp = cliTyp;
            _pcnId = 0;
            _deviceSerial = 0;
            _frameSeq = 0;
            _module = IntPtr.Zero;
            _modulePath = "";
        }

        #region Свойства

        /// <summary>
        /// Путь к модулю связи; новый путь загружается при следующем MscConnect
        /// </summary>
        public string DllPath
        {
            get { return _dllPath; }
            set { _dllPath = value ?? ""; }
        }

        /// <summary>
        /// ID сервера, который сообщил модуль при подключении
        /// </summary>
        public uint PcnId
        {
            get { return _pcnId; }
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
        /// Загружает модуль DllPath (выгрузив прежний, если путь другой) и подключается им к
        /// серверу
        /// </summary>
        public bool MscConnect()
        {
            if (!Load())
                return false;
            try
            {
                int result = _mscConnect(_host, _port, _user, _pass, _cliTyp);
                if (result != MSC_OK)
                {
                    LastError = new ModuleError(ModuleErrorCode.Exception, ModuleErrorText(result));
                    return false;
                }
                _pcnId = _mscGetServerId();
            }
            catch (Exception e)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка вызова модуля связи: " + e.Message);
                return false;
            }
            LastError = new ModuleError(ModuleErrorCode.None, "");
            return true;
        }

        public void MscDisconnect()
        {
            if (_module == IntPtr.Zero)
                return;
            try
            {
                _mscDisconnect();
            }
            catch (Exception e)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка вызова модуля связи: " + e.Message);
            }
        }

        /// <summary>
        /// Сеанс модуля с сервером жив
        /// </summary>
        public bool MscIsConnected()
        {
            if (_module == IntPtr.Zero)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Модуль связи не загружен");
                return false;
            }
            try
            {
                if (_mscIsConnected() != 0)
                    return true;
            }
            catch (Exception e)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка вызова модуля связи: " + e.Message);
                return false;
            }
            LastError = new ModuleError(ModuleErrorCode.Timeout, "Нет соединения модуля связи с сервером");
            return false;
        }

        private bool Load()
        {
            if (_module != IntPtr.Zero && _modulePath == _dllPath)
                return true;
            Unload();
            try
            {
                IntPtr module = LoadLibrary(_dllPath);
                if (module == IntPtr.Zero)
                {
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка загрузки модуля связи " + _dllPath + " (код " + Marshal.GetLastWin32Error() + ")");
                    return false;
                }
                _module = module;
                _modulePath = _dllPath;
                _mscConnect = Function<MscConnectFunc>("MscConnect");
                _mscDisconnect = Function<MscDisconnectFunc>("MscDisconnect");
                _mscIsConnected = Function<MscIsConnectedFunc>("MscIsConnected");
                _mscGetServerId = Function<MscGetServerIdFunc>("MscGetServerId");
                _mscIoCtrl = Function<MscIoCtrlFunc>("MscIoCtrl");
                _mscGetLastError = Function<MscGetLastErrorFunc>("MscGetLastError");
            }
            catch (Exception e)
            {
                // Нет функции в модуле, или модуль не загружается в этой системе (не Windows)
                Unload();
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка загрузки модуля связи " + _dllPath + ": " + e.Message);
                return false;
            }
            return true;
        }

        private T Function<T>(string name) where T : class
        {
            IntPtr address = GetProcAddress(_module, name);
            if (address == IntPtr.Zero)
                throw new EntryPointNotFoundException("нет функции " + name);
            return (T)(object)Marshal.GetDelegateForFunctionPointer(address, typeof(T));
        }

        private void Unload()
        {
            if (_module != IntPtr.Zero)
                FreeLibrary(_module);
            _module = IntPtr.Zero;
            _modulePath = "";
            _mscConnect = null;
            _mscDisconnect = null;
            _mscIsConnected = null;
            _mscGetServerId = null;
            _mscIoCtrl = null;
            _mscGetLastError = null;
        }

        private string ModuleErrorText(int code)
        {
            byte[] text = new byte[ERROR_TEXT_SIZE];
            int length = 0;
            try
            {
                length = _mscGetLastError(text, text.Length);
            }
            catch (Exception)
            {
            }
            if (length <= 0)
                return "Ошибка модуля связи (код " + code + ")";
            return AnsiText(text, Math.Min(length, text.Length));
        }

        private static string AnsiText(byte[] buffer, int size)
        {
            int end = Array.IndexOf(buffer, (byte)0, 0, size);
            return Encoding.GetEncoding(1251).GetString(buffer, 0, end < 0 ? size : end);
        }

        #endregion

        #region Обмен

        /// <summary>
        /// Запрос code модуля с данными inData; ответ - в outData. isSizeFirst: сначала узнать у
        /// модуля длину ответа, затем принять его; иначе ответ принимается в буфер
        /// ANSWER_BUFFER_SIZE.
        /// </summary>
        public bool MscIoCtrl_GetBytes(int code, byte[] inData, out byte[] outData, bool isSizeFirst)
        {
            outData = null;
            if (_module == IntPtr.Zero)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Модуль связи не загружен");
                return false;
            }
            byte[] input = inData ?? new byte[0];
            try
            {
                int returned;
                int result;
                byte[] buffer;
                if (isSizeFirst)
                {
                    result = _mscIoCtrl(code, input, input.Length, null, 0, out returned);
                    if (result != MSC_OK && result != MSC_ERROR_MORE_DATA)
                    {
                        LastError = new ModuleError(ModuleErrorCode.Exception, ModuleErrorText(result));
                        return false;
                    }
                    buffer = new byte[Math.Max(returned, 0)];
                }
                else
                    buffer = new byte[ANSWER_BUFFER_SIZE];
                result = _mscIoCtrl(code, input, input.Length, buffer, buffer.Length, out returned);
                if (result != MSC_OK)
                {
                    LastError = new ModuleError(ModuleErrorCode.Exception, ModuleErrorText(result));
                    return false;
                }
                outData = new byte[Math.Max(0, Math.Min(returned, buffer.Length))];
                Array.Copy(buffer, outData, outData.Length);
            }
            catch (Exception e)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка вызова модуля связи: " + e.Message);
                return false;
            }
            LastError = new ModuleError(ModuleErrorCode.None, "");
            return true;
        }

        /// <summary>
        /// Запрос code модуля, ответ которого - строка ANSI (xml)
        /// </summary>
        public bool MscIoCtrl_GetString(int code, byte[] inData, out string outString)
        {
            outString = "";
            byte[] outData;
            if (!MscIoCtrl_GetBytes(code, inData, out outData, true))
                return false;
            outString = AnsiText(outData, outData.Length);
            return true;
        }

        /// <summary>
        /// Кадр устройства прибору DeviceSerial через модуль связи
        /// </summary>
        public override bool Request(int addr, DeviceCmd cmd, byte[] data, int timeoutMs, out byte[] answer)
        {
            answer = null;
            lock (_requestLock)
            {
                _frameSeq++;
                byte[] frame = new ProtoMsrv.Frame(_frameSeq, (byte)addr, (byte)cmd, 0, data).ToBytes();
                ByteList input = new ByteList();
                input.AddByte32(_deviceSerial);
                input.AddByte32((uint)timeoutMs);
                input.AddBufferLimited(frame, frame.Length);
                byte[] received;
                if (!MscIoCtrl_GetBytes(CLIENT_LIB_IOCTRL_DEVICE_FRAME, input.Buffer, out received, false))
                    return false;
                ModuleError error;
                bool result = ProtoMjgs.DeviceFrameAnswer(received, _frameSeq, cmd, out answer, out error);
                LastError = error;
                return result;
            }
        }

        #endregion
    }
}
