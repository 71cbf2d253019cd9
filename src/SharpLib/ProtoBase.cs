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
    }
}
