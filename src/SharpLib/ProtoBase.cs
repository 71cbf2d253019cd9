using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Базовый класс протокола обмена MirevelDeviceConnect: запрос к модулю по адресу RS-485 с
    /// командой и данными, ответ - данные или ошибка в LastError (код Timeout - устройство не
    /// отвечает или канал потерян, Exception - устройство ответило ошибкой).
    /// </summary>
    public abstract class ProtoBase : ModuleBase
    {
        private ManualResetEvent _eventInterrupt;

        protected ProtoBase(ModuleTyp typ, string name) : base(typ, name)
        {
            _eventInterrupt = null;
        }

        /// <summary>
        /// Событие прерывания ожидания ответа (поток окна просит остановиться); может быть null
        /// </summary>
        public ManualResetEvent EventInterrupt
        {
            get { return _eventInterrupt; }
            set { _eventInterrupt = value; }
        }

        /// <summary>
        /// Запрос и ожидание ответа не дольше timeoutMs; answer - данные ответа (не null при успехе)
        /// </summary>
        public abstract bool Request(int addr, DeviceCmd cmd, byte[] data, int timeoutMs, out byte[] answer);

        /// <summary>
        /// Ожидание принятых данных до срока end; false (с LastError), если срок вышел или ожидание прервано
        /// </summary>
        protected bool WaitReceived(WaitHandle rxEvent, System.DateTime end, string timeoutText)
        {
            int remaining = (int)(end - System.DateTime.Now).TotalMilliseconds;
            if (remaining <= 0)
            {
                LastError = new ModuleError(ModuleErrorCode.Timeout, timeoutText);
                return false;
            }
            ManualResetEvent interrupt = EventInterrupt;
            if (interrupt == null)
            {
                rxEvent.WaitOne(remaining);
                return true;
            }
            if (WaitHandle.WaitAny(new WaitHandle[] { rxEvent, interrupt }, remaining) == 1)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, MsrvCommand.GetText(MsrvCommandResult.Cancelled));
                return false;
            }
            return true;
        }
    }
}
