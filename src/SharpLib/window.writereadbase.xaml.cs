/*
 * Runs one device operation, chosen by a DeviceBaseOperation value, on a ModuleThreadBase worker,
 * and shows its progress in a window owned by Program.CurrentWindow. Window_Loaded sets the title
 * and starts the worker. ExecuteThread then locks the model, connects through a
 * MirevelDeviceConnect and carries out the operation, retrying each step. Configuration transfers
 * work in three steps: blocks are flagged for reading or writing, RecursiveBlockCounter counts
 * them, and RecursiveBlockProcessor walks the device tree. UpdateMainVersion checks the device
 * type before any of this. Each status passes through ExecuteThreadStatusUpdate to
 * OnThreadCallback, which fills the event list and the bound Status, Progress and Result
 * properties. The shared _allComplete flag carries success from step to step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;


namespace SharpLib
{
    public partial class WindowWriteReadBase : Window
    {

        /// <summary>
        /// Status, Progress and Result are dependency properties, so bindings against this window
        /// follow their changes; the constructor makes the window its own DataContext.
        /// OnThreadCallback is the only code here that sets them: Status gets the current step
        /// text, Progress its percentage, and Result the outcome text of the last finished step.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(string), typeof(WindowWriteReadBase), new PropertyMetadata(""));
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(WindowWriteReadBase), new PropertyMetadata(0d));
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result", typeof(string), typeof(WindowWriteReadBase), new PropertyMetadata(""));

        /// <summary>
        /// The operation this window performs. Window_Loaded uses it for the title, and
        /// ExecuteThread uses it to pick a branch. RecursiveBaseRW also checks it, so that the
        /// Sibir_100 slot probe runs only for a Read.
        /// </summary>
        private DeviceBaseOperation _oper;
        /// <summary>
        /// The worker whose body is ExecuteThread. Its IsRun state is polled by every retry loop in
        /// this class, so StopThread ends an operation at the next check and does not interrupt a
        /// call that is already running.
        /// </summary>
        private ModuleThreadBase _thread;
        /// <summary>
        /// The connection shared by ExecuteThread, UpdateMainVersion, UpdateModuleTyp and
        /// RecursiveBlockProcessor. Each of them passes the current value to GetDeviceConnect and
        /// stores what comes back, so one connection carries over from step to step. It stays null
        /// until the first step asks for one.
        /// </summary>
        private MirevelDeviceConnect _device;

        private MirevelDeviceModel _model;
        /// <summary>
        /// The overall success flag. ExecuteThread sets it to true at the start, and any failed
        /// step sets it to false. Later steps check it before running. The final status (100 on
        /// success, -2 on failure) depends on it, and OnThreadFinished reads it to decide whether
        /// to close the window automatically.
        /// </summary>
        private bool _allComplete;
        /// <summary>
        /// The progress denominator filled by RecursiveBlockCounter. It is always one more than the
        /// number of flagged blocks, so the per-block percentage stays below 100 until the final
        /// Готово status. _totalBlocksIndex counts the blocks already started.
        /// </summary>
        private int _totalBlocksCount;
        private int _totalBlocksIndex;
        /// <summary>
        /// Counts connection failures in a row during configuration transfers and version reads.
        /// Every successful connect resets it to zero. RecursiveBlockProcessor stops starting new
        /// blocks once it reaches Program.Config.DeviceIOAttempts, unless that setting is -1.
        /// </summary>
        private int _tryCountConnect;
        /// <summary>
        /// The log shown in the list. OnThreadCallback appends an entry for every status except -1.
        /// A -1 status does not add an entry; it writes its message into the Result of the newest
        /// entry.
        /// </summary>
        private ObservableCollection<DeviceBaseStatus> _execEventsColl;

        /// <summary>
        /// Used in both directions by the battery-hour operations. AkbHoursGet fills it by ref from
        /// the device, and AkbHoursSet sends its current value to the device.
        /// </summary>
        private int _akbHours;

        /// <summary>
        /// Both floats are filled by ref by the analog-input reads and exposed read-only below.
        /// ReadSibAnalogIn fills both of them; ReadSibAnalogIn2 fills only _sibAnalogInValue.
        /// </summary>
        private float _sibAnalogInValue;
        private float _sibAnalogInValueReal;

        public ObservableCollection<DeviceBaseStatus> ExecEventsColl { get { return _execEventsColl; } }
        public string Status { get { return (string)GetValue(WindowWriteReadBase.StatusProperty); } set { SetValue(WindowWriteReadBase.StatusProperty, value); } }
        public double Progress { get { return (double)GetValue(WindowWriteReadBase.ProgressProperty); } set { SetValue(WindowWriteReadBase.ProgressProperty, value); } }
        public string Result { get { return (string)GetValue(WindowWriteReadBase.ResultProperty); } set { SetValue(WindowWriteReadBase.ResultProperty, value); } }
        public bool AllComplete { get { return _allComplete; } }
        /// <summary>
        /// Returns the worker only while it is running and null otherwise. A caller can therefore
        /// test this property for null to find out whether an operation is still in progress.
        /// </summary>
        public ModuleThreadBase ThreadBase
        {
            get
            {
                if (_thread.IsRun)
                    return _thread;
                return null;
            }
        }
        public bool IsLinkPassWriteAttempted { get; set; }
        public int RelayIndexGlobal { get; set; }

        /// <summary>
        /// The eight bytes sent by the second step of the key secret write
        /// (KeysSecretWriteFinalize). The first step (KeysSecretWriteStart) sends no data.
        /// </summary>
        public byte[] KeysSecret8Bytes { get; set; }

        /// <summary>
        /// Passed unchanged to DiagKtsVibroTest. The constructor sets its default before the saved
        /// preferences are loaded, so a saved value can replace that default.
        /// </summary>
        public UInt32 KtsVibroPower { get; set; }
     
        /// <summary>
        /// SibAnalogIn selects the input for both analog reads. SibAnalogInGroup is used only by
        /// ReadSibAnalogIn2.
        /// </summary>
        public int SibAnalogInGroup { get; set; }
        public int SibAnalogIn { get; set; }
        public int AkbHours { get { return _akbHours; } set { _akbHours = value; } }
        public float SibAnalogInValue { get { return _sibAnalogInValue; } }
        public float SibAnalogInValueReal { get { return _sibAnalogInValueReal; } }

        /// <summary>
        /// The section number passed to SetGuard for GuardOn and GuardOff.
        /// </summary>
        public int RazdelIndex { get; set; }
        public bool IsSerialNumberWriteAttempted { get; set; }

        #region Запись с ограничением записи и чтения раздела/пкп
        //
        public DeviceBaseOperation Oper { get { return _oper; } set { _oper = value; } }
        public MirevelDeviceModel Model { get { return _model; } set { _model = value; } }
        /// <summary>
        /// Filters for configuration read and write. A value of -1 means every section (Razdel) or
        /// every address (Addr). Any other value flags only the models whose Razdel or Addr
        /// matches; see RecursiveBlockOperationSet.
        /// </summary>
        public int RWBaseRazdel { get; set; }
        public int RWBasePkp { get; set; }
        /// <summary>
        /// When true, the loop for the other operations makes exactly one attempt, whatever
        /// DeviceIOAttempts says.
        /// </summary>
        public bool IsOneTryOnRefresh { get; set; }
        /// <summary>
        /// The RS-485 address used for diagnostic reads, for sub-model lookup by GetModelByAddr and
        /// for the battery-hour commands. Zero is the value set in the constructor.
        /// </summary>
        public int Rs485Adr { get; set; }
        //
        #endregion

        public bool IsNotDisconnectModemOnFinish { get; set; }

        /// <summary>
        /// IsSmartIO makes a write send only blocks marked IsDirty. RecursiveBaseRW turns it off
        /// when the user asks for a full write. IsInvisible suppresses that question, which then
        /// counts as answered No.
        /// </summary>
        public bool IsSmartIO { get; set; }
        public bool IsInvisible { get; set; }

        #region Конструкторы и инициализация
        //
        public WindowWriteReadBase(DeviceBaseOperation oper, MirevelDeviceModel model)
        {
            // The worker is created and its Finished and Callback handlers are attached before
            // InitializeComponent, so no status can arrive without a handler. The constructor does
            // not start the worker; Window_Loaded does.
            IsInvisible = false;
            _execEventsColl = new ObservableCollection<DeviceBaseStatus>();

            _thread = new ModuleThreadBase("SharpLib.WriteReadBase", ExecuteThread);
            _thread.Finished += OnThreadFinished;
            _thread.Callback += OnThreadCallback;

            InitializeComponent();

            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;
            // Making the window its own DataContext is what lets Status, Progress, Result and
            // ExecEventsColl be bound directly.
            DataContext = this;

            _oper = oper;
            _model = model;
            _device = null;
            _allComplete = false;
            IsOneTryOnRefresh = false;
            IsNotDisconnectModemOnFinish = false;
            _totalBlocksCount = 0;
            _totalBlocksIndex = 0;
            RelayIndexGlobal = 0;
            RazdelIndex = 0;
            KeysSecret8Bytes = new byte[8];
            KtsVibroPower = 50;
            _tryCountConnect = 0;
            IsLinkPassWriteAttempted = false;
            IsSerialNumberWriteAttempted = false;
            // Saved preferences are applied after the defaults above, so they can replace any of
            // them. The four assignments that follow run after Load, so RWBaseRazdel, RWBasePkp,
            // Rs485Adr and IsSmartIO always start at these values; callers set them after
            // construction.
            Program.Config.PrefWriteReadBase.Load(this);
            //
            RWBaseRazdel = -1;
            RWBasePkp = -1;
            Rs485Adr = 0;
            IsSmartIO = false;
        }
        //
        #endregion

        #region Экранные реакции
        //
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //
            if (_oper == DeviceBaseOperation.Read)
                Title = "Чтение конфигурации устройства";
            else if (_oper == DeviceBaseOperation.Write)
                Title = "Запись конфигурации устройства";
            else if (_oper == DeviceBaseOperation.Restart)
                Title = "Перезагрузка устройства";
            else if (_oper == DeviceBaseOperation.Factory)
                Title = "Сброс к заводским настройкам";
            else if (_oper == DeviceBaseOperation.WriteLinkPass)
                Title = "Запись пароля на связь";
            else if (_oper == DeviceBaseOperation.RelayActivate)
                Title = "Активация выхода управления";
            else if (_oper == DeviceBaseOperation.RelayDeactivate)
                Title = "Деактивация выхода управления";
            else if (_oper == DeviceBaseOperation.RelayPulse)
                Title = "Импульс выхода управления";
            else if (_oper == DeviceBaseOperation.KeysSecretWriteStart)
                Title = "Подготовка к записи секрета ключа";
            else if (_oper == DeviceBaseOperation.KeysSecretWriteFinalize)
                Title = "Запись секрета ключа";
            else if (_oper == DeviceBaseOperation.RefreshSensors)
                Title = "Обновление состояния радиодатчиков";
            else if (_oper == DeviceBaseOperation.WriteRs485)
                Title = "Запись конфигурации интерфейса";
            else if (_oper == DeviceBaseOperation.WriteRele)
                Title = "Запись группы управления";
            else if (_oper == DeviceBaseOperation.Command)
                Title = "Выполнение команд";
            else if (_oper == DeviceBaseOperation.KtsVibroTest)
                Title = "Проверка уровня вибросигнала";
            else if (_oper == DeviceBaseOperation.WriteLogConfig)
                Title = "Запись конфигурации сервисных логов";
            else if (_oper == DeviceBaseOperation.ReadSibAnalogIn)
                Title = "Чтение аналогового входа";
            
            else if (_oper == DeviceBaseOperation.GuardOn)
                Title = "Постановка на охрану";
            else if (_oper == DeviceBaseOperation.GuardOff)
                Title = "Снятие с охраны";

            else if (_oper == DeviceBaseOperation.WriteSn)
                Title = "Запись серийного номера";

            else if (_oper == DeviceBaseOperation.RefreshNets)
                Title = "Обновление состояния сетей";
            else if (_oper == DeviceBaseOperation.RefreshBalance)
                Title = "Обновление баланса SIM";
            else if (_oper == DeviceBaseOperation.RefreshStiSrv)
                Title = "Обновление соединения с сервером";

            else if (_oper == DeviceBaseOperation.RefreshNavi)
                Title = "Обновление GPS/ГЛОНАСС";
            else if (_oper == DeviceBaseOperation.RefreshRcd)
                Title = "Обновление состояния охраны";
            else if (_oper == DeviceBaseOperation.RefreshTamper)
                Title = "Обновление состояния тампера";
            else if (_oper == DeviceBaseOperation.RefreshShl)
                Title = "Обновление состояния шлейфов";
            else if (_oper == DeviceBaseOperation.RefreshPower)
                Title = "Обновление состояния источников питания";
            else if (_oper == DeviceBaseOperation.RefreshTemp)
                Title = "Обновление состояния внутреннего термодатчика";
            else if (_oper == DeviceBaseOperation.RefreshExDs18)
                Title = "Обновление состояния внешних термодатчиков";
            else if (_oper == DeviceBaseOperation.RefreshIns)
                Title = "Обновление состояния входов";
            else if (_oper == DeviceBaseOperation.RefreshOuts)
                Title = "Обновление состояния выходов";
            else if (_oper == DeviceBaseOperation.RefreshLls)
                Title = "Обновление состояния датчиков уровня топлива";
            else if (_oper == DeviceBaseOperation.RefreshBluetooth)
                Title = "Обновление состояния Bluetooth";
            else if (_oper == DeviceBaseOperation.RefreshCan)
                Title = "Обновление состояния CAN - шины";
            else if (_oper == DeviceBaseOperation.RefreshCanlog)
                Title = "Обновление состояния CAN-LOG";
            
            else if (_oper == DeviceBaseOperation.ReadSibAnalogIn2)
                Title = "Чтение входа";

            else if (_oper == DeviceBaseOperation.ReadTelemExDiag)
                Title = "Чтение датчиков температуры";

            else if (_oper == DeviceBaseOperation.AkbHoursGet)
                Title = "Чтение счетчика работы АКБ";
            else if (_oper == DeviceBaseOperation.AkbHoursSet)
                Title = "Сброс счетчика работы АКБ";

            else if(_oper == DeviceBaseOperation.SyncTime)
                Title = "Установка времени";

            else
                Title = "Обращение к устройству";
            //
            ((INotifyCollectionChanged)PART_listView.Items).CollectionChanged += ListBox_CollectionChanged;
            // The expander state is restored from Program.Config before the worker starts.
            // OnThreadFinished reads the same setting to decide whether to close automatically.
            PART_expander.IsExpanded = Program.Config.IsWriteReadBaseExpanded;
            // Starting here rather than in the constructor means the worker runs only after the
            // window and its list exist, so early status callbacks have controls to update.
            StartThread();
        }

        /// <summary>
        /// Closing the window during an operation stops the worker before the preferences are
        /// saved, so no further step runs after the window is gone.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            StopThread();
            Program.Config.PrefWriteReadBase.Save(this);
        }

        private void ListBox_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The scroll is posted at Loaded priority, so by the time ScrollIntoView runs, the new
            // item has gone through layout. This keeps the newest log entry visible as statuses
            // arrive.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)delegate
            {
                if (PART_listView.Items.Count > 0)
                    PART_listView.ScrollIntoView(PART_listView.Items[PART_listView.Items.Count - 1]);
            });
        }

        /// <summary>
        /// Once the worker is done, the button reads Закрыть. On success the window closes by
        /// itself only when the details are collapsed; with the log expanded, or after any failure,
        /// it stays open so the messages can be read.
        /// </summary>
        private void OnThreadFinished(object sender, object data)
        {
            PART_buttonClose.Content = "Закрыть";
            if (_allComplete == true)
            {
                if (Program.Config.IsWriteReadBaseExpanded == false)
                    Close();
            }
        }
        #endregion

        #region Выполнение потока
        //
        public void StartThread()
        {
            // A start is ignored while the worker is not stopped. The log is cleared first so a
            // rerun shows only its own entries, and the button turns into a cancel button.
            if (_thread.IsStop == true)
            {
                _execEventsColl.Clear();
                _thread.StartThread();
                PART_buttonClose.Content = "Отмена";
            }
        }

        /// <summary>
        /// Stopping only asks the worker to finish. Each loop in the worker checks _thread.IsRun,
        /// reports the interruption and clears _allComplete.
        /// </summary>
        public void StopThread()
        {
            if (_thread.IsRun == true)
                _thread.StopThread();

            if (_device != null)
            {
                if (IsNotDisconnectModemOnFinish == true && _device.ConnectTyp == DeviceConnectTyp.Data)
                {
                    if (_device.ConnectTyp != DeviceConnectTyp.Pcn)
                    {
                        if (_device.IsConnected == true)
                            _device.Disconnect(false);
                    }
                }
            }
        }

        /// <summary>
        /// The same button serves two purposes: while the worker runs it cancels the operation and
        /// changes its text to Закрыть, and otherwise it closes the window.
        /// </summary>
        private void PART_buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (_thread.IsRun == true)
            {
                StopThread();
                PART_buttonClose.Content = "Закрыть";
            }
            else
                Close();
        }

        /// <summary>
        /// The expanded state is stored in Program.Config, where OnThreadFinished reads it.
        /// SizeToContent.Height lets the window grow to fit the list, and the scroll brings the
        /// newest entry into view once it is shown.
        /// </summary>
        private void PART_expander_Expanded(object sender, RoutedEventArgs e)
        {
            Program.Config.IsWriteReadBaseExpanded = true;
            SizeToContent = SizeToContent.Height;
            PART_expander.Header = "Меньше сведений";
            if (PART_listView.Items.Count > 0)
                PART_listView.ScrollIntoView(PART_listView.Items[PART_listView.Items.Count - 1]);
        }

        /// <summary>
        /// Collapsing also stores the state. Resizing to the content height makes the window shrink
        /// back, and a later successful finish will then close the window automatically.
        /// </summary>
        private void PART_expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Program.Config.IsWriteReadBaseExpanded = false;
            SizeToContent = SizeToContent.Height;
            PART_expander.Header = "Подробнее";
        }

        /// <summary>
        /// The Progress value of each status encodes what to do with it. -1 means the outcome of
        /// the previous step: it is written into the last entry and into Result, and no entry is
        /// added. -2 adds an entry with a stopped bar at 0 (the error summary and module notices).
        /// 0 adds an entry with an indeterminate bar (connecting, single commands). Any other value
        /// adds an entry with a percentage bar, for example 40 for the second of four blocks, or
        /// 100 for Готово.
        /// </summary>
        private void OnThreadCallback(object sender, object data)
        {
            DeviceBaseStatus dbs = (DeviceBaseStatus)data;
            if (dbs.Progress == -1)
            {
                if (_execEventsColl.Count > 0)
                    _execEventsColl[_execEventsColl.Count - 1].Result = dbs.Message;
                //
                PART_progressBar.IsIndeterminate = false;
                Result = dbs.Message;
            }
            else if (dbs.Progress == -2)
            {
                _execEventsColl.Add(dbs);
                PART_progressBar.IsIndeterminate = false;
                Status = dbs.Message;
                Progress = 0;
            }
            else if (dbs.Progress == 0)
            {
                _execEventsColl.Add(dbs);
                PART_progressBar.IsIndeterminate = true;
                Status = dbs.Message;
                Progress = dbs.Progress;
            }
            else
            {
                _execEventsColl.Add(dbs);
                PART_progressBar.IsIndeterminate = false;
                Status = dbs.Message;
                Progress = dbs.Progress;
            }
        }

        /// <summary>
        /// The worker body. It picks a branch from _oper, runs it while holding the model lock,
        /// reports the final status, then disconnects and releases locks. All UI updates go through
        /// ExecuteThreadStatusUpdate.
        /// </summary>
        private void ExecuteThread()
        {
            // The run starts out assuming success, and each branch clears the flag on failure. The
            // branches for WriteRs485, WriteRele and Command test it before their version check,
            // so this initial true is what allows that check to run.
            _allComplete = true;
            //
            if (_model.ModelLockTry() == false)
            {
                // If the model is busy, the worker returns at once. It reports no final status and
                // does not call ModelUnlock, because this run never took the lock. The false flag
                // keeps the window open so the message stays visible.
                ExecuteThreadStatusUpdate(-1, "Идет обмен данными, канал связи с устройством занят");
                _allComplete = false;
                return;
            }
            else if (_oper == DeviceBaseOperation.Read || _oper == DeviceBaseOperation.Write)
            {
                #region Запись/чтение конфигурации с учетом возможности ограничить раздел/пкп
                //
                RecursiveBaseRW(_oper == DeviceBaseOperation.Read);
                //
                #endregion
            }
            else if (_oper == DeviceBaseOperation.WriteRs485)
            {
                #region WriteRs485
                //
                if (_allComplete == true)
                    _allComplete = UpdateMainVersion(_model, false, false);
                //
                if (_allComplete == true)
                {
                    // The WriteRs485 transfer flags only the Rs485 blocks, counts them for the
                    // progress bar, resets the index and then writes through the whole device
                    // tree. The order matters: the counter needs the flags, and the processor
                    // needs both the count and the zeroed index.
                    _totalBlocksCount = 0;
                    bool isRead = false;
                    RecursiveBlockOperationWriteRs485();
                    RecursiveBlockCounter(isRead);
                    _totalBlocksIndex = 0;
                    RecursiveBlockProcessor(_model, isRead);
                }
                //
                #endregion
            }
            else if (_oper == DeviceBaseOperation.WriteRele)
            {
                #region WriteRele
                //
                if (_allComplete == true)
                    _allComplete = UpdateMainVersion(_model, false, false);
                //
                if (_allComplete == true)
                {
                    // The same sequence as WriteRs485, but only the Relays blocks are flagged for
                    // writing.
                    _totalBlocksCount = 0;
                    bool isRead = false;
                    RecursiveBlockOperationWriteRele();
                    RecursiveBlockCounter(isRead);
                    _totalBlocksIndex = 0;
                    RecursiveBlockProcessor(_model, isRead);
                }
                //
                #endregion
            }
            else if (_oper == DeviceBaseOperation.Command)
            {
                #region Команда
                //
                _model.CheckShlsTimeEntryAndPauseFlag();
                //
                if (_allComplete == true)
                    _allComplete = UpdateMainVersion(_model, false, true);
                //
                if (_allComplete == true)
                {
                    // The command transfer does not set any flags itself; it uses the IsRead and
                    // IsWrite flags already on the blocks. It writes first and then reads. Because
                    // the counter always adds one, a count above 1 means at least one block is
                    // flagged. Example: no write flags and three read flags give a write count of
                    // 1, so the write pass is skipped; the read pass counts 4 and shows 25, 50 and
                    // 75.
                    _totalBlocksCount = 0;
                    bool isRead = false;
                    RecursiveBlockCounter(isRead);
                    if (_totalBlocksCount > 1)
                    {
                        _totalBlocksIndex = 0;
                        RecursiveBlockProcessor(_model, isRead);
                    }
                    _totalBlocksCount = 0;
                    isRead = true;
                    RecursiveBlockCounter(isRead);
                    if (_totalBlocksCount > 1)
                    {
                        _totalBlocksIndex = 0;
                        RecursiveBlockProcessor(_model, isRead);
                    }
                }
                //
                #endregion
            }
            else if (_oper == DeviceBaseOperation.Restart || _oper == DeviceBaseOperation.WriteLinkPass || _oper == DeviceBaseOperation.RelayActivate || _oper == DeviceBaseOperation.RelayDeactivate || _oper == DeviceBaseOperation.RelayPulse || _oper == DeviceBaseOperation.KeysSecretWriteStart || _oper == DeviceBaseOperation.KeysSecretWriteFinalize || _oper == DeviceBaseOperation.RefreshSensors || _oper == DeviceBaseOperation.KtsVibroTest || _oper == DeviceBaseOperation.WriteLogConfig || _oper == DeviceBaseOperation.ReadSibAnalogIn || _oper == DeviceBaseOperation.GuardOn || _oper == DeviceBaseOperation.GuardOff || _oper == DeviceBaseOperation.WriteSn || _oper == DeviceBaseOperation.RefreshNets || _oper == DeviceBaseOperation.RefreshBalance || _oper == DeviceBaseOperation.RefreshStiSrv || _oper == DeviceBaseOperation.RefreshNavi || _oper == DeviceBaseOperation.RefreshRcd || _oper == DeviceBaseOperation.RefreshTamper || _oper == DeviceBaseOperation.RefreshShl || _oper == DeviceBaseOperation.RefreshPower || _oper == DeviceBaseOperation.RefreshTemp || _oper == DeviceBaseOperation.RefreshExDs18 || _oper == DeviceBaseOperation.RefreshIns || _oper == DeviceBaseOperation.RefreshOuts || _oper == DeviceBaseOperation.RefreshLls || _oper == DeviceBaseOperation.RefreshBluetooth || _oper == DeviceBaseOperation.RefreshCan || _oper == DeviceBaseOperation.RefreshCanlog || _oper == DeviceBaseOperation.ReadSibAnalogIn2 || _oper == DeviceBaseOperation.ReadTelemExDiag || _oper == DeviceBaseOperation.AkbHoursGet || _oper == DeviceBaseOperation.AkbHoursSet || _oper == DeviceBaseOperation.SyncTime)
            {
                #region Разные операции
                //
                int tryCount1 = 0;
                // Each pass is one attempt. With IsOneTryOnRefresh only the first attempt runs.
                // Otherwise the limit is DeviceIOAttempts, and -1 means unlimited. Example: with 3
                // attempts, tryCount1 takes the values 0, 1 and 2, and at 3 the loop gives up with
                // _allComplete false. Success leaves through the break after ОК.
                while (true)
                {
                    string error = "";
                    //
                    _allComplete = true;
                    //
                    if (IsOneTryOnRefresh == true)
                    {
                        if (tryCount1 >= 1)
                        {
                            _allComplete = false;
                            break;
                        }
                    }
                    else if (tryCount1 >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                    {
                        _allComplete = false;
                        break;
                    }
                    //
                    if (_thread.IsRun == false)
                    {
                        // A stop request ends the loop before the next attempt and shows an
                        // interruption message as the outcome of the step.
                        ExecuteThreadStatusUpdate(-1, "Операция прервана");
                        _allComplete = false;
                        break;
                    }
                    //
                    _device = _model.GetDeviceConnect(_device);
                    // When no connection object is available, the connection type and the model's
                    // reason are shown, followed by a 500 ms pause. The attempt still counts,
                    // because tryCount1 is incremented at the bottom of the loop.
                    if (_device == null)
                    {
                        ExecuteThreadStatusUpdate(0, Attributes.ToText((Enum)_model.ConnectTyp) + "...");
                        ExecuteThreadStatusUpdate(-1, _model.GetDeviceConnectNullReason());
                        Thread.Sleep(500);
                    }
                    else
                    {
                        // The connect call receives the model's type, its serial number and the
                        // worker's interrupt event. IsConnected is checked again afterwards,
                        // because a failed connect falls through to the error branch.
                        if (_device.IsConnected == false)
                        {
                            ExecuteThreadStatusUpdate(0, Attributes.ToText((Enum)_device.ConnectTyp) + "...");
                            _device.Connect(_model.Typ, _model.Serial, _thread.EventInterruptThread);
                        }
                        //
                        if (_device.IsConnected == true)
                        {
                            #region Выполняем операцию
                            //
                            bool result = false;
                            // result starts as false, so a branch that does not set it counts as a
                            // failed attempt and leads to a retry.
                            string linkPass = "";
                            //
                            if (_oper == DeviceBaseOperation.Restart)
                            {
                                ExecuteThreadStatusUpdate(0, "Выполнение перезагрузки устройства...");
                                // Restart sends the restart command. On success, the notice below
                                // explains that the device will be unreachable for a while.
                                result = _device.RemoteRestart();
                            }
                            //
                            else if (_oper == DeviceBaseOperation.WriteLinkPass)
                            {
                            }
                            else if (_oper == DeviceBaseOperation.RelayActivate)
                            {
                                ExecuteThreadStatusUpdate(0, "Активация выхода управления...");
                                // RelayIndexGlobal selects the output. Activation and deactivation
                                // differ only in the boolean passed to SetRele.
                                result = _device.SetRele(RelayIndexGlobal, true);
                            }
                            else if (_oper == DeviceBaseOperation.RelayDeactivate)
                            {
                                ExecuteThreadStatusUpdate(0, "Деактивация выхода управления...");
                                result = _device.SetRele(RelayIndexGlobal, false);
                            }
                            else if (_oper == DeviceBaseOperation.RelayPulse)
                            {
                                ExecuteThreadStatusUpdate(0, "Импульс выхода управления...");
                                // A pulse switches the output on, waits one second and switches it
                                // off. The off call runs only if the on call succeeded, and the
                                // result of the off call becomes the result of the pulse.
                                result = _device.SetRele(RelayIndexGlobal, true);
                                if (result == true)
                                {
                                    Thread.Sleep(1000);
                                    result = _device.SetRele(RelayIndexGlobal, false);
                                }
                            }
                            else if (_oper == DeviceBaseOperation.KeysSecretWriteStart)
                            {
                                ExecuteThreadStatusUpdate(0, "Подготовка к записи секрета ключа...");
                                // The first step of the key secret write sends step number 1 with
                                // no data. The finalize branch below sends step 2 with
                                // KeysSecret8Bytes.
                                result = _device.KeysSecretWrite(0, 1, null);
                            }
                            else if (_oper == DeviceBaseOperation.KeysSecretWriteFinalize)
                            {
                                ExecuteThreadStatusUpdate(0, "Запись секрета ключа...");
                                //
                                int tryCount2 = 0;
                                // The finalize step repeats while the device reports that the
                                // command is still running. The check matches the text Команда
                                // выполняется in LastError. Between tries, WaitEvent waits 300 ms
                                // and returns Break on a stop request, which also ends the loop.
                                // Any other error ends the loop with result false.
                                while (true)
                                {
                                    if (_thread.IsRun == false)
                                        break;
                                    //
                                    result = _device.KeysSecretWrite(0, 2, KeysSecret8Bytes);
                                    if (result == true || _device.LastError.Message.Contains("Команда выполняется") == false || _thread.WaitEvent(300) == ThreadWaitResult.Break)
                                        break;
                                    tryCount2++;
                                }                                   
                            }

                            else if (_oper == DeviceBaseOperation.RefreshSensors)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния радиодатчиков...");
                                //
                                MirevelDeviceModel model = _model.GetModelByAddr(Rs485Adr);
                                if (model != null)
                                {
                                    MirevelDiagBlockBase diagBlockBase = model.Diag.BlockRielta;
                                    // For these three TR types the diagnostic block is read in
                                    // parts, from 0 up to DiagGetPartialParts minus one, stopping
                                    // at the first failed part. Other types read the whole block
                                    // (part -1), then read BlockRielta2, 3 and 4 in that order.
                                    // Each of those is read only if it exists and the previous
                                    // read succeeded.
                                    if (model.Typ == MirevelDeviceTyp.Mirag_TR_433L || model.Typ == MirevelDeviceTyp.Stemax_TR_Pyronix || model.Typ == MirevelDeviceTyp.Stemax_TR_Astra)
                                    {
                                        for (int p = 0; p < diagBlockBase.DiagGetPartialParts(); p++)
                                        {
                                            result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, p);
                                            if (result == false)
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                                        //
                                        if (result == true && model.Diag.BlockRielta2 != null)
                                        {
                                            diagBlockBase = model.Diag.BlockRielta2;
                                            result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                                        }
                                        if (result == true && model.Diag.BlockRielta3 != null)
                                        {
                                            diagBlockBase = model.Diag.BlockRielta3;
                                            result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                                        }
                                        if (result == true && model.Diag.BlockRielta4 != null)
                                        {
                                            diagBlockBase = model.Diag.BlockRielta4;
                                            result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                                        }
                                    }
                                }
                            }

                            else if (_oper == DeviceBaseOperation.RefreshNets)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния сетей...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockModem1;
                                // BlockModem1 is always read. BlockModem2 is read only for
                                // Mirag_M8_10 and only after the first read succeeded, so the
                                // result reflects the last read made.
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                                //
                                if (result == true && _model.Typ == MirevelDeviceTyp.Mirag_M8_10)
                                {
                                    MirevelDiagBlockBase diagBlockBase2 = _model.Diag.BlockModem2;
                                    result = _device.ReadDiag(Rs485Adr, ref diagBlockBase2, -1);
                                }
                            }
                            else if (_oper == DeviceBaseOperation.RefreshBalance)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление баланса SIM...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockBalance;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }
                            else if (_oper == DeviceBaseOperation.RefreshStiSrv)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление соединения с сервером...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockStiSrv;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }

                            else if (_oper == DeviceBaseOperation.RefreshNavi)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление GPS/ГЛОНАСС...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockNavigate;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }
                            else if (_oper == DeviceBaseOperation.RefreshIns)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния входов...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockIns;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }
                            else if (_oper == DeviceBaseOperation.RefreshLls)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния датчиков уровня топлива...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockLls;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }
                            else if (_oper == DeviceBaseOperation.RefreshBluetooth)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния Bluetooth...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockDiagBluetooth;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }
                            else if (_oper == DeviceBaseOperation.RefreshCan)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния CAN - шины...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockDiagCan;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }
                            else if (_oper == DeviceBaseOperation.RefreshCanlog)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния CAN-LOG...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockDiagCanlog;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }
                            else if (_oper == DeviceBaseOperation.RefreshRcd)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния охраны...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockRcd;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }
                            else if (_oper == DeviceBaseOperation.RefreshTamper)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния тампера...");
                                //
                                MirevelDeviceModel model = _model.GetModelByAddr(Rs485Adr);
                                if (model != null)
                                {
                                    if (model.Typ == MirevelDeviceTyp.SKP_08_03 || model.Typ == MirevelDeviceTyp.SKP_12_01)
                                    {
                                        #region SKP
                                        //
                                        MirevelServiceBlockBase serviceBlockBase = new MirevelServiceBlockGetTamperDiag(model.Diag.BlockTamper);
                                        result = _device.ReadService(Rs485Adr, ref serviceBlockBase, 15000);
                                        //
                                        #endregion
                                    }
                                    else
                                    {
                                        MirevelDiagBlockBase diagBlockBase = model.Diag.BlockTamper;
                                        result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                                    }
                                }
                            }
                            else if (_oper == DeviceBaseOperation.RefreshShl)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния шлейфов...");
                                //
                                MirevelDeviceModel model = _model.GetModelByAddr(Rs485Adr);
                                if (model != null)
                                {
                                    if (model.Typ == MirevelDeviceTyp.SKP_08_03 || model.Typ == MirevelDeviceTyp.SKP_12_01)
                                    {
                                        #region SKP
                                        //
                                        MirevelServiceBlockBase serviceBlockBase = new MirevelServiceBlockGetShlsDiag(model.Diag.BlockShls);
                                        result = _device.ReadService(Rs485Adr, ref serviceBlockBase, 15000);
                                        //
                                        #endregion
                                    }
                                    else
                                    {
                                        MirevelDiagBlockBase diagBlockBase = model.Diag.BlockShls;
                                        result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                                    }
                                }
                            }
                            else if (_oper == DeviceBaseOperation.RefreshOuts)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния выходов...");
                                //
                                MirevelDeviceModel model = _model.GetModelByAddr(Rs485Adr);
                                if (model != null)
                                {
                                    if (model.Typ == MirevelDeviceTyp.SKP_08_03 || model.Typ == MirevelDeviceTyp.SKP_12_01)
                                    {
                                        #region SKP
                                        //
                                        MirevelServiceBlockBase serviceBlockBase = new MirevelServiceBlockGetOutputsDiag(model.Diag.BlockOutputs);
                                        result = _device.ReadService(Rs485Adr, ref serviceBlockBase, 15000);
                                        //
                                        #endregion
                                    }
                                    else
                                    {
                                        MirevelDiagBlockBase diagBlockBase = model.Diag.BlockOutputs;
                                        result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                                    }
                                }
                            }
                            else if (_oper == DeviceBaseOperation.RefreshPower)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния источников питания...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockPower;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }
                            else if (_oper == DeviceBaseOperation.RefreshTemp)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния внутреннего термодатчика...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockTemp;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }
                            else if (_oper == DeviceBaseOperation.RefreshExDs18)
                            {
                                ExecuteThreadStatusUpdate(0, "Обновление состояния внешних термодатчиков...");
                                //
                                MirevelDiagBlockBase diagBlockBase = _model.Diag.BlockExDs18;
                                result = _device.ReadDiag(Rs485Adr, ref diagBlockBase, -1);
                            }

                            else if (_oper == DeviceBaseOperation.KtsVibroTest)
                            {
                                ExecuteThreadStatusUpdate(0, "Проверка уровня вибросигнала...");
                                // The vibration test sends KtsVibroPower unchanged.
                                result = _device.DiagKtsVibroTest(KtsVibroPower);
                            }
                            else if (_oper == DeviceBaseOperation.WriteLogConfig)
                            {
                                ExecuteThreadStatusUpdate(0, "Запись конфигурации сервисных логов...");
                                // The Log block is written to address 0 here on its own. The
                                // normal configuration write excludes Log blocks (see
                                // RecursiveBlockOperationSetBlock), so this operation is the path
                                // for that block.
                                result = _device.WriteConfig(0, _model.Config.BlockLog, -1);
                            }
                            else if (_oper == DeviceBaseOperation.ReadSibAnalogIn)
                            {
                                ExecuteThreadStatusUpdate(0, "Чтение аналогового входа...");
                                // The readings are written by ref into the backing fields and can
                                // be read through SibAnalogInValue and SibAnalogInValueReal after
                                // the operation finishes.
                                result = _device.GetSibAnalogIn(this.SibAnalogIn, ref _sibAnalogInValue, ref _sibAnalogInValueReal);
                            }
                            else if (_oper == DeviceBaseOperation.ReadSibAnalogIn2)
                            {
                                ExecuteThreadStatusUpdate(0, "Чтение входа...");
                                result = _device.GetSibAnalogIn2(SibAnalogInGroup, SibAnalogIn, ref _sibAnalogInValue);
                            }
                            else if (_oper == DeviceBaseOperation.ReadTelemExDiag)
                            {
                                ExecuteThreadStatusUpdate(0, "Чтение датчиков температуры...");
                                // The telemetry diagnostics are read by ref into the model. The
                                // flag that records at least one successful read is set only on
                                // success.
                                result = _device.GetTelemExDiag(ref _model.Diag.TelemExDiag);
                                if (result == true)
                                    _model.Diag.TelemExDiagIsReadAtLeastOnce = true;
                            }
                            else if (_oper == DeviceBaseOperation.SyncTime)
                            {
                                ExecuteThreadStatusUpdate(0, "Установка времени...");
                                result = _device.SetTime();
                            }

                            else if (_oper == DeviceBaseOperation.GuardOn)
                            {
                                ExecuteThreadStatusUpdate(0, "Постановка на охрану...");
                                // The last argument of SetGuard selects the action: 1 is passed to
                                // arm the section, 0 to disarm it.
                                result = _device.SetGuard(RazdelIndex, 1);
                            }
                            else if (_oper == DeviceBaseOperation.GuardOff)
                            {
                                ExecuteThreadStatusUpdate(0, "Снятие с охраны...");
                                result = _device.SetGuard(RazdelIndex, 0);
                            }
                            else if (_oper == DeviceBaseOperation.WriteSn)
                            {
                            }
                            else if (_oper == DeviceBaseOperation.AkbHoursGet)
                            {
                                ExecuteThreadStatusUpdate(0, "Чтение счетчика работы АКБ...");
                                // The reading comes back by ref into _akbHours, which the AkbHours
                                // property exposes. The set branch below sends the current value
                                // of that field.
                                result = _device.BatteryHoursGet(Rs485Adr, ref _akbHours);
                            }
                            else if (_oper == DeviceBaseOperation.AkbHoursSet)
                            {
                                ExecuteThreadStatusUpdate(0, "Сброс счетчика работы АКБ...");
                                result = _device.BatteryHoursSet(Rs485Adr, _akbHours);
                            }
                            else
                            {
                                // An operation that has no branch makes no device call. result
                                // stays false, so the attempt is reported as failed and retried.
                                ExecuteThreadStatusUpdate(0, "Выполнение неизвестной операции (ошибка)...");

                            }
                            #endregion
                            //
                            if (result == true)
                            {
                                #region Результат успешный

                                // Success reports ОК and leaves the loop. The break also skips the
                                // 500 ms pause at the bottom.
                                ExecuteThreadStatusUpdate(-1, "ОК");
                                if (_oper == DeviceBaseOperation.Restart)
                                {
                                    string tmp = "В течении минуты устройство будет перезагружено.\r\nВо время перезагрузки устройство будет недоступно.";
                                    // For a restart over USB on these three types, the notice adds
                                    // that the USB cable has to be reconnected afterwards.
                                    if (_device.ConnectTyp == DeviceConnectTyp.Usb && (_model.Typ == MirevelDeviceTyp.Mirag_M4_03 || _model.Typ == MirevelDeviceTyp.Mirag_M8_03 || _model.Typ == MirevelDeviceTyp.Mirag_M8_11))
                                        tmp += "\r\nДля подключения к устройству после перезагрузки, потребуется подключить заново кабель USB.";
                                    WindowMessageBox.ShowInformation(tmp);
                                }
                                break;
                                #endregion
                            }
                            else
                            {
                                #region Результат неуспешный

                                // A failed command clears _allComplete. A later successful attempt
                                // sets it back to true at the top of the next pass.
                                _allComplete = false;
                                //
                                if (_oper == DeviceBaseOperation.WriteLinkPass)
                                {
                                    _model.LinkPassSet(linkPass);
                                }

                                // The error text comes from the device's LastError.
                                // DisconnectIfNotResponding can drop the link; the next pass then
                                // reconnects, because it calls Connect whenever IsConnected is
                                // false.
                                error = _device.LastError.Message;
                                _device.DisconnectIfNotResponding();
                                #endregion
                            }
                        }
                        else
                        {
                            // The connect attempt failed, so its LastError becomes the message
                            // shown for this attempt.
                            error = _device.LastError.Message;
                        }
                        //
                        if (tryCount1 == 0)
                        {
                            // The first failure shows the plain error. Later failures append the
                            // attempt number, tryCount1 + 1; for example, the third attempt ends
                            // with ", попыток: 3".
                            ExecuteThreadStatusUpdate(-1, error);
                        }
                        //
                        else
                        {
                            ExecuteThreadStatusUpdate(-1, error + ", попыток: " + (tryCount1 + 1).ToString());
                        }
                        // The pause separates retries. Successful attempts leave through break and
                        // never reach it.
                        Thread.Sleep(500);
                    }
                    //
                    tryCount1++;
                }
                //
                #endregion
            }
            else if (_oper == DeviceBaseOperation.Factory)
            {
                #region Сброс к заводским
                //
                string lastError = "";
                // A factory reset does not use _device. It works only with devices found on USB
                // ports.
                ExecuteThreadStatusUpdate(0, "Сброс конфигурации устройства (возможен только через USB)...");
                //
                List<string> com = Hardware.GetListMirevelUsb();
                // The flag is set to false first and is set back to true only when a matching
                // device was reset.
                _allComplete = false;
                //
                foreach (string s in com)
                {
                    // Each port listed by Hardware.GetListMirevelUsb gets its own connection,
                    // opened with the default link password, type Unknow and address 0.
                    // UnencryptedVersion then reads that device's identity.
                    MirevelDeviceConnect sdc = new MirevelDeviceConnect(s, "11111", MirevelDeviceTyp.Unknow, 0);
                    if (sdc.UnencryptedVersion())
                    {
                        // Only a device whose serial number and type both match the model is
                        // reset, so other devices on USB are left alone.
                        if (sdc.Version.Serial == _model.Serial && sdc.Version.Typ == _model.Typ)
                        {
                            if (sdc.UnencryptedFactory())
                            {
                                // After the reset, the model's stored link password is set to the
                                // same default used to open the connection.
                                _model.LinkPassSet("11111");   // записываем пароль по умолчанию
                                ExecuteThreadStatusUpdate(-1, "ОК");
                                _allComplete = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // lastError is set only by ports whose version read failed; ports that
                        // answered but did not match set nothing.
                        lastError = sdc.LastError.Message;
                        ExecuteThreadStatusUpdate(-1, lastError);
                    }
                }
                // If nothing matched and no port reported an error, the device is shown as not
                // connected. If errors were reported, those messages stay as the outcome.
                if (_allComplete == false && lastError == "")
                {
                    ExecuteThreadStatusUpdate(-1, "Устройство не подключено");
                }
                // The wait-and-reconnect notice appears only after a successful reset.
                if (_allComplete == true)
                    WindowMessageBox.ShowInformation("Подождите, через 15 секунд устройство перезагрузится.\r\nЧерез 30 секунд заводская конфигурация будет восстановлена.\r\nПосле этого потребуется подключить заново кабель USB.");
                //                
                #endregion
            }
            //
            if (_allComplete == true)
                ExecuteThreadStatusUpdate(100, "Готово");
            else
                ExecuteThreadStatusUpdate(-2, "ВНИМАНИЕ, завершено с ошибками");
            //

            if (_device != null)
            {
                // A Data connection stays open when IsNotDisconnectModemOnFinish is set, and a Pcn
                // connection is never disconnected here. Any other connected link is closed.
                if (IsNotDisconnectModemOnFinish == true && _device.ConnectTyp == DeviceConnectTyp.Data)
                {

                }
                else if (_device.ConnectTyp != DeviceConnectTyp.Pcn)
                {
                    if (_device.IsConnected == true)
                        _device.Disconnect(false);
                }

                //
                if (_device.IsLocked == true)
                {
                    // Monitor.Exit only works on the thread that holds the monitor, so this
                    // release has to stay on the worker thread. The IsLocked flag is cleared first
                    // so the lock is not released twice.
                    _device.IsLocked = false;
                    Monitor.Exit(_device.Lock);
                }
            }
            //
            _model.ModelUnlock();
            //
        }
        #endregion

        #region Запись/чтение конфигурации с учетом возможности ограничить раздел/пкп

        /// <summary>
        /// Full configuration read or write. It checks the main version, probes the Sibir_100 slots
        /// when reading, flags the blocks, runs the smart-write check, then counts and processes
        /// the blocks. Each step runs only while _allComplete is still true.
        /// </summary>
        private void RecursiveBaseRW(bool isRead)
        {
            if (isRead == false)
                _model.CheckShlsTimeEntryAndPauseFlag();
            //
            if (_allComplete == true)
                _allComplete = UpdateMainVersion(_model, isRead, false);
            //
            if (_model.Typ == MirevelDeviceTyp.Sibir_100 && _oper == DeviceBaseOperation.Read)
            {
                // For a Sibir_100 read, the two module slots at addresses 129 and 130 are probed
                // before the blocks are flagged. This can replace a module model, and the flags
                // must then apply to the new one. The probe stops at the first failure.
                if (_allComplete == true)
                    _allComplete = UpdateModuleTyp(129);
                //
                if (_allComplete == true)
                    _allComplete = UpdateModuleTyp(130);
            }
            //
            if (_allComplete == true)
            {
                // The count is reset and the block operations are cleared before new flags are
                // set, so nothing from an earlier run carries over.
                _totalBlocksCount = 0;
                _model.RecursiveBlockOperationClear();
                //
                int rwBaseRazdelInitial = RWBaseRazdel;
                int rwBasePkpInitial = RWBasePkp;
                // A smart write over anything other than RS-232 ignores the section and address
                // filters, so dirty blocks of every model become candidates.
                if (isRead == false && IsSmartIO == true && _model.ConnectTyp != DeviceConnectTyp.Rs232)
                {
                    RWBaseRazdel = -1;
                    RWBasePkp = -1;
                }
                //
                RecursiveBlockOperationSet(isRead, RWBaseRazdel, RWBasePkp);
                // This count only checks for changed blocks; the count below starts again from
                // zero.
                if (isRead == false && IsSmartIO == true)
                {
                    // A count of 1 or less is only the extra count the counter always adds, which
                    // means no block is dirty.
                    RecursiveBlockCounter(isRead);
                    if (_totalBlocksCount <= 1)
                    {
                        // The answer defaults to No, and a hidden window never asks. On Yes, smart
                        // mode is turned off, the filters are restored and the method runs again
                        // as a full write. In both cases this call returns here. On No, nothing is
                        // written and _allComplete is unchanged.
                        MessageBoxResult r = MessageBoxResult.No;
                        if (IsInvisible == false)
                            r = WindowMessageBox.ShowQuestion("Конфигурация не содержит изменений.\r\nЗаписать в устройство?");
                        if (r == MessageBoxResult.Yes)
                        {
                            IsSmartIO = false;
                            RWBaseRazdel = rwBaseRazdelInitial;
                            RWBasePkp = rwBasePkpInitial;
                            RecursiveBaseRW(isRead);
                        }
                        return;
                    }
                }
                if (_allComplete == true)
                {
                    // The count is zeroed again because the smart check above may already have
                    // added to it.
                    _totalBlocksCount = 0;
                    RecursiveBlockCounter(isRead);
                    _totalBlocksIndex = 0;
                    RecursiveBlockProcessor(_model, isRead);
                }
            }            
        }
        /// <summary>
        /// For the WriteRs485 operation, every block of the main model and of its direct child
        /// models has its flags cleared, and only the Rs485 blocks are set for writing. Firmware
        /// support and command codes are not checked here.
        /// </summary>
        private void RecursiveBlockOperationWriteRs485()
        {
            foreach (DeviceBlockBase item in _model.Config.Blocks)
            {
                item.IsRead = false;
                item.IsWrite = false;
                if (item.Typ == DeviceBlockBaseTyp.Rs485)
                    item.IsWrite = true;
            }
            foreach (MirevelDeviceModel sdm in _model.Devices)
            {
                foreach (DeviceBlockBase item in sdm.Config.Blocks)
                {
                    item.IsRead = false;
                    item.IsWrite = false;
                    if (item.Typ == DeviceBlockBaseTyp.Rs485)
                        item.IsWrite = true;
                }
            }
        }
        /// <summary>
        /// Works the same way as the Rs485 variant, except that only Relays blocks are set for
        /// writing.
        /// </summary>
        private void RecursiveBlockOperationWriteRele()
        {
            foreach (DeviceBlockBase item in _model.Config.Blocks)
            {
                item.IsRead = false;
                item.IsWrite = false;
                if (item.Typ == DeviceBlockBaseTyp.Relays)
                    item.IsWrite = true;
            }
            foreach (MirevelDeviceModel sdm in _model.Devices)
            {
                foreach (DeviceBlockBase item in sdm.Config.Blocks)
                {
                    item.IsRead = false;
                    item.IsWrite = false;
                    if (item.Typ == DeviceBlockBaseTyp.Relays)
                        item.IsWrite = true;
                }
            }
        }

        /// <summary>
        /// Flags blocks for a full transfer. The main model and its direct child models are
        /// included when their Razdel and Addr pass the filters, where -1 accepts any value. Each
        /// block is set by RecursiveBlockOperationSetBlock, and then rules specific to the main
        /// model or to child models are applied.
        /// </summary>
        private void RecursiveBlockOperationSet(bool isRead, int razdel, int pkp)
        {
            if (razdel < 0 || razdel == _model.Razdel)
            {
                if (pkp < 0 || pkp == _model.Addr)
                {
                    foreach (DeviceBlockBase item in _model.Config.Blocks)
                    {
                        RecursiveBlockOperationSetBlock(item, isRead);

                        // The main model's Rs485 block is never read, and for the three TR types
                        // it is not written either.
                        if (item.Typ == DeviceBlockBaseTyp.Rs485)
                            item.IsRead = false;
                        if (item.Typ == DeviceBlockBaseTyp.Rs485)
                        {
                            if (_model.Typ == MirevelDeviceTyp.Mirag_TR_433L || _model.Typ == MirevelDeviceTyp.Stemax_TR_Pyronix || _model.Typ == MirevelDeviceTyp.Stemax_TR_Astra)
                                item.IsWrite = false;
                        }
                    }
                }
            }
            foreach (MirevelDeviceModel sdm in _model.Devices)
            {
                if (razdel < 0 || razdel == sdm.Razdel)
                {
                    if (pkp < 0 || pkp == sdm.Addr)
                    {
                        foreach (DeviceBlockBase item in sdm.Config.Blocks)
                        {
                            RecursiveBlockOperationSetBlock(item, isRead);

                            #region Только у главного устройства записываются блоки ключей и пультов
                            //
                            if (sdm.IsMaster == false)
                            {
                                // In a child model that is not the master, the key and remote
                                // blocks (Keys, KeysMars, Rcd, RcdMars) are switched off in both
                                // directions.
                                if (item.Typ == DeviceBlockBaseTyp.Keys || item.Typ == DeviceBlockBaseTyp.KeysMars || item.Typ == DeviceBlockBaseTyp.Rcd || item.Typ == DeviceBlockBaseTyp.RcdMars)
                                {
                                    item.IsRead = false;
                                    item.IsWrite = false;
                                }
                            }
                            #endregion
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets one block's flags. The base direction comes from isRead, and each rule after it can
        /// only turn a flag off, so a later rule wins over an earlier one. Example: on a write with
        /// IsSmartIO, a dirty Log block first gets IsWrite true, then loses it to the Log rule.
        /// </summary>
        private void RecursiveBlockOperationSetBlock(DeviceBlockBase block, bool isRead)
        {
            #region Общая модификация флагов записи/чтения блока
            //
            block.IsRead = isRead;
            block.IsWrite = (isRead == true ? false : true);
            //                        
            #endregion
            #region Не поддерживается текущей прошивой - Запись/чтение заблокированы
            //
            if (block.IsSupportedByFirmware == false)
            {
                block.IsRead = false;
                block.IsWrite = false;
            }
            //
            #endregion
            #region Для смарт - записи доступны блоки, помеченные как dirty
            //
            if (IsSmartIO == true && block.IsDirty == false)
                block.IsWrite = false;
            #endregion
            #region Блок версии - запись запрещена, чтение только для отдельных устройств

            // Version blocks are never written. They are read only for Mirag_KD_04 and
            // Stemax_RZE_Livi, although RecursiveBlockProcessor skips reading those two.
            if (block.Typ == DeviceBlockBaseTyp.Version)
            {
                if (block.TypDevice != MirevelDeviceTyp.Mirag_KD_04 && block.TypDevice != MirevelDeviceTyp.Stemax_RZE_Livi)
                    block.IsRead = false;                
                block.IsWrite = false;
            }
            //
            #endregion
            #region Блоки PASS - запись/чтение заблокированы
            
            if (block.Typ == DeviceBlockBaseTyp.Pass)
            {
                block.IsRead = false;
                block.IsWrite = false;
            }
            //
            if (block.Typ == DeviceBlockBaseTyp.PassMars)
            {
                block.IsRead = false;
                block.IsWrite = false;
            }
            //
            #endregion
            #region Запись без блока LOG
            //
            if (block.Typ == DeviceBlockBaseTyp.Log)
            {
                block.IsWrite = false;
            }
            //
            #endregion
            #region Запись без блока SN
            //
            if (block.Typ == DeviceBlockBaseTyp.Sn)
            {
                block.IsWrite = false;
            }
            //
            #endregion
            #region Запись/чтение заблокированы
            //
            if (isRead == true)
            {                
                // A block with no read or write command for the current direction cannot be
                // transferred, so its flag is turned off.
                if (block.CmdRead == DeviceCmd.Unknown)
                    block.IsRead = false;
            }
            else
            {
                //
                if (block.CmdWrite == DeviceCmd.Unknown)
                    block.IsWrite = false;
            }
            //
            #endregion
        }
        /// <summary>
        /// Returns true as soon as any block of the model is flagged for reading or writing. It is
        /// used by UpdateMainVersion for commands.
        /// </summary>
        private bool IsModelHasActiveBlocks(MirevelDeviceModel sdm)
        {
            foreach (DeviceBlockBase db in sdm.Config.Blocks)
            {
                if (db.IsRead == true)
                    return true;
                if (db.IsWrite == true)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Adds to _totalBlocksCount the flagged blocks in the current direction, for the main
        /// model and its direct child models, and then adds one more. Example: 3 flagged blocks add
        /// 4. Callers reset the count to zero first.
        /// </summary>
        private void RecursiveBlockCounter(bool isRead)
        {
            foreach (DeviceBlockBase b in _model.Config.Blocks)
            {
                if (isRead == true)
                {
                    if (b.IsRead == true)
                        _totalBlocksCount++;
                }
                else
                {
                    if (b.IsWrite == true)
                        _totalBlocksCount++;
                }
            }
            foreach (MirevelDeviceModel sdm in _model.Devices)
            {
                foreach (DeviceBlockBase b in sdm.Config.Blocks)
                {
                    if (isRead == true)
                    { 
                        if (b.IsRead == true)
                            _totalBlocksCount++;
                    }
                    else
                    {
                        if (b.IsWrite == true)
                            _totalBlocksCount++;
                    }
                }
            }
            //
            _totalBlocksCount++;
        }
        /// <summary>
        /// Processes the flagged blocks of subModel one by one, each in one or more parts with
        /// retries, and then recurses into the child models depth first. A failed block stops its
        /// remaining parts but not the following blocks. The block loop ends early on a stop
        /// request or when _tryCountConnect reaches the attempt limit.
        /// </summary>
        private void RecursiveBlockProcessor(MirevelDeviceModel subModel, bool isRead)
        {
            // Blocks are processed while the worker runs or while no failure has occurred. After a
            // stop with a failure, this level does nothing but still recurses into its children.
            if (_thread.IsRun == true || _allComplete == true)
            {
                for (int i = 0; i < subModel.Config.Blocks.Count; i++)
                {
                    //
                    if (_tryCountConnect >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                    {
                        _allComplete = false;
                        break;
                    }
                    //
                    if (_thread.IsRun == false)
                    {
                        ExecuteThreadStatusUpdate(-1, "Операция прервана");
                        _allComplete = false;
                        break;
                    }
                    //
                    DeviceBlockBase block = subModel.Config.Blocks[i];
                    
                    if (isRead == true)
                    {
                        // Besides unflagged blocks, the Version block of Mirag_KD_04 and
                        // Stemax_RZE_Livi models is skipped when reading.
                        if (block.IsRead == false || (block.Typ == DeviceBlockBaseTyp.Version && subModel.Typ == MirevelDeviceTyp.Mirag_KD_04) || (block.Typ == DeviceBlockBaseTyp.Version && subModel.Typ == MirevelDeviceTyp.Stemax_RZE_Livi))
                            continue;
                    }
                    else
                    {
                        if (block.IsWrite == false)
                            continue;
                    }
                    //
                    double progress = (++_totalBlocksIndex * 100) / _totalBlocksCount;
                    string message = MirevelDevices.GetDesc(subModel.Typ) + ", адрес " + subModel.Addr + ". ";
                    // On a Sibir_100, addresses 129 and 130 are module slots, so the message names
                    // the slot number instead of the address.
                    if (subModel.Addr == 129 && _model.Typ == MirevelDeviceTyp.Sibir_100)
                    {
                        message = MirevelDevices.GetDesc(subModel.Typ) + ", слот 1. ";
                    }
                    else if (subModel.Addr == 130 && _model.Typ == MirevelDeviceTyp.Sibir_100)
                    {
                        message = MirevelDevices.GetDesc(subModel.Typ) + ", слот 2. ";
                    }
                    //
                    int partialParts = 1;
                    // The block is split into parts for child addresses of these device types, for
                    // SibTelem2 blocks over Wia, and for any Outputs2Remote block. In all other
                    // cases partialParts stays 1 and the whole block is sent as part -1.
                    if ((subModel.Typ == MirevelDeviceTyp.Mirag_TR_433L && subModel.Addr > 0) || (subModel.Typ == MirevelDeviceTyp.Stemax_TR_Pyronix && subModel.Addr > 0) || (subModel.Typ == MirevelDeviceTyp.Stemax_TR_Astra && subModel.Addr > 0) || (subModel.Typ == MirevelDeviceTyp.Mirag_KD_04 && subModel.Addr > 0) || (subModel.Typ == MirevelDeviceTyp.Stemax_RZE_Livi && subModel.Addr > 0) || (subModel.Typ == MirevelDeviceTyp.Stemax_UPS122 && subModel.Addr > 0) || (block.Typ == DeviceBlockBaseTyp.SibTelem2 && subModel.ConnectTyp == DeviceConnectTyp.Wia) || (block.Typ == DeviceBlockBaseTyp.Outputs2Remote))
                    {
                        partialParts = block.GetPartialParts();
                    }
                    //
                    bool isAllComplete = true;
                    //
                    for (int i2 = 0; i2 < partialParts; i2++)
                    {
                        string messageP = message;
                        if (partialParts > 1)
                        {
                            // The part number is added to the message only when there is more than
                            // one part, for example Часть 2 из 3.
                            messageP = message + "Часть " + (i2 + 1).ToString() + " из " + partialParts.ToString() + ". ";
                        }
                        //
                        int tryCount = 0;
                        // The retry loop for one part uses the same attempt limit as the other
                        // loops (-1 means unlimited). A stop request also ends it.
                        while (true)
                        {
                            string error = "";
                            //
                            if (tryCount >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                            {
                                _allComplete = false;
                                break;
                            }

                            // A model whose version was not confirmed (probe value other than 1)
                            // gets exactly one attempt. In that attempt no transfer is made, and
                            // the stored probe state decides the error message.
                            if (tryCount > 0 && subModel.DeviceProbeByVersionRequest != 1)
                            {
                                _allComplete = false;
                                break;
                            }
                            
                            if (_thread.IsRun == false)
                            {
                                _allComplete = false;
                                break;
                            }
                            //
                            if (subModel.Addr > 0 && subModel.ConnectTyp == DeviceConnectTyp.Rs232)
                                _device = subModel.GetDeviceConnect(_device);
                            else
                                _device = _model.GetDeviceConnect(_device);
                            //
                            if (_device == null)
                            {
                                // A missing connection counts toward _tryCountConnect, which is
                                // what the block loop checks to stop the whole transfer.
                                _tryCountConnect++;
                                ExecuteThreadStatusUpdate(0, Attributes.ToText((Enum)_model.ConnectTyp) + "...");
                                ExecuteThreadStatusUpdate(-1, _model.GetDeviceConnectNullReason());
                                Thread.Sleep(500);
                            }
                            else
                            {
                                if (_device.IsConnected == false)
                                {
                                    ExecuteThreadStatusUpdate(0, Attributes.ToText((Enum)_device.ConnectTyp) + "...");
                                    _device.Connect(_model.Typ, _model.Serial, _thread.EventInterruptThread);
                                }
                                //
                                if (_device.IsConnected == true)
                                {
                                    // A successful connect resets the run of connection failures
                                    // that blocks the whole transfer.
                                    _tryCountConnect = 0;
                                    isAllComplete = true;

                                    if (isRead == true)
                                    {
                                        #region Чтение конфигурации
                                        ExecuteThreadStatusUpdate(progress, messageP + "Чтение '" + block.Desc + "'...");

                                        if (subModel.DeviceProbeByVersionRequest == 1)
                                        {

                                            // The part index i2 is passed only when the block is
                                            // split; otherwise -1 requests the whole block.
                                            isAllComplete = _device.ReadConfig(subModel.Addr, ref block, (partialParts > 1 ? i2 : -1));
                                        }
                                        else
                                        {
                                            isAllComplete = false;
                                        }
                                        //
                                        #endregion
                                    }
                                    else
                                    {
                                        #region Запись конфигурации
                                        if (isAllComplete == true)
                                        {
                                            ExecuteThreadStatusUpdate(progress, messageP + "Запись '" + block.Desc + "'...");

                                            if (subModel.DeviceProbeByVersionRequest == 1)
                                            {
                                                isAllComplete = _device.WriteConfig(subModel.Addr, block, (partialParts > 1 ? i2 : -1));
                                            }
                                            else
                                            {
                                                isAllComplete = false;
                                            }
                                        }
                                        //
                                        #endregion
                                    }
                                    //
                                    if (isAllComplete == true)
                                    {
                                        #region Результат удачный
                                        //
                                        ExecuteThreadStatusUpdate(-1, "ОК");
                                        // A successful read or write clears IsDirty, so a later
                                        // smart write skips this block until it changes again.
                                        block.IsDirty = false;
                                        //
                                        break;
                                        //
                                        #endregion
                                    }
                                    else
                                    {
                                        #region Результат неудачный
                                        //
                                        if (subModel.Addr != 0 && MsrvCommand.GetText(MsrvCommandResult.DevNoAnswer) == _device.LastError.Message)
                                        {
                                            // A child device that does not answer gets probe value
                                            // 0. Its remaining blocks then fail at once with the
                                            // no-answer message, one attempt each, without any
                                            // further I/O.
                                            subModel.DeviceProbeByVersionRequest = 0;
                                        }
                                        //
                                        if (subModel.DeviceProbeByVersionRequest == 1)
                                        {
                                            error = _device.LastError.Message;
                                            _device.DisconnectIfNotResponding();
                                        }
                                        else if (subModel.DeviceProbeByVersionRequest == 0)
                                        {
                                            error = MsrvCommand.GetText(MsrvCommandResult.DevNoAnswer);
                                        }
                                        else if (subModel.DeviceProbeByVersionRequest == 2)
                                        {
                                            // Probe value 2 is set by UpdateMainVersion when the
                                            // connected type differs from the configured one.
                                            error = "Тип устройства на RS-485 не совпадает с конфигурацией";
                                        }
                                        else
                                        {
                                            error = "Нет информации о версии прибора";
                                        }
                                        //
                                        #endregion
                                    }
                                }
                                else
                                {
                                    #region Результат неудачное соединение
                                    //
                                    _tryCountConnect++;
                                    error = _device.LastError.Message;
                                    //
                                    #endregion
                                }
                                //
                                if (tryCount == 0)
                                {
                                    ExecuteThreadStatusUpdate(-1, error);
                                }
                                //
                                else
                                {
                                    ExecuteThreadStatusUpdate(-1, error + ", попыток: " + (tryCount + 1).ToString());
                                }
                                // The 500 ms pause happens only for confirmed models, so
                                // unconfirmed models fail quickly without waiting.
                                if (subModel.DeviceProbeByVersionRequest == 1)
                                {
                                    //
                                    Thread.Sleep(500);
                                }
                            }
                            //
                            tryCount++;
                        }
                        //
                        if (_allComplete == false || isAllComplete == false)
                        {
                            // A failed part stops the remaining parts of this block. The outer
                            // loop then moves on to the next block.
                            break;
                        }
                    }
                }
            }
            #region Продолжаем рекурсию
            //
            foreach (MirevelDeviceModel sdm in subModel.Devices)
            {
                // Child models are handled after all blocks of the parent, even after failures,
                // because the entry test applies separately at each level.
                RecursiveBlockProcessor(sdm, isRead);
            }
            //
            #endregion
        }
        #endregion
       
        #region Служебные подпрграммы
        //
        private bool UpdateModuleTyp(int adr)
        {
            // Reads the version block of the Siberia module in slot 129 or 130. If the reported
            // type differs from the model's, the module model is replaced. Returns true once the
            // read succeeded, even when the type changed; returns false for other device families
            // or addresses, when no module model exists, or when the attempts run out.
            if (MirevelDevices.IsSiberia(_model.Typ) == false)
                return false;
            //
            if (adr != 129 && adr != 130)
                return false;
            //
            if (_thread.IsRun == false && _allComplete == false)
                return false;
            //
            MirevelDeviceModel module = _model.GetModelByModule(adr);
            // If the main model has no module model for this slot, nothing is read and the probe
            // fails.
            if (module == null)
                return false;
            //
            DeviceBlockBase block = module.Config.BlockVersion;
            string message = MirevelDevices.GetDesc(module.Typ) + ", адрес " + module.Addr + ". ";
            if (module.Addr == 129)
            {
                message = MirevelDevices.GetDesc(module.Typ) + ", слот 1. ";
            }
            else if (module.Addr == 130)
            {
                message = MirevelDevices.GetDesc(module.Typ) + ", слот 2. ";
            }
            //
            bool result = false;
            int tryCount = 0;
            while (true)
            {
                string error = "";
                //
                if (tryCount >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                {
                    _allComplete = false;
                    break;
                }
                //
                if (_thread.IsRun == false)
                {
                    _allComplete = false;
                    break;
                }
                //
                _device = _model.GetDeviceConnect(_device);
                //
                if (_device == null)
                {
                    _tryCountConnect++;
                    ExecuteThreadStatusUpdate(0, Attributes.ToText((Enum)_model.ConnectTyp) + "...");
                    ExecuteThreadStatusUpdate(-1, _model.GetDeviceConnectNullReason());
                    Thread.Sleep(500);
                }
                else
                {
                    if (_device.IsConnected == false)
                    {
                        ExecuteThreadStatusUpdate(0, Attributes.ToText((Enum)_device.ConnectTyp) + "...");
                        _device.Connect(_model.Typ, _model.Serial, _thread.EventInterruptThread);
                    }
                    //
                    if (_device.IsConnected == true)
                    {
                        _tryCountConnect = 0;

                        ExecuteThreadStatusUpdate(0, message + "Чтение '" + block.Desc + "'...");
                        //
                        if (_device.ReadConfig(module.Addr, ref block, -1))
                        {
                            ExecuteThreadStatusUpdate(-1, "ОК");


                            // The version block just read reports the type actually present in the
                            // slot, which is compared with the configured module type.
                            DeviceBlockVersion dbv = block as DeviceBlockVersion;
                            if (dbv.DeviceTyp != module.Typ)
                            {
                                #region Создаем или меняем устройство на шине RS-485

                                // Slot addresses 129 and 130 become module numbers 1 and 2 in
                                // messages.
                                int modAdr = module.Addr - 129 + 1;
                                // A reported type of Sibir_100 is treated as an empty slot, and
                                // the module is replaced by Sibir_Term_Unknown. A listed terminal
                                // type replaces the module with that type. Any other type is
                                // reported as unsupported and also becomes Sibir_Term_Unknown.
                                MirevelDeviceModel sdmRs485 = null;
                                //
                                if (dbv.DeviceTyp == MirevelDeviceTyp.Sibir_100)
                                {
                                    //
                                    if (module.Typ == MirevelDeviceTyp.Sibir_Term_Unknown)
                                        error = "Модуль " + modAdr + " - не подключен";
                                    else
                                        error = "Модуль " + modAdr + " - отключен " + MirevelDevices.GetDesc(module.Typ);
                                    //
                                    sdmRs485 = _model.AddOrReplaceModule(MirevelDeviceTyp.Sibir_Term_Unknown, module.Addr);
                                }
                                else if (dbv.DeviceTyp == MirevelDeviceTyp.Sibir_Term_Wismo218 || dbv.DeviceTyp == MirevelDeviceTyp.Sibir_Term_WM6615 || dbv.DeviceTyp == MirevelDeviceTyp.Sibir_Term_Glonas || dbv.DeviceTyp == MirevelDeviceTyp.Sibir_Term_Flying || dbv.DeviceTyp == MirevelDeviceTyp.Sibir_Term_TR800 || dbv.DeviceTyp == MirevelDeviceTyp.Sibir_Term_SIM300 || dbv.DeviceTyp == MirevelDeviceTyp.Sibir_Term_TM2)
                                {
                                    //
                                    if (module.Typ == MirevelDeviceTyp.Sibir_Term_Unknown)
                                        error = "Модуль " + modAdr + " - подключен " + MirevelDevices.GetDesc(dbv.DeviceTyp);
                                    else
                                        error = "Модуль " + modAdr + " - изменение типа: " + MirevelDevices.GetDesc(module.Typ) + " -> " + MirevelDevices.GetDesc(dbv.DeviceTyp);
                                    //
                                    sdmRs485 = _model.AddOrReplaceModule(dbv.DeviceTyp, module.Addr);
                                }
                                else
                                {
                                    //
                                    if (module.Typ == MirevelDeviceTyp.Sibir_Term_Unknown)
                                        error = "Модуль " + modAdr + " - ошибочное подключение " + MirevelDevices.GetDesc(dbv.DeviceTyp) + " - не поддерживается.";
                                    else
                                        error = "Модуль " + modAdr + " - ошибочное изменение типа: " + MirevelDevices.GetDesc(module.Typ) + " -> " + MirevelDevices.GetDesc(dbv.DeviceTyp) + " - не поддерживается.";
                                    //
                                    sdmRs485 = _model.AddOrReplaceModule(MirevelDeviceTyp.Sibir_Term_Unknown, module.Addr);
                                }
                                //
                                if (sdmRs485 != null)
                                {
                                    // The replacement module takes over the version block just
                                    // read and is marked as confirmed (probe value 1), so
                                    // RecursiveBlockProcessor will transfer its blocks.
                                    sdmRs485.Config.BlockVersion = dbv;
                                    sdmRs485.DeviceProbeByVersionRequest = 1;
                                }
                                //
                                #endregion
                            }
                            //               
                            MirevelDeviceModel md = _model.GetModelByModule(adr);
                            if (md != null)
                            {
                                // The module model is looked up again because AddOrReplaceModule
                                // may have swapped it; the one now in the slot is marked as having
                                // had its version read.
                                md.VersionWasNeverRead = false;
                            }
                            // A module removed, added or changed is reported in the status.
                            if (error != "")
                                ExecuteThreadStatusUpdate(-2, error);
                            //
                            result = true;
                            // The read counts as success even when the module changed. The change
                            // itself is reported with -2 above, so it appears as its own log
                            // entry.
                            break;
                        }
                        //
                        else
                        {
                            error = _device.LastError.Message;
                            _device.DisconnectIfNotResponding();
                        }
                    }
                    else
                    {
                        _tryCountConnect++;
                        error = _device.LastError.Message;
                    }
                    //
                    if (tryCount == 0)
                    {
                        ExecuteThreadStatusUpdate(-1, error);
                    }
                    //
                    else
                    {
                        ExecuteThreadStatusUpdate(-1, error + ", попыток: " + (tryCount + 1).ToString());
                    }
                    //
                    Thread.Sleep(500);
                }
                //
                tryCount++;
            }
            //
            return result;
            //
        }
        #endregion

        #region Служебные подпрграммы
        //
        private bool UpdateMainVersion(MirevelDeviceModel model, bool isRead, bool isUseBlockAssigned)
        {
            // Reads the version block of model and checks it against the configured type. On a
            // match, the version is passed to every block through SetVerDevice and the probe value
            // is set to 1; a mismatch sets it to 2 and fails. It then marks the direct child
            // models as confirmed and returns true. A failed read is retried within the usual
            // attempt limit.
            if (model == null)
                return false;
            //
            bool result = false;
            if (_thread.IsRun == false && _allComplete == false)
                return result;
            //
            string message = MirevelDevices.GetDesc(model.Typ) + ", адрес " + model.Addr + ". ";
            bool isReadVersion = false;
            bool isReadAssigned = false;
            bool isReadReconnect = false;

            // The probe value is -1 while the version is unknown. RecursiveBlockProcessor treats
            // any value other than 1 as unconfirmed.
            model.DeviceProbeByVersionRequest = -1;
            //
            int tryCount = 0;
            while (true)
            {
                string error = "";
                //
                if (tryCount >= Program.Config.DeviceIOAttempts && Program.Config.DeviceIOAttempts != -1)
                {
                    _allComplete = false;
                    break;
                }
                //
                if (_thread.IsRun == false)
                {
                    _allComplete = false;
                    break;
                }
                //
                _device = model.GetDeviceConnect(_device);
                //
                if (_device == null)
                {
                    _tryCountConnect++;
                    ExecuteThreadStatusUpdate(0, Attributes.ToText((Enum)model.ConnectTyp) + "...");
                    ExecuteThreadStatusUpdate(-1, model.GetDeviceConnectNullReason());
                    Thread.Sleep(500);
                }
                else
                {
                    if (_device.IsConnected == false)
                    {
                        ExecuteThreadStatusUpdate(0, Attributes.ToText((Enum)_device.ConnectTyp) + "...");
                        _device.Connect(model.Typ, model.Serial, _thread.EventInterruptThread);
                    }
                    //
                    if (_device.IsConnected == true)
                    {
                        _tryCountConnect = 0;
                        //
                        bool allComplete = true;
                        // For commands with no flagged blocks on the main model, the version read
                        // is skipped and the call counts as done.
                        if (isUseBlockAssigned == true && IsModelHasActiveBlocks(model) == false)
                        {                 
                            isReadVersion = true;
                            isReadAssigned = true;
                            foreach (MirevelDeviceModel sdmtmp in model.Devices)
                                sdmtmp.DeviceProbeByVersionRequest = -1;
                        }
                        //
                        if (allComplete == true && isReadVersion == false)
                        {
                            DeviceBlockBase block = model.Config.BlockVersion;
                            ExecuteThreadStatusUpdate(0, message + "Чтение '" + block.Desc + "'...");
                            // On success, the block variable holds the version block that was
                            // read; its DeviceTyp is compared with the configured type.
                            allComplete = _device.ReadConfig(model.Addr, ref block, -1);
                            //
                            if (allComplete == true)
                            {
                                #region Опрашиваем версию
                                //
                                tryCount = 0;
                                //
                                DeviceBlockVersion deviceBlockVersion = block as DeviceBlockVersion;
                                // On a match, each block receives the hardware and software
                                // version fields through SetVerDevice, and the model is marked as
                                // confirmed.
                                if (deviceBlockVersion.DeviceTyp == model.Typ)
                                {
                                    foreach (DeviceBlockBase dbb in model.Config.Blocks)
                                    {
                                        dbb.SetVerDevice(deviceBlockVersion.Hi, deviceBlockVersion.Lo, deviceBlockVersion.Lit, deviceBlockVersion.HwRev, deviceBlockVersion.SwRev);
                                    }                                    
                                    ExecuteThreadStatusUpdate(-1, "ОК");
                                    model.DeviceProbeByVersionRequest = 1;
                                }
                                else
                                {
                                    // On a type mismatch, the error message names both the
                                    // configured type and the connected one. The loop ends at once
                                    // with no retry, and _allComplete is set to false.
                                    error = "Неправильный тип [" + model.Addr + "] - " + MirevelDevices.GetDesc(model.Typ) + ", подключено " + MirevelDevices.GetDesc(deviceBlockVersion.DeviceTyp);
                                    ExecuteThreadStatusUpdate(-1, error);
                                    model.DeviceProbeByVersionRequest = 2;
                                    allComplete = false;
                                    _allComplete = false;
                                    break;
                                }
                                //
                                isReadVersion = true;
                                //
                                #endregion
                            }
                            else
                            {
                                #region Ошибка опроса версии
                                //            
                                error = _device.LastError.Message;
                                // After a failed version read, LastError becomes the message, the
                                // link may be dropped, and the loop retries after the pause.
                                _device.DisconnectIfNotResponding();
                                //
                                #endregion
                            }
                        }
                        #region Опрашиваем обвязку модуля                                
                        //
                        isReadAssigned = true;
                        // The direct child models are marked as confirmed on each connected pass,
                        // whether or not the version read succeeded in that pass.
                        isReadReconnect = true;
                        foreach (MirevelDeviceModel item in model.Devices)
                            item.DeviceProbeByVersionRequest = 1;
                        //
                        #endregion
                        //
                        if (isReadVersion == true && isReadAssigned == true && isReadReconnect == true)
                        {
                            // The method succeeds only once the version is confirmed. Until then,
                            // each pass reports its error and waits 500 ms before trying again.
                            result = true;
                            break;
                        }
                    }
                    else
                    {
                        _tryCountConnect++;
                        error = _device.LastError.Message;
                    }
                    //
                    if (tryCount == 0)
                    {
                        ExecuteThreadStatusUpdate(-1, error);
                    }
                    //
                    else
                    {
                        ExecuteThreadStatusUpdate(-1, error + ", попыток: " + (tryCount + 1).ToString());
                    }
                    //
                    Thread.Sleep(500);
                }
                //
                tryCount++;
            }
            //
            return result;
            //
        }
        #endregion

        #region Работа со состоянием выполнения опроса устройства
        //
        private void ExecuteThreadStatusUpdate(double progress, string message)
        {
            // Every status from the worker goes through here. RaiseCallbackAsync raises the
            // worker's Callback event, and OnThreadCallback, attached in the constructor, applies
            // the status to the log and to the bound properties.
            _thread.RaiseCallbackAsync(new DeviceBaseStatus(progress, message));
        }
        //
        #endregion
    }
}
