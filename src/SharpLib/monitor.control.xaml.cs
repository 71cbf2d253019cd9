/*
 * Shows a live monitoring view of one device. A background I/O object refreshes the device model,
 * and on each refresh SetModel rebinds the labels so that WPF re-reads many read-only string
 * properties. Each property pulls one value from a diagnostic or configuration block of the
 * current model and formats it. Most of them return an empty string when the model or block is
 * missing and "---" when the block has not been read yet. The device type decides which rows are
 * visible, how inputs are numbered and which SIM or ISP entries are used. Refreshing starts when
 * the control loads while visible and stops when it unloads.
 */
namespace SharpLib
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Логика взаимодействия для MonitorControl.xaml
    /// </summary>
    public partial class MonitorControl : UserControl
    {
        /// <summary>
        /// One CanDiagViewModel per CAN channel, indexed 0 to MirevelDiagBlockCan.CAN_COUNT - 1. It
        /// is the data context of the CAN list view and is refreshed from the model only for
        /// Mirag_DT_02 devices.
        /// </summary>
        private ObservableCollection<CanDiagViewModel> _canDiagViewModelColl;
        /// <summary>
        /// Fourteen CanlogDiagViewModel entries, indices 0 to 13, bound to the canlog list view.
        /// Unlike the CAN list, SetModel refreshes them for every device type.
        /// </summary>
        private ObservableCollection<CanlogDiagViewModel> _canlogDiagViewModelColl;

        /// <summary>
        /// Last IMEI text seen by SetModel. The IMEI text box is rebound only when ModemImei
        /// differs from this value. It starts as an empty string, so the first non-empty IMEI
        /// triggers a rebind.
        /// </summary>
        private string _lastModemImei;
        /// <summary>
        /// Last first-SIM IMSI seen by SetModel, used the same way as _lastModemImei for the first
        /// IMSI text box.
        /// </summary>
        private string _lastSim1Imsi;
        /// <summary>
        /// Last second-SIM IMSI seen by SetModel, used the same way for the second IMSI text box.
        /// </summary>
        private string _lastSim2Imsi;
        /// <summary>
        /// Background I/O object, created once in the constructor in MonitorTab mode. It receives
        /// the model in SetModel, supplies UpdateInfo and drives refreshes through its statistics
        /// callback.
        /// </summary>
        private MirevelBkgndIo _bkgndIo;

        /// <summary>
        /// CLR wrapper for ModelProperty. Assigning a different model instance runs
        /// OnModelPropertyChanged and therefore SetModel.
        /// </summary>
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        /// <summary>
        /// Exposes the background I/O object. It is assigned only in the constructor, so it is set
        /// for the whole life of the control.
        /// </summary>
        public MirevelBkgndIo BkgndIo
        {
            get { return _bkgndIo; }
        }

        /// <summary>
        /// Dependency property behind Model. WPF calls the callback only when the stored value
        /// actually changes, so assigning the same model instance again does not refresh the view.
        /// Periodic refreshes come from the background statistics callback instead.
        /// </summary>
        public static DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(MonitorControl),
            new PropertyMetadata(new PropertyChangedCallback(OnModelPropertyChanged)));

        /// <summary>
        /// Sets up the caches and the background I/O before InitializeComponent, then fills both
        /// list views with fixed-size view-model collections. The labels that depend on Model stay
        /// unbound until SetModel receives a non-null model.
        /// </summary>
        public MonitorControl()
        {
            // Empty strings rather than null, so the first comparisons in SetModel are against a
            // known value.
            _lastModemImei = "";
            _lastSim1Imsi = "";
            _lastSim2Imsi = "";
            _bkgndIo = new MirevelBkgndIo(BkgndIoMode.MonitorTab);
            this.InitializeComponent();

            _canDiagViewModelColl = new ObservableCollection<CanDiagViewModel>();
            // One view model per CAN channel, each given its zero-based index.
            for (var i = 0; i < MirevelDiagBlockCan.CAN_COUNT; ++i)
            {
                _canDiagViewModelColl.Add(new CanDiagViewModel(i));
            }
            // The list views get their own data contexts here. These are separate from the
            // per-label "DataContext = this" assignments in SetModel.
            this.PART_listViewCan.DataContext = _canDiagViewModelColl;

            _canlogDiagViewModelColl = new ObservableCollection<CanlogDiagViewModel>();
            // The canlog list has a fixed count of 14 entries, each built with its zero-based
            // index.
            for (var i = 0; i < 14; ++i)
            {
                _canlogDiagViewModelColl.Add(new CanlogDiagViewModel(i));
            }
            this.PART_listViewCanlog.DataContext = _canlogDiagViewModelColl;
        }

        /// <summary>
        /// Forwards every Model change to SetModel on the control that owns the property. A null
        /// new value also reaches SetModel, which then only clears the background I/O model.
        /// </summary>
        static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel newModel = (MirevelDeviceModel)e.NewValue;
            (sender as MonitorControl).SetModel(newModel);
        }

        /// <summary>
        /// Image sources for the signal-level images, exposed for binding. They come from GuiImages
        /// and do not depend on the model. SetModel rebinds PART_stackPanelLvl so these and
        /// SignalPowerSticks are re-read together.
        /// </summary>
        public System.Windows.Media.ImageSource Lvl020Png { get { return GuiImages.Lvl020.Source; } }
        public System.Windows.Media.ImageSource Lvl040Png { get { return GuiImages.Lvl040.Source; } }
        public System.Windows.Media.ImageSource Lvl060Png { get { return GuiImages.Lvl060.Source; } }
        public System.Windows.Media.ImageSource Lvl080Png { get { return GuiImages.Lvl080.Source; } }
        public System.Windows.Media.ImageSource Lvl100Png { get { return GuiImages.Lvl100.Source; } }

        /// <summary>
        /// Returns "---" when there is no model, no modem block, or the block was never read.
        /// Otherwise Net 0 gives "Основная" (main) and any other Net value gives "Резервная"
        /// (reserve).
        /// </summary>
        public string ActiveNet
        {
            get
            {
                MirevelDiagBlockModem blockModem = GetBlockModem();
                if (blockModem == null) { return "---"; }

                if (blockModem.Net == 0)
                {
                    if (blockModem.IsReadAtLeastOnce) { return "Основная"; }
                    else { return "---"; }
                }
                else
                {
                    if (blockModem.IsReadAtLeastOnce) { return "Резервная"; }
                    else { return "---"; }
                }
            }
        }

        /// <summary>
        /// Provider name taken from the ISP list of the configuration block: net 0 picks Isp[0],
        /// anything else picks Isp[1]. Returns "Не указан" (not specified) when the model, modem
        /// block or configuration block is missing, or the modem block is unread.
        /// </summary>
        public string ProviderName
        {
            get
            {
                MirevelDiagBlockModem blockModem = GetBlockModem();
                if (blockModem == null) { return "Не указан"; }

                MirevelDeviceModel model = this.Model;
                if (model == null) { return "Не указан"; }

                // for mirag3 there is no provider number
                byte net = 1;
                if (model.Typ != MirevelDeviceTyp.Mirag_DT_03)
                {
                    net = blockModem.Net;
                }

                if (net == 0)
                {
                    if ((blockModem.IsReadAtLeastOnce) && (model.Config.BlockMi != null))
                    {
                        return model.Config.BlockMi.Isp[0].Provider;
                    }
                    else { return "Не указан"; }
                }
                else
                {
                    if ((blockModem.IsReadAtLeastOnce) && (model.Config.BlockMi != null))
                    {
                        return model.Config.BlockMi.Isp[1].Provider;
                    }
                    else { return "Не указан"; }
                }
            }
        }

        /// <summary>
        /// Signal quality as text. CSQ 0 becomes "Нет сигнала" (no signal) and 99 becomes "Нет
        /// регистрации" (no registration). Other values are shown as the number itself, for example
        /// 17 gives "17". Returns an empty string when there is no modem block or it was never
        /// read.
        /// </summary>
        public string SignalPower
        {
            get
            {
                MirevelDiagBlockModem blockModem = GetBlockModem();
                if (blockModem == null) { return ""; }

                if (blockModem.IsReadAtLeastOnce)
                {
                    if (blockModem.Csq.ToString() == "0") { return "Нет сигнала"; }
                    else if (blockModem.Csq.ToString() == "99") { return "Нет регистрации"; }
                    else { return blockModem.Csq.ToString(); }
                }
                else { return ""; }
            }
        }

        /// <summary>
        /// Number of signal bars for the level images. CSQ 0 gives 0; then below 5 gives 1, below
        /// 10 gives 2, below 15 gives 3, below 20 gives 4 and below 32 gives 5. Values of 32 and
        /// above, including 99, give 0. For example, Csq 12 fails the tests for 5 and 10, passes
        /// the one for 15 and returns 3. Also 0 with no modem block or before the first read.
        /// </summary>
        public sbyte SignalPowerSticks
        {
            get
            {
                MirevelDiagBlockModem blockModem = GetBlockModem();
                if (blockModem == null) { return 0; }

                if (blockModem.IsReadAtLeastOnce)
                {
                    if (blockModem.Csq == 0) { return 0; }
                    else if (blockModem.Csq < 5) { return 1; }
                    else if (blockModem.Csq < 10) { return 2; }
                    else if (blockModem.Csq < 15) { return 3; }
                    else if (blockModem.Csq < 20) { return 4; }
                    else if (blockModem.Csq < 32) { return 5; }
                    else { return 0; }
                }
                else { return 0; }
            }
        }

        /// <summary>
        /// Balance of the first SIM with two decimals in the current culture, so 123.456 becomes
        /// "123.46". Returns "---" when Detect_1 is zero and "" when there is no model or balance
        /// block. Detect_1 alone decides between the number and "---".
        /// </summary>
        public string NetBalance1
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockBalance == null)) { return ""; }

                if (model.Diag.BlockBalance.Detect_1 != 0)
                {
                    return String.Format("{0:0.00}", model.Diag.BlockBalance.Value_1);
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Same as NetBalance1 but uses Detect_2 and Value_2. For Mirag_DT_03 this is the only
        /// balance row that SetModel leaves visible.
        /// </summary>
        public string NetBalance2
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockBalance == null)) { return ""; }

                if (model.Diag.BlockBalance.Detect_2 != 0)
                {
                    return String.Format("{0:0.00}", model.Diag.BlockBalance.Value_2);
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Modem state converted by Attributes.ToText once the modem block has been read. Returns
        /// "---" before that and "" when there is no block.
        /// </summary>
        public string ModemState
        {
            get 
            { 
                MirevelDiagBlockModem blockModem = GetBlockModem();
                if (blockModem == null) {  return ""; }

                if (blockModem.IsReadAtLeastOnce)
                {
                    return Attributes.ToText(blockModem.State);
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Modem task text, with the same fallbacks as ModemState.
        /// </summary>
        public string ModemTask
        {
            get
            {
                MirevelDiagBlockModem blockModem = GetBlockModem();
                if (blockModem == null) { return ""; }

                if (blockModem.IsReadAtLeastOnce)
                {
                    return Attributes.ToText(blockModem.Task);
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Modem IMEI. Once the block has been read, the getter also copies the IMEI into
        /// model.Imei1, so just reading the property (SetModel reads it twice per refresh) updates
        /// the model. Before the first read it returns the value already stored in model.Imei1.
        /// </summary>
        public string ModemImei
        {
            get
            {
                MirevelDiagBlockModem blockModem = GetBlockModem();
                MirevelDeviceModel model = Model;
                if ((blockModem == null) || (model == null)) { return ""; }

                if (blockModem.IsReadAtLeastOnce)
                {
                    model.Imei1 = blockModem.Imei;
                    return blockModem.Imei;
                }
                else
                {
                    return model.Imei1;
                }
            }
        }

        /// <summary>
        /// Same caching pattern as ModemImei for the first SIM. A read block writes Imsi1 into
        /// model.Imsi1; an unread block returns the stored model.Imsi1.
        /// </summary>
        public string Sim1Imsi
        {
            get
            {
                MirevelDiagBlockModem blockModem = GetBlockModem();
                MirevelDeviceModel model = Model;
                if ((blockModem == null) || (model == null)) { return ""; }

                if (blockModem.IsReadAtLeastOnce)
                {
                    model.Imsi1 = blockModem.Imsi1;
                    return blockModem.Imsi1;
                }
                else
                {
                    return model.Imsi1;
                }
            }
        }

        /// <summary>
        /// IMSI for the second SIM row. For Mirag_DT_03 it uses the block's Imsi1 and stores it in
        /// model.Imsi2; SetModel hides the first IMSI row for that type and relabels the second.
        /// Other types use Imsi2. An unread block returns the stored model.Imsi2.
        /// </summary>
        public string Sim2Imsi
        {
            get
            {
                MirevelDiagBlockModem blockModem = GetBlockModem();
                MirevelDeviceModel model = Model;
                if ((blockModem == null) || (model == null)) { return ""; }

                if (blockModem.IsReadAtLeastOnce)
                {
                    if (model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                    {
                        model.Imsi2 = blockModem.Imsi1;
                        return blockModem.Imsi1;
                    }
                    else
                    {
                        model.Imsi2 = blockModem.Imsi2;
                        return blockModem.Imsi2;
                    }
                }
                else
                {
                    return model.Imsi2;
                }
            }
        }

        /// <summary>
        /// Connection text chosen by StiSrvProto. Values 52, 69 and 70 each have their own label
        /// wording. Within each, StiSrvState 1 reads "Есть" (present) and any other state reads
        /// "Нет" (none). Any other protocol value gives the generic label followed by "---". This
        /// getter does not check IsReadAtLeastOnce.
        /// </summary>
        public string ServerConnect
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockStiSrv == null)) { return ""; }

                if (model.Diag.BlockStiSrv.StiSrvProto == 52)
                {
                    if (model.Diag.BlockStiSrv.StiSrvState == 1)
                    {
                        return "Соединение с сервером: Есть";
                    }
                    else { return "Соединение с сервером: Нет"; }
                }
                else if (model.Diag.BlockStiSrv.StiSrvProto == 69)
                {
                    if (model.Diag.BlockStiSrv.StiSrvState == 1)
                    {
                        return "Соединение с сервером EGTS: Есть";
                    }
                    else { return "Соединение с сервером EGTS: Нет"; }
                }
                else if (model.Diag.BlockStiSrv.StiSrvProto == 70)
                {
                    if (model.Diag.BlockStiSrv.StiSrvState == 1)
                    {
                        return "Соединение с сервером Wialon: Есть";
                    }
                    else { return "Соединение с сервером Wialon: Нет"; }
                }
                else { return "Соединение с сервером: ---"; }
            }
        }

        /// <summary>
        /// Navigation state text via Attributes.ToText after the first read of the navigation
        /// block; "---" before that.
        /// </summary>
        public string NaviState
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockNavigate == null)) { return ""; }

                if (model.Diag.BlockNavigate.IsReadAtLeastOnce)
                {
                    return Attributes.ToText(model.Diag.BlockNavigate.State);
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Latitude in decimal degrees with six decimals. Lat.X divided by 10000 is treated as
        /// degrees times 100 plus minutes. For example, X = 55451234 gives 5545.1234: whole degrees
        /// 55, minutes 45.1234, result 55 + 45.1234 / 60 = 55.752057.
        /// </summary>
        public string NaviLat
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockNavigate == null)) { return ""; }

                if (model.Diag.BlockNavigate.IsReadAtLeastOnce)
                {
                    double lat = model.Diag.BlockNavigate.Lat.X / 10000.0;
                    // The int cast truncates toward zero, so a negative input keeps both parts
                    // negative. For example, -5545.1234 gives -55 degrees and -45.1234 minutes,
                    // which is -55.752057.
                    int lat_deg = (int)(lat / 100.0);
                    double lat_d = lat_deg + (lat - (double)lat_deg * 100.0) / 60.0;
                    // ToString("F6") follows the current culture and may produce a comma. The
                    // Replace keeps a dot as the decimal separator.
                    return lat_d.ToString("F6").Replace(',', '.');
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Longitude, with the same conversion as NaviLat applied to Lon.X. For example, 3737.0000
        /// after the division gives 37 + 37 / 60 = 37.616667.
        /// </summary>
        public string NaviLon
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockNavigate == null)) { return ""; }

                if (model.Diag.BlockNavigate.IsReadAtLeastOnce)
                {
                    double lon = model.Diag.BlockNavigate.Lon.X / 10000.0;
                    int lon_deg = (int)(lon / 100.0);
                    double lon_d = lon_deg + (lon - (double)lon_deg * 100.0) / 60.0;
                    return lon_d.ToString("F6").Replace(',', '.');
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Altitude is shown only when the device type and firmware version allow it. Otherwise,
        /// and before the first read, the result is "---". Without a version block it is never
        /// shown for any type.
        /// </summary>
        public string NaviHeight
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockNavigate == null)) { return ""; }

                bool viewConsiderHeight = false;
                if (model.Config.BlockVersion != null)
                {
                    // Mirag_DT_01 shows altitude when the version is unknown or is 1.5.3 or later.
                    // A known version 1.5.2 is below 1.5.3, so it gives "---".
                    if (model.Typ == MirevelDeviceTyp.Mirag_DT_01)
                    {
                        // ver >= 1.5.3
                        if ((model.Config.BlockVersion.IsVerKnown() == false) ||
                            (model.Config.BlockVersion.IsVerBelow(1, 5, 3) == false))
                        {
                            viewConsiderHeight = true;
                        }
                    }
                    // Mirag_DT_02 uses 0.0.2 as its threshold, with the same rule for an unknown
                    // version.
                    if (model.Typ == MirevelDeviceTyp.Mirag_DT_02)
                    {
                        // ver >= 0.0.2
                        if ((model.Config.BlockVersion.IsVerKnown() == false) ||
                            (model.Config.BlockVersion.IsVerBelow(0, 0, 2) == false))
                        {
                            viewConsiderHeight = true;
                        }
                    }
                    // Mirag_DT_03 always shows altitude when a version block exists. Types not
                    // listed here never do.
                    if (model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                    {
                        viewConsiderHeight = true;
                    }
                }

                if ((model.Diag.BlockNavigate.IsReadAtLeastOnce) && viewConsiderHeight)
                {
                    return model.Diag.BlockNavigate.HeightOverTheSea.ToString();
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Satellite count as a plain number after the first read.
        /// </summary>
        public string NaviSatCount
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockNavigate == null)) { return ""; }

                if (model.Diag.BlockNavigate.IsReadAtLeastOnce)
                {
                    return model.Diag.BlockNavigate.SatCount.ToString();
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Motion state converted through Attributes.ToText.
        /// </summary>
        public string NaviMotion
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockNavigate == null)) { return ""; }

                if (model.Diag.BlockNavigate.IsReadAtLeastOnce)
                {
                    return Attributes.ToText(model.Diag.BlockNavigate.Motion);
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// The int cast truncates the speed, so 12.9 shows as "12".
        /// </summary>
        public string NaviSpeed
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockNavigate == null)) { return ""; }

                if (model.Diag.BlockNavigate.IsReadAtLeastOnce)
                {
                    return ((int)model.Diag.BlockNavigate.Speed).ToString();
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// The course is truncated the same way, so 359.7 shows as "359".
        /// </summary>
        public string NaviCourse
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockNavigate == null)) { return ""; }

                if (model.Diag.BlockNavigate.IsReadAtLeastOnce)
                {
                    return ((int)model.Diag.BlockNavigate.Course).ToString();
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// A nonzero Valid flag gives "Да" (yes) and zero gives "Нет" (no).
        /// </summary>
        public string NaviValid
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockNavigate == null)) { return ""; }

                if (model.Diag.BlockNavigate.IsReadAtLeastOnce)
                {
                    if (model.Diag.BlockNavigate.Valid != 0) { return "Да"; }
                    else { return "Нет"; }
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Device time converted to DateTime and formatted with the current culture's default
        /// pattern.
        /// </summary>
        public string NaviDateTime
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockNavigate == null)) { return ""; }

                if (model.Diag.BlockNavigate.IsReadAtLeastOnce)
                {
                    return model.Diag.BlockNavigate.Datetime.ToDateTime().ToString();
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Guard tactic read from the configuration, not the diagnostics. SlaveMode is cast to
        /// SibirMasterTactic2 and converted to text. There is no read check; the result is empty
        /// only when the configuration RCD block is missing.
        /// </summary>
        public string GuardTactic
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Config.BlockRcd == null)) { return ""; }

                return Attributes.ToText(((SibirMasterTactic2)model.Config.BlockRcd.SlaveMode));
            }
        }

        /// <summary>
        /// Current guard mode from the diagnostic RCD block.
        /// </summary>
        public string GuardRegime
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockRcd == null)) { return ""; }

                if (model.Diag.BlockRcd.IsReadAtLeastOnce)
                {
                    return Attributes.ToText(model.Diag.BlockRcd.Mode);
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// AlarmShl 255 shows "---", 0 shows "Норма" (normal), 2 shows "Неверное состояние"
        /// (invalid state) and any other value shows "Тревога" (alarm).
        /// </summary>
        public string GuardAlarmShl
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockRcd == null)) { return ""; }

                if (model.Diag.BlockRcd.IsReadAtLeastOnce)
                {
                    if (model.Diag.BlockRcd.AlarmShl != 255)
                    {
                        if (model.Diag.BlockRcd.AlarmShl == 0) { return "Норма"; }
                        else if (model.Diag.BlockRcd.AlarmShl == 2) { return "Неверное состояние"; }
                        else { return "Тревога"; }
                    }
                    else { return "---"; }
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// AlarmButton 255 shows "---", 0 shows normal and anything else shows alarm. There is no
        /// separate invalid-state value here. GuardAlarmSlave and GuardAlarmTow follow the same
        /// rule.
        /// </summary>
        public string GuardAlarmButton
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockRcd == null)) { return ""; }

                if (model.Diag.BlockRcd.IsReadAtLeastOnce)
                {
                    if (model.Diag.BlockRcd.AlarmButton != 255)
                    {
                        if (model.Diag.BlockRcd.AlarmButton == 0) { return "Норма"; }
                        else { return "Тревога"; }
                    }
                    else { return "---"; }
                }
                else { return "---"; }
            }
        }

        public string GuardAlarmSlave
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockRcd == null)) { return ""; }

                if (model.Diag.BlockRcd.IsReadAtLeastOnce)
                {
                    if (model.Diag.BlockRcd.AlarmSlave != 255)
                    {
                        if (model.Diag.BlockRcd.AlarmSlave == 0) { return "Норма"; }
                        else { return "Тревога"; }
                    }
                    else { return "---"; }
                }
                else { return "---"; }
            }
        }

        public string GuardAlarmTow
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockRcd == null)) { return ""; }

                if (model.Diag.BlockRcd.IsReadAtLeastOnce)
                {
                    if (model.Diag.BlockRcd.AlarmTow != 255)
                    {
                        if (model.Diag.BlockRcd.AlarmTow == 0) { return "Норма"; }
                        else { return "Тревога"; }
                    }
                    else { return "---"; }
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Tamper state text. SetModel shows and rebinds this row only for Mirag_DT_02 and
        /// Mirag_DT_03.
        /// </summary>
        public string GuardTamper
        {
            get
            {
                MirevelDeviceModel model = Model;
                if ((model == null) || (model.Diag.BlockTamper == null)) { return ""; }

                if (model.Diag.BlockTamper.IsReadAtLeastOnce)
                {
                    return Attributes.ToText(Model.Diag.BlockTamper.State);
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Main supply voltage with one decimal and a volt unit, so 12.46 gives "12.5 В".
        /// </summary>
        public string PowerPrimary
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockPower == null)) { return ""; }

                if (model.Diag.BlockPower.IsReadAtLeastOnce)
                {
                    return String.Format("{0:0.0} В", model.Diag.BlockPower.Bp.U);
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Battery voltage from Bat.U, in the same format as PowerPrimary.
        /// </summary>
        public string PowerSecondary
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockPower == null)) { return ""; }

                if (model.Diag.BlockPower.IsReadAtLeastOnce)
                {
                    return String.Format("{0:0.0} В", model.Diag.BlockPower.Bat.U);
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Termo1 to Termo4 pass one-based indices, which GetTermo maps to sensor slots 0 to 3.
        /// </summary>
        public string Termo1
        {
            get
            {
                return GetTermo(1);
            }
        }
        public string Termo2
        {
            get
            {
                return GetTermo(2);
            }
        }
        public string Termo3
        {
            get
            {
                return GetTermo(3);
            }
        }
        public string Termo4
        {
            get
            {
                return GetTermo(4);
            }
        }

        /// <summary>
        /// Inputs 1 to 10 come in tactic/value pairs. The index passed is the screen row; GetInTact
        /// and GetInVal remap it to the device's input array according to the device type.
        /// </summary>
        public string InTactic1
        {
            get
            {
                return GetInTact(1);
            }
        }
        public string InValue1
        {
            get
            {
                return GetInVal(1);
            }
        }
        public string InTactic2
        {
            get
            {
                return GetInTact(2);
            }
        }
        public string InValue2
        {
            get
            {
                return GetInVal(2);
            }
        }
        public string InTactic3
        {
            get
            {
                return GetInTact(3);
            }
        }
        public string InValue3
        {
            get
            {
                return GetInVal(3);
            }
        }
        public string InTactic4
        {
            get
            {
                return GetInTact(4);
            }
        }
        public string InValue4
        {
            get
            {
                return GetInVal(4);
            }
        }
        public string InTactic5
        {
            get
            {
                return GetInTact(5);
            }
        }
        public string InValue5
        {
            get
            {
                return GetInVal(5);
            }
        }
        public string InTactic6
        {
            get
            {
                return GetInTact(6);
            }
        }
        public string InValue6
        {
            get
            {
                return GetInVal(6);
            }
        }
        public string InTactic7
        {
            get
            {
                return GetInTact(7);
            }
        }
        public string InValue7
        {
            get
            {
                return GetInVal(7);
            }
        }
        public string InTactic8
        {
            get
            {
                return GetInTact(8);
            }
        }
        public string InValue8
        {
            get
            {
                return GetInVal(8);
            }
        }
        public string InTactic9
        {
            get
            {
                return GetInTact(9);
            }
        }
        public string InValue9
        {
            get
            {
                return GetInVal(9);
            }
        }
        public string InTactic10
        {
            get
            {
                return GetInTact(10);
            }
        }
        public string InValue10
        {
            get
            {
                return GetInVal(10);
            }
        }

        /// <summary>
        /// Outputs use the one-based index directly, without any remapping by type.
        /// </summary>
        public string OutTactic1
        {
            get
            {
                return GetOutTact(1);
            }
        }
        public string OutValue1
        {
            get
            {
                return GetOutVal(1);
            }
        }
        public string OutTactic2
        {
            get
            {
                return GetOutTact(2);
            }
        }
        public string OutValue2
        {
            get
            {
                return GetOutVal(2);
            }
        }

        /// <summary>
        /// Level sensor rows 1 to 4. Only row 1 is visible for types other than Mirag_DT_02 and
        /// Mirag_DT_03.
        /// </summary>
        public string Lls1
        {
            get
            {
                return GetLls(1);
            }
        }
        public string Lls2
        {
            get
            {
                return GetLls(2);
            }
        }
        public string Lls3
        {
            get
            {
                return GetLls(3);
            }
        }
        public string Lls4
        {
            get
            {
                return GetLls(4);
            }
        }

        /// <summary>
        /// Shows "Не поддерживается" (not supported) when IsBtExist is anything other than 1;
        /// otherwise shows the Bluetooth task text.
        /// </summary>
        public string BtState
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockDiagBluetooth == null)) { return ""; }

                if (model.Diag.BlockDiagBluetooth.IsReadAtLeastOnce)
                {
                    if (model.Diag.BlockDiagBluetooth.IsBtExist == 1)
                    {
                        return Attributes.ToText(model.Diag.BlockDiagBluetooth.Task);
                    }
                    else { return "Не поддерживается"; }
                }
                else { return "---"; }
            }
        }
        /// <summary>
        /// Looks at entry 0 of the Bt array. If it is open with a valid address, the HeadSet
        /// profile is shown through GetBt; otherwise the HandsFree profile is. Returns "---" when
        /// the block is unread or has no Bluetooth.
        /// </summary>
        public string BtHeadSet
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockDiagBluetooth == null)) { return ""; }

                if ((model.Diag.BlockDiagBluetooth.IsReadAtLeastOnce) && (model.Diag.BlockDiagBluetooth.IsBtExist == 1))
                {
                    MirevelDiagBluetooth pht = model.Diag.BlockDiagBluetooth.Bt[0];
                    if ((pht.State == DiagBtConnState.BtOpen) && (pht.Adr.IsValid()))
                    {
                        return GetBt(DiagBtProfile.HeadSet);
                    }
                    else { return GetBt(DiagBtProfile.HandsFree); }
                }
                else { return "---"; }
            }
        }
        /// <summary>
        /// Serial-port profile text. GetBt does all the checks for this row.
        /// </summary>
        public string BtSerialPort
        {
            get
            {
                return GetBt(DiagBtProfile.SerialPort);
            }
        }

        /// <summary>
        /// Passes through the status text of the background I/O object, or "" if the field is null.
        /// </summary>
        public string UpdateInfo
        {
            get 
            {
                if (_bkgndIo != null)
                { 
                    return _bkgndIo.UpdateInfo; 
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// CAN bus speed in kbit/s, taken as BaudrateCan divided by 1000. For example, 500000 gives
        /// "500 Кбит/с".
        /// </summary>
        public string CanSpeed
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if ((model == null) || (model.Diag.BlockDiagCan == null)) { return ""; }

                if (model.Diag.BlockDiagCan.IsReadAtLeastOnce)
                {
                    return (model.Diag.BlockDiagCan.BaudrateCan / 1000).ToString() + " Кбит/с";
                }
                else { return "---"; }
            }
        }

        /// <summary>
        /// Refreshes the whole view for the given model. Each bound element gets its DataContext
        /// set to null and then back to this. Assigning the same object again would not count as a
        /// change, so the null step is what makes WPF re-evaluate the bindings and re-read the
        /// getters above. Visibility and label texts are adjusted by device type on every call.
        /// </summary>
        void SetModel(MirevelDeviceModel model)
        {
            // The background I/O always receives the model first, even when it is null. A null
            // model then leaves the UI as it was.
            _bkgndIo.ModelBkIo = model;

            // set model only if create visual control
            if (model != null)
            {
                this.PART_labelActiveNet.DataContext = null;
                this.PART_labelActiveNet.DataContext = this;

                this.PART_imageProviderName.DataContext = null;
                this.PART_imageProviderName.DataContext = this;

                this.PART_stackPanelLvl.DataContext = null;
                this.PART_stackPanelLvl.DataContext = this;

                this.PART_labelSignalPower.DataContext = null;
                this.PART_labelSignalPower.DataContext = this;

                // Mirag_DT_03 relabels the balance rows as chip and card, and hides the first
                // balance row so only NetBalance2 is shown. Other types show both rows.
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    this.PART_labelBalanceSim1.Content = "Баланс SIM-чипа:";
                    this.PART_labelBalanceSim2.Content = "Баланс SIM-карты:";
                    this.PART_labelBalanceSim1.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelNetBalance1.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.PART_labelBalanceSim1.Content = "Баланс SIM 1:";
                    this.PART_labelBalanceSim2.Content = "Баланс SIM 2:";
                    this.PART_labelBalanceSim1.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelNetBalance1.Visibility = System.Windows.Visibility.Visible;
                }

                this.PART_labelNetBalance1.DataContext = null;
                this.PART_labelNetBalance1.DataContext = this;

                this.PART_labelNetBalance2.DataContext = null;
                this.PART_labelNetBalance2.DataContext = this;

                this.PART_labelModemState.DataContext = null;
                this.PART_labelModemState.DataContext = this;

                this.PART_labelModemTask.DataContext = null;
                this.PART_labelModemTask.DataContext = this;

                // ModemImei is read twice here, and each read also writes into model.Imei1. The
                // rebind happens only when the text changed, so the IMEI text box is left
                // untouched on refreshes where the IMEI stays the same.
                if (_lastModemImei != this.ModemImei)
                {
                    _lastModemImei = this.ModemImei;
                    this.PART_textBoxModemImei.DataContext = null;
                    this.PART_textBoxModemImei.DataContext = this;
                }

                // The IMSI rows follow the same relabel-and-hide scheme as the balance rows. For
                // Mirag_DT_03, Sim2Imsi supplies the chip IMSI.
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    this.PART_labelSim1Imsi.Content = "IMSI SIM-чипа:";
                    this.PART_labelSim2Imsi.Content = "IMSI SIM-карты:";
                    this.PART_labelSim1Imsi.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_textBoxSim1Imsi.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.PART_labelSim1Imsi.Content = "SIM 1 IMSI:";
                    this.PART_labelSim2Imsi.Content = "SIM 2 IMSI:";
                    this.PART_labelSim1Imsi.Visibility = System.Windows.Visibility.Visible;
                    this.PART_textBoxSim1Imsi.Visibility = System.Windows.Visibility.Visible;
                }

                // Same change-only rebinding as the IMEI, for the first SIM text box. The cache is
                // updated even while that row is collapsed.
                if (_lastSim1Imsi != this.Sim1Imsi)
                {
                    _lastSim1Imsi = this.Sim1Imsi;
                    this.PART_textBoxSim1Imsi.DataContext = null;
                    this.PART_textBoxSim1Imsi.DataContext = this;
                }

                // Change-only rebinding for the second SIM text box, comparing against Sim2Imsi as
                // it resolves for the current device type.
                if (_lastSim2Imsi != this.Sim2Imsi)
                {
                    _lastSim2Imsi = this.Sim2Imsi;
                    this.PART_textBoxSim2Imsi.DataContext = null;
                    this.PART_textBoxSim2Imsi.DataContext = this;
                }

                this.PART_labelServerConnect.DataContext = null;
                this.PART_labelServerConnect.DataContext = this;

                this.PART_labelNaviState.DataContext = null;
                this.PART_labelNaviState.DataContext = this;

                this.PART_labelNaviLat.DataContext = null;
                this.PART_labelNaviLat.DataContext = this;

                this.PART_labelNaviLon.DataContext = null;
                this.PART_labelNaviLon.DataContext = this;

                this.PART_labelNaviHeight.DataContext = null;
                this.PART_labelNaviHeight.DataContext = this;

                this.PART_labelNaviSatCount.DataContext = null;
                this.PART_labelNaviSatCount.DataContext = this;

                this.PART_labelNaviMotion.DataContext = null;
                this.PART_labelNaviMotion.DataContext = this;

                this.PART_labelNaviSpeed.DataContext = null;
                this.PART_labelNaviSpeed.DataContext = this;

                this.PART_labelNaviCourse.DataContext = null;
                this.PART_labelNaviCourse.DataContext = this;

                this.PART_labelNaviValid.DataContext = null;
                this.PART_labelNaviValid.DataContext = this;

                this.PART_labelNaviDateTime.DataContext = null;
                this.PART_labelNaviDateTime.DataContext = this;

                this.PART_labelGuardTactic.DataContext = null;
                this.PART_labelGuardTactic.DataContext = this;

                this.PART_labelGuardRegime.DataContext = null;
                this.PART_labelGuardRegime.DataContext = this;

                this.PART_labelGuardAlarmShl.DataContext = null;
                this.PART_labelGuardAlarmShl.DataContext = this;

                this.PART_labelGuardAlarmButton.DataContext = null;
                this.PART_labelGuardAlarmButton.DataContext = this;

                this.PART_labelGuardAlarmSlave.DataContext = null;
                this.PART_labelGuardAlarmSlave.DataContext = this;

                this.PART_labelGuardAlarmTow.DataContext = null;
                this.PART_labelGuardAlarmTow.DataContext = this;


                // The tamper row exists only for Mirag_DT_02 and Mirag_DT_03. For other types it
                // is collapsed and not rebound.
                if ((model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (model.Typ == MirevelDeviceTyp.Mirag_DT_03))
                {
                    this.PART_labelGuardTamperName.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelGuardTamper.Visibility = System.Windows.Visibility.Visible;

                    this.PART_labelGuardTamper.DataContext = null;
                    this.PART_labelGuardTamper.DataContext = this;
                }
                else
                {
                    this.PART_labelGuardTamperName.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelGuardTamper.Visibility = System.Windows.Visibility.Collapsed;
                }

                this.PART_labelPowerPrimary.DataContext = null;
                this.PART_labelPowerPrimary.DataContext = this;

                this.PART_labelPowerSecondary.DataContext = null;
                this.PART_labelPowerSecondary.DataContext = this;

                this.PART_labelTermo1.DataContext = null;
                this.PART_labelTermo1.DataContext = this;

                this.PART_labelTermo2.DataContext = null;
                this.PART_labelTermo2.DataContext = this;

                this.PART_labelTermo3.DataContext = null;
                this.PART_labelTermo3.DataContext = this;

                this.PART_labelTermo4.DataContext = null;
                this.PART_labelTermo4.DataContext = this;

                this.PART_labelInTactic1.DataContext = null;
                this.PART_labelInTactic1.DataContext = this;
                this.PART_labelInValue1.DataContext = null;
                this.PART_labelInValue1.DataContext = this;

                this.PART_labelInTactic2.DataContext = null;
                this.PART_labelInTactic2.DataContext = this;
                this.PART_labelInValue2.DataContext = null;
                this.PART_labelInValue2.DataContext = this;

                this.PART_labelInTactic3.DataContext = null;
                this.PART_labelInTactic3.DataContext = this;
                this.PART_labelInValue3.DataContext = null;
                this.PART_labelInValue3.DataContext = this;

                // For Mirag_DT_02 and Mirag_DT_03, rows 4 and 5 are collapsed and not rebound. The
                // remaining rows are remapped in GetInTact and GetInVal.
                if ((model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (model.Typ == MirevelDeviceTyp.Mirag_DT_03))
                {
                    this.PART_labelInTactic4.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelInValue4.Visibility = System.Windows.Visibility.Collapsed;

                    this.PART_labelInTactic5.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelInValue5.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.PART_labelInTactic4.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelInValue4.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelInTactic4.DataContext = null;
                    this.PART_labelInTactic4.DataContext = this;
                    this.PART_labelInValue4.DataContext = null;
                    this.PART_labelInValue4.DataContext = this;

                    this.PART_labelInTactic5.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelInValue5.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelInTactic5.DataContext = null;
                    this.PART_labelInTactic5.DataContext = this;
                    this.PART_labelInValue5.DataContext = null;
                    this.PART_labelInValue5.DataContext = this;
                }

                this.PART_labelInTactic6.DataContext = null;
                this.PART_labelInTactic6.DataContext = this;
                this.PART_labelInValue6.DataContext = null;
                this.PART_labelInValue6.DataContext = this;

                this.PART_labelInTactic7.DataContext = null;
                this.PART_labelInTactic7.DataContext = this;
                this.PART_labelInValue7.DataContext = null;
                this.PART_labelInValue7.DataContext = this;

                this.PART_labelInTactic8.DataContext = null;
                this.PART_labelInTactic8.DataContext = this;
                this.PART_labelInValue8.DataContext = null;
                this.PART_labelInValue8.DataContext = this;

                // Rows 9 and 10 get the same treatment as rows 4 and 5. This leaves rows 1–3 and
                // 6–8, which map to device inputs 0–5 for these two types.
                if ((model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (model.Typ == MirevelDeviceTyp.Mirag_DT_03))
                {
                    this.PART_labelInTactic9.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelInValue9.Visibility = System.Windows.Visibility.Collapsed;

                    this.PART_labelInTactic10.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelInValue10.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.PART_labelInTactic9.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelInValue9.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelInTactic9.DataContext = null;
                    this.PART_labelInTactic9.DataContext = this;
                    this.PART_labelInValue9.DataContext = null;
                    this.PART_labelInValue9.DataContext = this;

                    this.PART_labelInTactic10.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelInValue10.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelInTactic10.DataContext = null;
                    this.PART_labelInTactic10.DataContext = this;
                    this.PART_labelInValue10.DataContext = null;
                    this.PART_labelInValue10.DataContext = this;
                }

                this.PART_labelOutTactic1.DataContext = null;
                this.PART_labelOutTactic1.DataContext = this;
                this.PART_labelOutValue1.DataContext = null;
                this.PART_labelOutValue1.DataContext = this;

                this.PART_labelOutTactic2.DataContext = null;
                this.PART_labelOutTactic2.DataContext = this;
                this.PART_labelOutValue2.DataContext = null;
                this.PART_labelOutValue2.DataContext = this;

                this.PART_labelLls1.DataContext = null;
                this.PART_labelLls1.DataContext = this;

                // Level sensor rows 2 to 4, together with their name labels, appear only for
                // Mirag_DT_02 and Mirag_DT_03.
                if ((model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (model.Typ == MirevelDeviceTyp.Mirag_DT_03))
                {
                    this.PART_labelLlsName2.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelLls2.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelLlsName3.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelLls3.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelLlsName4.Visibility = System.Windows.Visibility.Visible;
                    this.PART_labelLls4.Visibility = System.Windows.Visibility.Visible;

                    this.PART_labelLls2.DataContext = null;
                    this.PART_labelLls2.DataContext = this;

                    this.PART_labelLls3.DataContext = null;
                    this.PART_labelLls3.DataContext = this;

                    this.PART_labelLls4.DataContext = null;
                    this.PART_labelLls4.DataContext = this;
                }
                else
                {
                    this.PART_labelLlsName2.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelLls2.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelLlsName3.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelLls3.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelLlsName4.Visibility = System.Windows.Visibility.Collapsed;
                    this.PART_labelLls4.Visibility = System.Windows.Visibility.Collapsed;
                }

                // The Bluetooth group is shown and rebound only for Mirag_DT_02.
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_02)
                {
                    PART_groupBoxBluetooth.Visibility = System.Windows.Visibility.Visible;
                    PART_labelBtState.DataContext = null;
                    PART_labelBtState.DataContext = this;

                    PART_labelBtHeadSet.DataContext = null;
                    PART_labelBtHeadSet.DataContext = this;

                    PART_labelBtSerialPort.DataContext = null;
                    PART_labelBtSerialPort.DataContext = this;

                }
                else
                {
                    PART_groupBoxBluetooth.Visibility = System.Windows.Visibility.Collapsed;
                }

                // The CAN group, its speed label and the CAN channel view models are refreshed
                // only for Mirag_DT_02. The canlog view models are updated for every type,
                // including in the else branch.
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_02)
                {
                    PART_groupBoxCan.Visibility = System.Windows.Visibility.Visible;

                    this.PART_labelCanSpeed.DataContext = null;
                    this.PART_labelCanSpeed.DataContext = this;

                    foreach (var pht in _canDiagViewModelColl)
                    {
                        pht.ApplyViewModel(model);
                    }
                    foreach (var pht in _canlogDiagViewModelColl)
                    {
                        pht.ApplyViewModel(model);
                    }

                }
                else
                {
                    PART_groupBoxCan.Visibility = System.Windows.Visibility.Collapsed;

                    foreach (var pht in _canlogDiagViewModelColl)
                    {
                        pht.ApplyViewModel(model);
                    }
                }

                // The update-info label is rebound on every call, regardless of device type.
                this.PART_labelUpdateInfo.DataContext = null;
                this.PART_labelUpdateInfo.DataContext = this;
            }
        }

        /// <summary>
        /// Returns the modem block of the current model, or null when no model is set. Every
        /// modem-related getter starts here, and only BlockModem1 is used.
        /// </summary>
        private MirevelDiagBlockModem GetBlockModem()
        {
            MirevelDiagBlockModem res = null;

            MirevelDeviceModel model = this.Model;
            if (model != null)
            {
                res = model.Diag.BlockModem1;
            }

            return res;
        }

        /// <summary>
        /// i is one-based (1 to 4) and indexes Items[i - 1]. A zero ROM gives "Нет датчика" (no
        /// sensor), a zero Present flag gives "Не определено" (undefined), and otherwise the
        /// temperature is shown with one decimal, so 21.46 becomes "21.5 °C".
        /// </summary>
        private string GetTermo(int i)
        {
            MirevelDeviceModel model = this.Model;
            if ((model == null) || (model.Diag.BlockExDs18 == null)) { return ""; }

            if (model.Diag.BlockExDs18.IsReadAtLeastOnce)
            {
                int j = i - 1;
                if (model.Diag.BlockExDs18.Items[j].Rom.Value64 != 0LU)
                {
                    if (model.Diag.BlockExDs18.Items[j].Present != 0)
                    {
                        return String.Format("{0:0.0} °C", model.Diag.BlockExDs18.Items[j].Tmp);
                    }
                    else { return "Не определено"; }
                }
                else { return "Нет датчика"; }
            }
            else
            {
                return "---";
            }
        }

        /// <summary>
        /// Builds "N. tactic" for input row i. For most types, rows 1–5 and 6–10 are both numbered
        /// 1–5 (row 7 shows "2.") and read Ins[i - 1]. For Mirag_DT_02 and Mirag_DT_03, rows above
        /// 3 shift by 2: row 6 shows "1." and reads Ins[3], row 8 shows "3." and reads Ins[5].
        /// </summary>
        private string GetInTact(int i)
        {
            MirevelDeviceModel model = this.Model;
            int ii = (i <= 5) ? i : i - 5;
            // When there is no model or input block, only the default two-groups-of-five numbering
            // is used, so row 8 shows "3.".
            if ((model == null) || (model.Diag.BlockIns == null)) { return ii.ToString() + "."; }

            int add = 0;
            if ((model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (model.Typ == MirevelDeviceTyp.Mirag_DT_03))
            {
                if (i > 3)
                {
                    add = 2;
                }
                // For i above 3 this yields i - 5. Rows 4 and 5 would get -1 and 0, but SetModel
                // hides those rows for these types.
                ii = (i <= 3) ? i : (i - 3 - add);
            }

            if (model.Diag.BlockIns.IsReadAtLeastOnce)
            {
                // The index is i - 1 - add, where add is 0 for rows 1 to 3 and for all other
                // device types.
                return ii.ToString() + ". " + Attributes.ToText(model.Diag.BlockIns.Ins[i - 1 - add].Tactic);
            }
            else
            {
                return ii.ToString() + ". ---";
            }
        }
        /// <summary>
        /// Uses the same index mapping as GetInTact and shows the value with one decimal, so 3.14
        /// becomes "3.1".
        /// </summary>
        private string GetInVal(int i)
        {
            MirevelDeviceModel model = this.Model;
            if ((model == null) || (model.Diag.BlockIns == null)) { return ""; }

            int add = 0;
            if ((model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (model.Typ == MirevelDeviceTyp.Mirag_DT_03))
            {
                if (i > 3)
                {
                    add = 2;
                }
            }

            if (model.Diag.BlockIns.IsReadAtLeastOnce)
            {
                return String.Format("{0:0.0}", model.Diag.BlockIns.Ins[i - 1 - add].Value);
            }
            else
            {
                return "---";
            }
        }
        /// <summary>
        /// Builds "N. tactic" for the one-based output i from Outputs[i - 1].
        /// </summary>
        private string GetOutTact(int i)
        {
            MirevelDeviceModel model = this.Model;
            if ((model == null) || (model.Diag.BlockOutputs == null)) { return i.ToString() + "."; }

            if (model.Diag.BlockOutputs.IsReadAtLeastOnce)
            {
                return i.ToString() + ". " + Attributes.ToText(model.Diag.BlockOutputs.Outputs[i - 1].Tactic);
            }
            else
            {
                return i.ToString() + ". ---";
            }
        }
        /// <summary>
        /// State 1 gives "Вкл." (on); any other state gives "Выкл." (off).
        /// </summary>
        private string GetOutVal(int i)
        {
            MirevelDeviceModel model = this.Model;
            if ((model == null) || (model.Diag.BlockOutputs == null)) { return ""; }

            if (model.Diag.BlockOutputs.IsReadAtLeastOnce)
            {
                if (model.Diag.BlockOutputs.Outputs[i - 1].State != 1) { return "Выкл."; }
                else { return "Вкл."; }
            }
            else
            {
                return "---";
            }
        }

        /// <summary>
        /// Combines the level and temperature of level sensor i (one-based). A valid level alone
        /// gives "45.3"; both give "45.3, 21.0 °C"; temperature alone gives "---, 21.0 °C"; neither
        /// gives "---".
        /// </summary>
        private string GetLls(int i)
        {
            MirevelDeviceModel model = this.Model;
            if ((model == null) || (model.Diag.BlockLls == null)) { return ""; }

            if (model.Diag.BlockLls.IsReadAtLeastOnce)
            {
                int ii = i - 1;
                string res = "---";
                if (model.Diag.BlockLls.Lls[ii].LevelValid != 0)
                {
                    res = String.Format("{0:0.0}", model.Diag.BlockLls.Lls[ii].LevelValue);
                }
                if (model.Diag.BlockLls.Lls[ii].TempValid != 0)
                {
                    res = res + ", " + String.Format("{0:0.0} °C", model.Diag.BlockLls.Lls[ii].TempValue);
                }
                return res;
            }
            else { return "---"; }
        }

        /// <summary>
        /// Picks the Bt entry at (int)profile. The text defaults to the connection state. When the
        /// entry is open with a valid address, the address replaces it, with " (HandsFree)" or "
        /// (HeadSet)" appended for those profiles. Other profiles show the bare address.
        /// </summary>
        private string GetBt(DiagBtProfile profile)
        {
            MirevelDeviceModel model = this.Model;
            if ((model == null) || (model.Diag.BlockDiagBluetooth == null)) { return ""; }

            if ((model.Diag.BlockDiagBluetooth.IsReadAtLeastOnce) && (model.Diag.BlockDiagBluetooth.IsBtExist == 1))
            {
                MirevelDiagBluetooth hp = model.Diag.BlockDiagBluetooth.Bt[(int)profile];

                string res = Attributes.ToText(hp.State);
                if ((hp.State == DiagBtConnState.BtOpen) && (hp.Adr.IsValid()))
                {
                    res = hp.Adr.ToString();
                    if (profile == DiagBtProfile.HandsFree)
                    {
                        res = res + " (HandsFree)";
                    }
                    if (profile == DiagBtProfile.HeadSet)
                    {
                        res = res + " (HeadSet)";
                    }
                }
                return res;
            }
            else { return "---"; }
        }

        /// <summary>
        /// Statistics callback from the background I/O. It reruns SetModel with the current Model
        /// so every label re-reads the latest values.
        /// </summary>
        void _bkgndIo_CallbackUpdateStatistics(DeviceBaseOperation oper)
        {
            this.SetModel(Model);
        }
        /// <summary>
        /// Subscribes and starts refreshing only when no refresh is running, so repeated calls do
        /// not add duplicate handlers.
        /// </summary>
        public void BkgndIoStart()
        {
            if (_bkgndIo.IsRefreshInProgress == false)
            {
                // The handler is attached before the cycle starts, so a callback raised right
                // after start already reaches it.
                _bkgndIo.CallbackUpdateStatistics += new MirevelMirevelBkgndIoHandler(_bkgndIo_CallbackUpdateStatistics);
                _bkgndIo.RefreshCycleStart();
            }
        }
        /// <summary>
        /// Mirror of BkgndIoStart; it acts only while a refresh is in progress.
        /// </summary>
        public void BkgndIoStop()
        {
            if (_bkgndIo.IsRefreshInProgress)
            {
                // A new delegate for the same method and instance compares equal, so this -=
                // removes the handler added in BkgndIoStart.
                _bkgndIo.CallbackUpdateStatistics -= new MirevelMirevelBkgndIoHandler(_bkgndIo_CallbackUpdateStatistics);
                _bkgndIo.RefreshCycleStop();
            }
        }

        /// <summary>
        /// Starts refreshing only if the control is visible at load time. A control loaded while
        /// hidden does not refresh until something calls BkgndIoStart.
        /// </summary>
        private void monitorControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.BkgndIoStart();
            }
        }

        /// <summary>
        /// Unloading always requests a stop. BkgndIoStop ignores the call when nothing is running.
        /// </summary>
        private void monitorControl_Unloaded(object sender, RoutedEventArgs e)
        {
            BkgndIoStop();
        }
    }
}
