/*
 * Watches for connected Mirevel USB devices on its own background thread and keeps two lists:
 * every USB name currently seen, and the device connections that passed authorization. The
 * constructor starts the thread. Each 100 ms tick calls ScheduleSearch, which rescans only every
 * 500 ms, drops vanished names and registers new ones through RaiseUsbDisconnect and
 * RaiseUsbConnect. Added and removed connections are reported through Callback on the WPF
 * dispatcher. StopThread asks the loop to end and waits for it, aborting the thread after a
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

//функции просмотра подключенных USB устройств с ожиданием подключения для собственных нужд

namespace SharpLib
{
    /// <summary>
    /// isCreate is true when a connection was added and false when it was removed. data is the
    /// MirevelDeviceConnect, and authMethod is the type that succeeded, or No for a removal.
    /// </summary>
    public delegate void MirevelDeviceManagerUsbHandler(object sender, bool isCreate, object data, UsbAuthType authMethod);

    public class MirevelDeviceManagerUsb : ModuleBase
    {
        #region константы
        /// <summary>
        /// With a 100 ms tick, the scan runs on every fifth tick.
        /// </summary>
        const int TIME_SEARCH_USB = 500;//период поиска устройств [мс]
        const int TIME_THREAD_POLL = 100;//период работы потока [мс]
        const int ATTEMPTS_MAX_POLL = 3; //попытки опроса устройства
        #endregion

        #region переменные_публичные
        //интерфейс обратной связи
        public event MirevelDeviceManagerUsbHandler Callback = null;
        #endregion

        #region переменные_приватные

        //соединение с девайсом
        public List<MirevelDeviceConnect> Devices { get { return _listDevices; } }

        //переменные потока
        volatile int _run;
        /// <summary>
        /// Lets StopThread wake the worker at once instead of waiting out the rest of the 100 ms
        /// wait.
        /// </summary>
        AutoResetEvent _event;
        Thread _thread;

        //переменные подмодуля USB драйвера
        int _countUsbTimeSearch;            //счетчик для запуска процесса поиска [мс]
        /// <summary>
        /// Holds one entry per name seen, including ones not yet authorized. IsConnected marks the
        /// entries whose connection is in _listDevices.
        /// </summary>
        List<UsbDeviceInfo> _listUsbDevices; //список USB устройств драйвера
        /// <summary>
        /// Exposed through Devices. RaiseUsbConnect appends to it, and RaiseUsbDisconnect removes
        /// the entry whose Channel.LinkName equals the USB name.
        /// </summary>
        List<MirevelDeviceConnect> _listDevices;

        /// <summary>
        /// Read on every connect attempt, so a change applies to the next attempt.
        /// </summary>
        public UsbAuthType AuthorizationType { get; set; }
        # endregion

        //конструктор
        public MirevelDeviceManagerUsb(UsbAuthType authorizationType) :
            base(ModuleTyp.DeviceConnectManagerUsb, "ManUsb")
        {
            AuthorizationType = authorizationType;
           
            _countUsbTimeSearch = TIME_SEARCH_USB;
            _listUsbDevices = new List<UsbDeviceInfo>();
            _listDevices = new List<MirevelDeviceConnect>();
            Callback = null;

            // -1 means not running; WorkThread sets it to 1 once it starts.
            _run = -1;
            _event = new AutoResetEvent(false);
            _thread = new Thread(new ThreadStart(WorkThread));
            _thread.Name = "SharpLib.ConnectManagerUsb";
            _thread.Start();

        }

        private void RaiseEventCallback(bool isCreate, object data, UsbAuthType authMethod)
        {
            if (Callback != null)
            {
                // Dispatcher.Invoke is synchronous, so the worker thread blocks until the UI
                // thread has run the handler. It relies on Application.Current being present.
                Application.Current.Dispatcher.Invoke(new Action(() => Callback(this, isCreate, data, authMethod)));
            }
        }

        #region подпрограммы_поиска

        //подключение USB драйвера
        private void RaiseUsbConnect(UsbDeviceInfo usbInfo)
        {
            //отображаем в логах что обнаружили подключение Usb устройства
            if (usbInfo.HaveSeenBefore == false)
            {
                // RaiseUsbConnect is called again for entries not yet authorized, so this flag
                // keeps the "found" line to once per entry.
                usbInfo.HaveSeenBefore = true;
                trace_NOTIFY("Найдено устройство " + usbInfo.ToString());
            }

            //пытаемся определить что за устройство подключилось
            MirevelDeviceConnect dev = null;
            if (dev == null)
            {
                dev = new MirevelDeviceConnect(usbInfo.Name, "11111", MirevelDeviceTyp.Unknow, 0);
            }

            // Encrypted tries only the encrypted handshake. EncryptedThenUnencrypted falls back to
            // unencrypted when it fails, and any other mode tries only unencrypted.
            if (AuthorizationType == UsbAuthType.Encrypted || AuthorizationType == UsbAuthType.EncryptedThenUnencrypted)
            {
                //пробуем версию 2.0
                if (dev.EncryptedVersion())
                {
                    trace_NOTIFY("Добавлено устройство (шифрованным типом авторизации) " + dev.Version.Title);
                    _listDevices.Add(dev);
                    RaiseEventCallback(true, dev, UsbAuthType.Encrypted);
                    usbInfo.IsConnected = true;
                }
                else
                {
                    if (AuthorizationType == UsbAuthType.EncryptedThenUnencrypted)
                    {
                        //пробуем версию 1.0
                        if (dev.UnencryptedVersion())
                        {
                            // After the unencrypted handshake succeeds, the encrypted one is tried
                            // again. If it now succeeds, the device is reported as Encrypted and
                            // the method returns early.
                            if (dev.EncryptedVersion())
                            {
                                trace_NOTIFY("Добавлено устройство (шифрованным типом авторизации) " + dev.Version.Title);
                                _listDevices.Add(dev);
                                RaiseEventCallback(true, dev, UsbAuthType.Encrypted);
                                usbInfo.IsConnected = true;
                                return;
                            }

                            trace_NOTIFY("Добавлено устройство (нешифрованным типом авторизации) " + dev.Version.Title);
                            _listDevices.Add(dev);
                            RaiseEventCallback(true, dev, UsbAuthType.Unencrypted);
                            usbInfo.IsConnected = true;
                        }
                        else
                        {
                            //отображаем в логах ошибку не более 1 раза
                            if (usbInfo.RepeatingError != dev.LastError.Message)
                            {
                                // Storing the message suppresses repeats of the same error, while
                                // a new message is logged again. IsConnected stays false, so a
                                // later scan tries this name again.
                                usbInfo.RepeatingError = dev.LastError.Message;
                                trace_ERROR("Ошибка подключения устройства (нешифрованным типом авторизации) " + usbInfo.ToString() + ", " + dev.LastError.Message);
                            }
                        }
                    }
                    else
                    {
                        //отображаем в логах ошибку не более 1 раза
                        if (usbInfo.RepeatingError != dev.LastError.Message)
                        {
                            usbInfo.RepeatingError = dev.LastError.Message;
                            trace_ERROR("Ошибка подключения устройства (шифрованным типом авторизации) " + usbInfo.ToString() + ", " + dev.LastError.Message);
                        }
                    }
                }
            }
            else
            {
                //пробуем версию 1.0
                if (dev.UnencryptedVersion())
                {
                    trace_NOTIFY("Добавлено устройство (нешифрованным типом авторизации) " + dev.Version.Title);
                    _listDevices.Add(dev);
                    RaiseEventCallback(true, dev, UsbAuthType.Unencrypted);
                    usbInfo.IsConnected = true;
                }
                else
                {
                    //отображаем в логах ошибку не более 1 раза
                    if (usbInfo.RepeatingError != dev.LastError.Message)
                    {
                        usbInfo.RepeatingError = dev.LastError.Message;
                        trace_ERROR("Ошибка подключения устройства (нешифрованным типом авторизации) " + usbInfo.ToString() + ", " + dev.LastError.Message);
                    }
                }
            }
        }

        //отключение USB устройства
        private void RaiseUsbDisconnect(UsbDeviceInfo usbInfo)
        {
            //отображаем в логах что отключилось Usb устройство
            trace_NOTIFY("Потеряно устройство " + usbInfo.ToString());

            MirevelDeviceConnect dev = null;
            foreach (MirevelDeviceConnect d in _listDevices)
            {
                // Only the first connection with a matching link name is removed.
                if (d.Channel.LinkName == usbInfo.Name)
                {
                    dev = d;
                    break;
                }
            }

            // A name that never passed authorization has no connection, so only the "lost" line is
            // logged and no callback fires.
            if (dev != null)
            {
                //отображаем в логах что отключилось Usb устройство
                trace_NOTIFY("Удалено устройство " + dev.Version.Title);
                _listDevices.Remove(dev);

                RaiseEventCallback(false, dev, UsbAuthType.No);
            }

        }

        //расписание поиска USB устройств
        private void ScheduleSearch()
        {
            //счетчик поиска устройств
            _countUsbTimeSearch -= TIME_THREAD_POLL;
            // The counter starts at 500, so the first scan happens on the fifth tick.
            if (_countUsbTimeSearch > 0)
                return;

            //прошло TIME_SEARCH_USB [мс]
            _countUsbTimeSearch = TIME_SEARCH_USB;
            //поиск
            List<string> usbNames = Hardware.GetListMirevelUsb();

            //поиск исчезнувших
            bool flag;
            // Removing from _listUsbDevices inside its foreach would break the enumerator. After
            // each removal the pass therefore stops and starts over, until a pass removes nothing.
            do
            {
                flag = false;
                foreach (UsbDeviceInfo usbInfo in _listUsbDevices)
                {
                    bool nonexsist = true;
                    foreach (string name in usbNames)
                    {
                        if (usbInfo.Name == name)
                        {
                            nonexsist = false;
                            if (!usbInfo.IsConnected)
                            {
                                // A name that is present but not authorized retries only when the
                                // counter exceeds DecimationCounterMax. If the max were 3, it
                                // would retry on every fourth scan.
                                usbInfo.DecimationCounter++;
                                if (usbInfo.DecimationCounter > usbInfo.DecimationCounterMax)
                                {
                                    usbInfo.DecimationCounter = 0;
                                    RaiseUsbConnect(usbInfo);
                                }
                            }
                            break;
                        }
                    }
                    if (nonexsist)
                    {
                        RaiseUsbDisconnect(usbInfo);
                        _listUsbDevices.Remove(usbInfo);
                        flag = true;
                        break;
                    }
                }
            } while (flag);

            //поиск новых
            do
            {
                flag = false;
                foreach (string usbName in usbNames)
                {
                    bool nonexsist = true;
                    foreach (UsbDeviceInfo usbInfo in _listUsbDevices)
                    {
                        if (usbInfo.Name == usbName)
                        {
                            nonexsist = false;
                            break;
                        }
                    }
                    if (nonexsist)
                    {
                        UsbDeviceInfo usbInfo = new UsbDeviceInfo(usbName);
                        _listUsbDevices.Add(usbInfo);
                        RaiseUsbConnect(usbInfo);
                        flag = true;
                        break;
                    }
                }
            } while (flag);
        }

        #endregion

        #region функции_потока

        //поток
        private void WorkThread()
        {
            // _run goes -1 → 1 here, StopThread sets it to 0 to request exit, and it returns to -1
            // when the loop ends. It is volatile so the loop sees the write from StopThread.
            _run = 1;
            while (_run > 0)
            {
                // Returns early when StopThread sets the event, so exit does not wait for the
                // timeout.
                _event.WaitOne(TIME_THREAD_POLL);
                ScheduleSearch();
            }

            // -1 tells StopThread's polling loop that the worker has finished.
            _run = -1;
            return;
        }
        public void StopThread()
        {
            // Does nothing when the thread is already finished.
            if (_run != -1)
            {
                _run = 0;
                _event.Set();

                int MS_TIMEOUT = 30;
                int i;
                // Polls up to 30 times at 100 ms, giving the worker about 3 s to exit.
                for (i = 0; i < MS_TIMEOUT; i++)
                {
                    Thread.Sleep(TIME_THREAD_POLL);
                    if (_run == -1)
                        break;
                }
                if (i >= MS_TIMEOUT)
                {
                    // After the timeout the thread is aborted and _run is forced to -1, so a later
                    // StopThread returns at once.
                    _thread.Abort();
                    _event.Reset();
                    _run = -1;
                    trace_ERROR("Истек период ожидания завершения потока " + _thread.Name);
                }
            }
        }

        #endregion

    }
}
