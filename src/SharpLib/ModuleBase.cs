/*
 * Gives each communication module a type, a name and a last-error slot, and sends its error and
 * notice messages to the program trace tagged with the module name. Assigning LastError with any
 * code other than None also writes its message as an error trace. Derived modules therefore report
 * a failure by setting LastError.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Типы модулей (для журнала трассировки)
    /// </summary>
    public enum ModuleTyp
    {
        Unknown,
        ChannelModem,
        ChannelSerial,
        ChannelTcp,
        DeviceConnect,
        DeviceConnectManagerPcn,
        DeviceConnectManagerUsb
    }

    /// <summary>
    /// Код ошибки модуля
    /// </summary>
    public enum ModuleErrorCode
    {
        None,
        Exception,
        Timeout
    }

    /// <summary>
    /// Последняя ошибка модуля
    /// </summary>
    public class ModuleError
    {
        private ModuleErrorCode _code;
        private string _message;

        public ModuleErrorCode Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public ModuleError(ModuleErrorCode code, string message)
        {
            _code = code;
            _message = message;
        }
    }

    /// <summary>
    /// Обработчик принятых модулем данных
    /// </summary>
    public delegate void ModuleDataReceivedEventHandler(object sender, byte[] buffer);

    /// <summary>
    /// Базовый класс модуля: тип, имя, последняя ошибка и трассировка в журнал программы
    /// </summary>
    public class ModuleBase
    {
        private ModuleTyp _moduleTyp;
        private string _moduleName;
        private ModuleError _lastError;

        public ModuleTyp ModuleTyp
        {
            get { return _moduleTyp; }
        }

        public string ModuleName
        {
            get { return _moduleName; }
            set { _moduleName = value; }
        }

        public ModuleError LastError
        {
            get { return _lastError; }
            set
            {
                _lastError = value;
                // A null value or a None code is stored without tracing. Any other code traces its
                // message, even if the same error was already set.
                if (value != null && value.Code != ModuleErrorCode.None)
                    trace_ERROR(value.Message);
            }
        }

        /// <summary>
        /// The type is fixed here. The name can change later, and each trace uses the name current
        /// at that moment.
        /// </summary>
        public ModuleBase(ModuleTyp typ, string name)
        {
            _moduleTyp = typ;
            _moduleName = name;
            // Starts with a None error and empty text, so LastError is not null before the first
            // failure and nothing is traced.
            _lastError = new ModuleError(ModuleErrorCode.None, "");
        }

        protected void trace_ERROR(string text)
        {
            Program.TraceMod(DebugLevel.Error, _moduleName, text);
        }

        protected void trace_NOTIFY(string text)
        {
            Program.TraceMod(DebugLevel.Notify, _moduleName, text);
        }
    }
}
