/*
 * Turns a data channel into one open/closed state and reports failures as LastError values instead
 * of exceptions. Open, Close and SendBytes check that state, call the subclass's OnOpen, OnClose
 * or OnSend, and turn any exception into a ModuleError. Open and Close share one lock, so two
 * threads opening at once call OnOpen only once; SendBytes reads the flag without that lock.
 * Received bytes go the other way: the subclass calls RaiseDataReceived, which passes them to
 * DataReceived subscribers.
 */
using System;
using System.Text;
using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Базовый класс канала передачи данных (COM порт, модем, TCP, web).
    /// Open/Close/SendBytes проверяют состояние и вызывают OnOpen/OnClose/OnSend наследника;
    /// принятые байты наследник передает подписчикам через RaiseDataReceived (событие
    /// DataReceived приходит в потоке приема канала).
    /// </summary>
    public abstract class LinkBase : ModuleBase
    {
        private string _linkName;
        private bool _isOpen;
        private ManualResetEvent _eventInterrupt;
        private readonly object _openLock = new object();

        /// <summary>
        /// Принятые каналом байты
        /// </summary>
        public event ModuleDataReceivedEventHandler DataReceived;

        protected LinkBase(ModuleTyp typ, string name) : base(typ, name)
        {
            _linkName = name;
            _isOpen = false;
            _eventInterrupt = null;
        }

        /// <summary>
        /// Имя канала: имя COM порта, адрес:порт или адрес сервера
        /// </summary>
        public string LinkName
        {
            get { return _linkName; }
            set { _linkName = value; }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
        }

        /// <summary>
        /// Событие прерывания операции (поток окна просит остановиться); может быть null
        /// </summary>
        public ManualResetEvent EventInterrupt
        {
            get { return _eventInterrupt; }
            set { _eventInterrupt = value; }
        }

        public bool Open()
        {
            lock (_openLock)
            {
                // A second Open on an already open channel returns true without calling OnOpen
                // again.
                if (_isOpen)
                    return true;
                // Cleared before the attempt, so an error from an earlier call is not still
                // reported after a successful open.
                LastError = new ModuleError(ModuleErrorCode.None, "");
                try
                {
                    // The subclass decides success; a false return leaves the channel closed and
                    // keeps whatever LastError the subclass set.
                    _isOpen = OnOpen();
                }
                catch (Exception ex)
                {
                    _isOpen = false;
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка открытия канала " + _linkName + ": " + ex.Message);
                }
                return _isOpen;
            }
        }

        public bool Close()
        {
            lock (_openLock)
            {
                if (!_isOpen)
                    return true;
                // Cleared before OnClose, so the channel counts as closed even when OnClose fails
                // or throws, and the next Open calls OnOpen again.
                _isOpen = false;
                try
                {
                    return OnClose();
                }
                catch (Exception ex)
                {
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка закрытия канала " + _linkName + ": " + ex.Message);
                    return false;
                }
            }
        }

        public bool SendBytes(byte[] buffer)
        {
            // Sending on a closed channel fails with an error and never reaches OnSend.
            if (!_isOpen)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Канал " + _linkName + " не открыт");
                return false;
            }
            try
            {
                return OnSend(buffer);
            }
            catch (Exception ex)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка передачи в канал " + _linkName + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Передача строки (AT-команды модема) в кодировке ANSI
        /// </summary>
        public bool SendString(string text)
        {
            return SendBytes(Encoding.Default.GetBytes(text));
        }

        protected void RaiseDataReceived(byte[] buffer)
        {
            // Copied to a local so that a subscriber removed between the check and the call cannot
            // leave a null handler; null or empty buffers are not raised.
            ModuleDataReceivedEventHandler handler = DataReceived;
            if (handler != null && buffer != null && buffer.Length > 0)
                handler(this, buffer);
        }

        protected abstract bool OnOpen();

        protected abstract bool OnClose();

        protected abstract bool OnSend(byte[] buffer);
    }
}
