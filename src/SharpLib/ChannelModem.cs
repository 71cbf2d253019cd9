using System;
using System.Threading;
using System.Collections.Generic;

namespace SharpLib
{
    /// <summary>
    /// Модуль передачи данных для GSM-модема 
    /// Для GPS mirag
    /// </summary>
    /// 
    /// Данные предаются в основном режиме через устройство передачи данных канального порта (LinkBase) через функцию SendBytes.
    /// Данные принимаются только в основном режиме через устройство приёма данных канального порта (LinkBase) через событие DataReceive. 
    public class ChannelModem : LinkBase
    {
        public const string GSM_INIT_STRING = "ATV1Q0E0&D2S0=0;+FCLASS=0;+CSNS=4;+IFC=0,0;+CBST=7,0,1;+CMEE=0;+CSMS=1;+CMGF=0;+CLIP=1;+CNMI=2,0,0,0,0;+CREG=1;+WAIP=1;+CRC=1;+WIND=0;+WRST=0";
        // Строка инициализации модема CINTERION
        public const string GSM_INIT_STRING_CINTERION = "AT+CMEE=0;AT+CREG=1;AT+CRC=1;AT+CUSD=1;AT+CLIP=1";
        
        ////////////////////////////////////////////////////
        // Поля

        /// <summary>
        /// Канал передачи данных (LinkBase)
        /// </summary>
        private LinkBase _channel;
        /// <summary>
        /// Основной телефон
        /// </summary>
        private string _telephone;
        /// <summary>
        /// Строка инициализации модема
        /// </summary>
        private string _initString;

        /// <summary>
        /// Данные событияя DataReceived в режиме команд - Поэтому принимаются синхронно
        /// </summary>
        private byte[] _evData;
        /// <summary>
        /// Блокировка принятых данных
        /// </summary>
        private object _evDataLock;

        #region Свойства
        /// <summary>
        /// Экземпляр класса канала передачи данных (LinkBase). В поле храниться ссылка этого экземпляра. 
        /// </summary>
        public LinkBase Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }
        /// <summary>
        /// Номер телефона для набора. Ожидается ответ, содержащий "connect"
        /// </summary>
        public string Telephone
        {
            get { return _telephone; }
            set { _telephone = value; }
        }
        /// <summary>
        /// Строка инициализации модема. Если пустая, используется GSM_INIT_STRING
        /// </summary>
        public string InitString
        {
            get { return _initString; }
            set { _initString = value; }
        }
        #endregion

        public ChannelModem() : base(ModuleTyp.ChannelModem, "MODEM")
        {
            _channel = null;
            Telephone = "";
            InitString = "";
            
            _evData = null;
            _evDataLock = new object();
        }

        /// <summary>
        /// Открыть, создает соединение. Используется метод ModemTalk. 
        /// </summary>
        /// <returns></returns>
        protected override bool OnOpen()
        {
            // Channel must be assigned before Open. From here on, every failure path closes the
            // channel again.
            if (!_channel.Open())
            {
                LastError = _channel.LastError;
                return false;
            }

            // Only a serial channel can drive the RTS and DTR lines used below.
            ChannelSerial com = _channel as ChannelSerial;
            if (com == null)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка типа канала, не COM порт");
                trace_ERROR(LastError.Message);
                _channel.Close();
                return false;
            }
            // Телефонный режим. Отключить вывод байт канала передачи данных в файл дампа.
            com.IsDumpSupressed = true;
            com.SerialPort.RtsEnable = true;

            string modemReply = "";
            // AT-команда, возвращает OK при успехе
            if (!ModemTalk("at", ref modemReply, 1, "ok") && modemReply == "") { _channel.Close(); return false; }

            if (!modemReply.ToLower().Contains("ok"))
            { // unknown, error
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка команды 'at', ответ: " + modemReply);
                trace_ERROR(LastError.Message);
                _channel.Close();
                return false;
            }

            // Инициализация модема, возвращает OK при успехе
            if (InitString == "")
            {
                modemReply = "";
                // With the default string, any reply, even one without OK, is accepted. Only
                // complete silence aborts.
                if (!ModemTalk(GSM_INIT_STRING, ref modemReply, 2, "ok") && modemReply == "") { _channel.Close(); return false; }
            }
            else
            {
                modemReply = "";
                if (!ModemTalk(InitString, ref modemReply, 2, "ok") && modemReply == "") { _channel.Close(); return false; }
                // A custom init string must be answered with OK.
                if (!modemReply.ToLower().Contains("ok"))
                { // unknown, error
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка команды '" + InitString + "', ответ: " + modemReply);
                    trace_ERROR(LastError.Message);
                    _channel.Close();
                    return false;
                }
            }

            // The number is checked only after initialisation, so the modem is already set up when
            // this fails.
            if (Telephone == "")
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Не указан номер телефона основной сети");
                trace_ERROR(LastError.Message);
                _channel.Close();
                return false;
            }

            // DTR must be high while the call is up. OnClose drops it to hang up.
            com.SerialPort.DtrEnable = true;
            // Набор номера (ожидание ответа модема до 120 сек)
            if (!ModemTalk("atd" + Telephone, ref modemReply, 120, null))
            {
                // OnClose sends commands that can overwrite LastError, so the dial error is saved
                // and restored.
                ModuleError le = LastError;
                OnClose();
                LastError = le;
                return false;
            }

            if (!modemReply.ToLower().Contains("connect"))
            {
               OnClose();
               LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка подключения, номер '" + Telephone + "': " + modemReply);
               trace_ERROR(LastError.Message);
               return false;
            }
            // Можно далее обменивать данные. 
            _channel.DataReceived += new ModuleDataReceivedEventHandler(EventDataReceivedInDataMode);

            return true;
        }

        protected override bool OnClose()
        {
            string modemReply = null;
            ChannelSerial com = _channel as ChannelSerial;

            // Removing with a new delegate works because delegates compare by target and method.
            // Removing when not subscribed, as on a failed open, does nothing.
            _channel.DataReceived -= new ModuleDataReceivedEventHandler(EventDataReceivedInDataMode);

            // Разрыв соединения
            System.Threading.Thread.Sleep(1500);
            // "+++" is sent without CR, with a pause before and after it, so the modem treats it
            // as the escape to command mode rather than as data.
            _channel.SendString("+++");
            System.Threading.Thread.Sleep(1500);
            // Сброс DTR для разрыва соединения
            if (com != null) com.SerialPort.DtrEnable = false;
            System.Threading.Thread.Sleep(200);
            // Hang-up command sent with DTR still low, after a short settle delay.
            if (!ModemTalk("ath0", ref modemReply, 1, "ok"))
            {
                trace_ERROR("Ошибка разрыва соединения: " + modemReply);
                ModemTalk("ath0", ref modemReply, 1, "ok"); // Вторичная команда разрыва
            }
            // DTR is raised again before the port closes.
            if (com != null) com.SerialPort.DtrEnable = true;
            _channel.Close();
            return true;
        }

        protected override bool OnSend(byte[] buffer)
        {
            // Passes bytes straight through. It is meaningful only once the data connection is up.
            return _channel.SendBytes(buffer);
        }

        /// <summary>
        /// Отправить компанду в модем, ожидать ответ
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="modemReply"></param>
        /// <param name="secTimeout"></param>
        /// <param name="expectedSubStr"></param>
        /// <returns></returns>
        bool ModemTalk(string cmd, ref string modemReply, int secTimeout, string expectedSubStr)
        {
            // Clears old bytes so the reply belongs only to this command. The command-mode handler
            // is removed on every return path.
            _evData = null;
            // В режиме (синхронных) команд перенаправляем событие принятых данных в этот класс 
            _channel.DataReceived += new ModuleDataReceivedEventHandler(EventDataReceivedInCommandMode);

            // An empty command only waits for incoming data.
            if (cmd != "")
            {
                // Вывод команды '<cmd>' в модем.
                trace_NOTIFY("Команда '" + cmd + "'");
                if (!_channel.SendString(cmd + "\r"))
                {
                    LastError = _channel.LastError;
                    _channel.DataReceived -= new ModuleDataReceivedEventHandler(EventDataReceivedInCommandMode);
                    return false;
                }
            }
            // Создаём цикл - Сообщение о ожидании принятия байт модема
            trace_NOTIFY("Ожидание ответа модема " + secTimeout.ToString() + " секунды...");
            // Polls every 100 ms. Example: secTimeout 120 gives 1200 polls, about two minutes.
            for (int i = 0; i < secTimeout * 10; i++)
            {
                System.Threading.Thread.Sleep(100); // 100 msec
                lock (_evDataLock)
                {
                    string s = ModemReply();
                    if (s.Length > 0)
                    {
                        if (expectedSubStr == null)
                        {
                            // Forcing i to the limit ends the loop after this pass. The cancel
                            // check below still runs once.
                            i = secTimeout * 10; // Выйти из цикла, если полни буфер быстрее!
                            System.Threading.Thread.Sleep(50); // Время чтобы ответ попал в родительскую модель
                        }
                        else
                        {
                            if (s.ToLower().Contains(expectedSubStr.ToLower()))
                            {
                                i = secTimeout * 10; // Выйти из цикла, если полни буфер быстрее!
                                System.Threading.Thread.Sleep(50); // Время чтобы ответ попал в родительскую модель
                            }
                        }
                    } // if (s.Length
                } // lock (...

                // WaitOne(0) only tests the event, so a cancel is noticed within one 100 ms poll.
                if (EventInterrupt != null && EventInterrupt.WaitOne(0))
                { // Прерывание работы
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Операция отменена пользователем");
                    trace_NOTIFY(LastError.Message);
                    _channel.DataReceived -= new ModuleDataReceivedEventHandler(EventDataReceivedInCommandMode);
                    return false;
                }
            }

            lock (_evDataLock)
            {
                modemReply = ModemReply();
            }
            // Перестаём принимать данные
            _channel.DataReceived -= new ModuleDataReceivedEventHandler(EventDataReceivedInCommandMode);

            // Empty means no line-terminated data arrived before the timeout.
            if (modemReply == "")
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Нет ответа от модема");
                trace_ERROR(LastError.Message);
                return false;
            }
            if (expectedSubStr != null && !modemReply.ToLower().Contains(expectedSubStr.ToLower()))
            {
                trace_ERROR("Ответ '" + modemReply + "' не содержит: '" + expectedSubStr + "'");
                return false;
            }

            trace_NOTIFY("Ответ '" + modemReply + "'");
            return true;
        }

        string ModemReply()
        {
            // The whole buffer is converted again on each poll. CR becomes a space and LF is
            // dropped. Example: "\r\nOK\r\n" gives " OK ".
            if (_evData != null)
            {
                List<byte> bo = new List<byte>();
                bool knownTerminator = false;
                for (int i = 0; i < _evData.Length; i++)
                {
                    if (_evData[i] == 0x0D)
                    {
                        bo.Add((byte)32);
                        // Конечный байт возврата каретки - Значит можно не ждать буфера
                        knownTerminator = true;
                    }
                    else
                        if (_evData[i] == 0x0A)
                        {
                            // Пропускаем
                            knownTerminator = true;
                        }
                        else bo.Add(_evData[i]);
                }
                // Returns "" until at least one CR or LF has arrived, so partial lines count as no
                // reply.
                if (knownTerminator) return Conv.BufferToString(bo.ToArray(), null);
            }
            return "";
        }

        // Событие "Приёма данных" при переключении в сессионный (синхронный) mode
        void EventDataReceivedInCommandMode(object sender, byte[] buffer)
        {
            lock (_evDataLock)
            {
                // Appends the new bytes to the held ones in a new array. Example: 3 held and 5
                // received give 8, oldest first.
                int cnt = 0;
                if (_evData != null)
                    if (_evData.Length != 0) cnt = _evData.Length;
                byte[] bytes = new byte[cnt + buffer.Length];
                if (cnt > 0) Mem.Copy(bytes, 0, _evData, 0, _evData.Length);
                Mem.Copy(bytes, cnt, buffer, 0, buffer.Length);
                _evData = bytes;
            }
        }

        // Событие "Приёма данных" при переключении в рабочий (ассинхронный) mode 
        // Не обрабатывается в этом классе, а напрямую переключается в родительский класс.
        void EventDataReceivedInDataMode(object sender, byte[] buffer)
        {
            // Data-mode bytes are forwarded unchanged to this module's subscribers.
            RaiseDataReceived(buffer);
        }
    }
}
