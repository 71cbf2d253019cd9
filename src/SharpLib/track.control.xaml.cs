/*
 * Edits the tracking settings in a device model's configuration and plots the send-interval curve
 * those settings produce. Assigning the Model dependency property runs OnModelPropertyChanged,
 * which calls Refresh: it detaches the named controls, adjusts which fields are shown for the
 * configuration block and device type present, derives the two mode flags, rebinds the controls to
 * this instance and redraws the chart. Each bound getter reads from BlockSibTrack when it exists,
 * otherwise from BlockSibTrack2, and each setter writes to every non-null block and sets that
 * block's IsDirty. The properties here raise no change notifications, so the code forces bindings
 * to re-read by setting DataContext to null and back to this.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SharpLib.Charting;


namespace SharpLib
{
    /// <summary>
    /// Interaction logic for TrackControl.xaml
    /// </summary>
    public partial class TrackControl : UserControl
    {
        /// <summary>
        /// Registered once in the static constructor, so its change callback is wired before any
        /// instance exists.
        /// </summary>
        public static DependencyProperty ModelProperty;
        
        /// <summary>
        /// Number of samples plotted; at a step of 0.4 per sample the curve covers speeds 0 to
        /// 199.6.
        /// </summary>
        private const int POINTS_AMOUNT = 500;
        
        /// <summary>
        /// Point buffers created once in the constructor and overwritten in place by every
        /// GraphRedraw call.
        /// </summary>
        private LineDataSource _data_1 = null;

        #region Control Logic

        /// <summary>
        /// Registers Model with OnModelPropertyChanged so that every new value assigned through the
        /// dependency property system reaches Refresh.
        /// </summary>
        static TrackControl()
        {
            // The metadata gives no default value, so Model starts as null and every getter below
            // falls back to its empty result until a model is assigned.
            ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel),
                typeof(TrackControl), new PropertyMetadata(new PropertyChangedCallback(OnModelPropertyChanged)));
        }

        /// <summary>
        /// Builds the fixed choice lists before InitializeComponent; the controls get no
        /// DataContext from this class until a non-null Model is assigned and Refresh runs.
        /// </summary>
        public TrackControl()
        {
            // Allocated with POINTS_AMOUNT, the same count the redraw loop writes, so indices 0 to
            // 499 are filled each time.
            _data_1 = new LineDataSource(POINTS_AMOUNT);
            // Speed mode is the preselected choice until Refresh derives the flags from a loaded
            // configuration.
            _trModeSpeed = true;
            _trModeFixed = false;

            // Построение данных для выбора интервала записи
            this.AngleItems = new List<string>() { "5", "10", "15", "20", "25", "30", "35", "40" };

            // Построение данных для выбора фиксированного интервала
            this.FixedTimeItems = new List<string>();
            // One entry per enum member, in enum order, using the same ToText strings that
            // FixedTimeItemSelected compares against.
            foreach (SibFixedTime mytype in Enum.GetValues(typeof(SibFixedTime)))
            {
                // The text built here must equal what the FixedTimeItemSelected getter returns for
                // the combo box to show a selection.
                this.FixedTimeItems.Add(mytype.ToText());
            }

            // Построение данных для выбора интервала отправки неподвижного устройства
            TimeStopItems = new List<string>();
            // Filled the same way, and matched by text in TimeStopItemSelected.
            foreach (SibTimeStop mytype in Enum.GetValues(typeof(SibTimeStop)))
            {
                TimeStopItems.Add(mytype.ToText());
            }

            // Построение данных для выбора длительности включенного зажигания для начала записи
            // для трекеров 02 03
            _timeStartItems = new List<string>() { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "15", "20", "30" };

            // Построение данных для выбора длительности включенного зажигания для начала записи
            // для трекеров 24x
            _timeStartItems2 = new List<string>() { "3", "4", "5", "6", "7", "8", "9", "10", "15", "20", "30" };

            //Построение данных для выбора порога скорости начала записи для трекеров 02 03
            _startSpeedItems = new List<string>() { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "12", "15", "30" };

            //Построение данных для выбора порога скорости начала записи для трекеров 24x
            _startSpeedItems2 = new List<string>() { "2", "3", "4", "5", "6", "7", "8", "9", "10", "12", "15", "30" };

            // Построение данных для выбора порога PDOP начала записи
            PdopItems = new List<string>() { "1,0", "1,5","2,0", "2,5", "3,0", "3,5", "4,0", "4,5"
                ,"5,0", "6,0", "7,0", "8,0","9,0", "10,0", "11,0", "12,0","13,0", "14,0", "15,0", "50,0" };

            // Построение данных для выбора порога HDOP начала записи
            HdopItems = new List<string>() { "1,0", "1,5", "2,0", "2,5", "3,0", "3,5", "4,0", "4,5"
                ,"5,0", "6,0", "7,0", "8,0","9,0", "10,0", "11,0", "12,0","13,0", "14,0", "15,0", "50,0" };

            // Runs after all lists exist, so the named PART_ controls and chart1 are only created
            // at this point.
            InitializeComponent();
        }

        /// <summary>
        /// Static callback required by PropertyMetadata; it recovers the instance from sender and
        /// passes the new value on, which may be null when the model is cleared.
        /// </summary>
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A null new value is allowed and makes Refresh leave the controls detached.
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as TrackControl).SetModel(model);
        }

        /// <summary>
        /// Thin forwarder, so every model change goes through the single Refresh path.
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            Refresh(model);
        }

        /// <summary>
        /// The order matters: controls are detached first, visibility and flags are set, and only
        /// then is this reattached, so every binding re-reads values that already reflect the new
        /// model.
        /// </summary>
        private void Refresh(MirevelDeviceModel model)
        {
            // Detaching first means a null model leaves the controls empty instead of showing the
            // previous device's values.
            this.SetUIDataContext(null);
            if (model == null)
                return;
            // BlockSibTrack takes precedence; if neither block exists, _trModeFixed keeps its
            // previous value and the sleep and wake-up fields keep their previous visibility.
            if (model.Config.BlockSibTrack != null)
            {
                // Режим трекера: фиксированный интервал
                this._trModeFixed = (model.Config.BlockSibTrack.Mode == SibTrackMode.Fixed);
                // The sleep and wake-up fields are hidden here because ModemSleep and ModemWakeUp
                // read and write only BlockSibTrack2.
                PART_labelTimeSleep.Visibility = Visibility.Collapsed;
                PART_textBoxTimeSleep.Visibility = Visibility.Collapsed;
                PART_labelTimeWakeUp.Visibility = Visibility.Collapsed;
                PART_textBoxWakeUp.Visibility = Visibility.Collapsed;
            }
            else if (model.Config.BlockSibTrack2 != null)
            {
                // Режим трекера: фиксированный интервал
                this._trModeFixed = (model.Config.BlockSibTrack2.Mode == SibTrackMode.Fixed);
                // Shown only for BlockSibTrack2, the one block that ModemSleep and ModemWakeUp
                // use.
                PART_labelTimeSleep.Visibility = Visibility.Visible;
                PART_textBoxTimeSleep.Visibility = Visibility.Visible;
                PART_labelTimeWakeUp.Visibility = Visibility.Visible;
                PART_textBoxWakeUp.Visibility = Visibility.Visible;
            }

            // Управление видимостью фильтров для определенных типов трекеров
            if (model.Typ == MirevelDeviceTyp.Mirag_DT_01 || model.Typ == MirevelDeviceTyp.Mirag_DT_02 || model.Typ == MirevelDeviceTyp.Mirag_DT_03)
            {
                // PDOP and HDOP choices are hidden for the DT_01, DT_02 and DT_03 types, although
                // their properties still read and write the values.
                PART_labelPdop.Visibility = Visibility.Collapsed;
                PART_comboBoxPdop.Visibility = Visibility.Collapsed;
                PART_labelHdop.Visibility = Visibility.Collapsed;
                PART_comboBoxHdop.Visibility = Visibility.Collapsed;
            }
            else
            {
                PART_labelPdop.Visibility = Visibility.Visible;
                PART_comboBoxPdop.Visibility = Visibility.Visible;
                PART_labelHdop.Visibility = Visibility.Visible;
                PART_comboBoxHdop.Visibility = Visibility.Visible;
            }

            // Keeps the two radio-button flags opposite, for example a Fixed mode yields fixed
            // true and speed false.
            this._trModeSpeed = !_trModeFixed;

            // Reattaching makes each binding read its property again, including TimeStartItems and
            // StartSpeedItems, which pick their list by block.
            this.SetUIDataContext(this);
            // Drawn last so the curve uses the factors of the model just loaded.
            this.GraphRedraw();
        }

        /// <summary>
        /// Sets DataContext on each listed editable control; calling it with null and then this
        /// forces all of them to re-read their bound properties.
        /// </summary>
        private void SetUIDataContext(object context)
        {
            PART_comboBoxAngle.DataContext = context;
            PART_comboBoxFixedTime.DataContext = context;
            PART_radioButtonModeFixed.DataContext = context;
            PART_radioButtonModeSpeed.DataContext = context;
            PART_textBoxFormula.DataContext = context;
            PART_labelFactorA.DataContext = context;
            PART_sliderFactorA.DataContext = context;
            PART_labelFactorB.DataContext = context;
            PART_sliderFactorB.DataContext = context;
            PART_checkBoxUsePowerSaving.DataContext = context;
            PART_comboBoxTimeStop.DataContext = context;
            PART_comboBoxTimeStart.DataContext = context;
            PART_comboBoxStartSpeed.DataContext = context;
            PART_comboBoxPdop.DataContext = context;
            PART_comboBoxHdop.DataContext = context;
            PART_textBoxTimeSleep.DataContext = context;
            PART_textBoxWakeUp.DataContext = context;
        }

        /// <summary>
        /// Samples TIME = A + B/(SPEED + 2) over POINTS_AMOUNT speeds and replaces the chart
        /// contents with one line series.
        /// </summary>
        private void GraphRedraw()
        {
            // Reads the dependency property directly, so it is a no-op until a model is set.
            var t = Model;
            if (t == null)
                return;


            // The factors stay zero when no block exists, giving a flat line at 0.
            double fa = 0.0;
            double fb = 0.0;

            // Unlike the getters, the second assignment wins here, so when both blocks exist the
            // curve uses BlockSibTrack2's factors.
            if (t.Config.BlockSibTrack != null)
            {
                fa = t.Config.BlockSibTrack.FactorA;
                fb = t.Config.BlockSibTrack.FactorB;
            }
            if (t.Config.BlockSibTrack2 != null)
            {
                fa = t.Config.BlockSibTrack2.FactorA;
                fb = t.Config.BlockSibTrack2.FactorB;
            }

            // Example with A = 10 and B = 100: i = 0 gives X = 0 and Y = 10 + 100/2 = 60; i = 499
            // gives X = 199.6 and Y = 10 + 100/201.6, about 10.5.
            for (int i = 0; i < POINTS_AMOUNT; i++)
            {
                _data_1.X[i] = 0.4 * i;
                // The +2 keeps the divisor at least 2, since X never goes below zero.
                _data_1.Y[i] = fa + fb / (_data_1.X[i] + 2);
            }
            
            // Clearing first keeps one series on the chart, as a new one is added on every redraw.
            chart1.Clear();
            var series = new LineSeries();
            series.LineBrush = new SolidColorBrush(Color.FromRgb(0x98, 0x44, 0x77));
            series.LineThickness = 2.0;
            series.Title = "интервал";
            series.DataSource = _data_1.Source;
            chart1.AddSeries(series);

            // Rect takes x, y, width and height, so the view spans X from -5 to 210 and Y from -5
            // to 135, wider than the 0 to 199.6 sample range.
            chart1.Viewport.Visible = new Rect(-5, -5, 215, 140);
        }

        #endregion

        #region Binding Properties

        /// <summary>
        /// Backing flags for the two mode radio buttons; Refresh and the two mode setters keep them
        /// opposite.
        /// </summary>
        private bool _trModeSpeed;
        private bool _trModeFixed;

        /// <summary>
        /// CLR wrapper over ModelProperty; setting it goes through SetValue and so triggers the
        /// change callback and Refresh.
        /// </summary>
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public List<string> AngleItems { get; set; }

        /// <summary>
        /// Shows the stored angle as a number so it matches entries of AngleItems such as "15".
        /// </summary>
        public string AngleItemSelected
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return "";
                if (t.Config.BlockSibTrack != null)
                    return t.Config.BlockSibTrack.Angle.ToString();
                if (t.Config.BlockSibTrack2 != null)
                    return t.Config.BlockSibTrack2.Angle.ToString();
                return "";
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                // A null value is ignored, leaving the stored configuration as it was.
                if (t == null || value == null)
                    return;
                if (t.Config.BlockSibTrack != null)
                {
                    // ToByteEx converts the chosen text; the result goes to each block that
                    // exists, and IsDirty marks that block as changed.
                    t.Config.BlockSibTrack.Angle = value.ToByteEx();
                    t.Config.BlockSibTrack.IsDirty = true;
                }
                if (t.Config.BlockSibTrack2 != null)
                {
                    t.Config.BlockSibTrack2.Angle = value.ToByteEx();
                    t.Config.BlockSibTrack2.IsDirty = true;
                }
            }
        }

        public List<string> FixedTimeItems { get; set; }

        /// <summary>
        /// Converts between the stored ushort and the enum's ToText string shown in FixedTimeItems.
        /// </summary>
        public string FixedTimeItemSelected
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return "";
                // The raw field is cast to the enum, so the text matches only when the stored
                // number equals a member's value.
                if (t.Config.BlockSibTrack != null)
                    return ((SibFixedTime)t.Config.BlockSibTrack.FixedTime).ToText();
                if (t.Config.BlockSibTrack2 != null)
                    return ((SibFixedTime)t.Config.BlockSibTrack2.FixedTime).ToText();
                return "";
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null || value == null)
                    return;
                // Linear search for the member whose text matches; text that matches no member
                // leaves the configuration untouched.
                foreach (SibFixedTime mytype in Enum.GetValues(typeof(SibFixedTime)))
                {
                    if (value == mytype.ToText())
                    {
                        if (t.Config.BlockSibTrack != null)
                        {
                            // Stores the member's numeric value, the inverse of the cast in the
                            // getter.
                            t.Config.BlockSibTrack.FixedTime = (ushort)mytype;
                            t.Config.BlockSibTrack.IsDirty = true;
                        }
                        if (t.Config.BlockSibTrack2 != null)
                        {
                            t.Config.BlockSibTrack2.FixedTime = (ushort)mytype;
                            t.Config.BlockSibTrack2.IsDirty = true;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Bound to the fixed-mode radio button; only a true value changes the model.
        /// </summary>
        public bool TrackModeFixed
        {
            get { return this._trModeFixed; }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return;
                // A false value is only stored; the mode in the configuration changes when the
                // other radio button's setter receives true.
                this._trModeFixed = value;
                if (_trModeFixed)
                {
                    // Clearing the opposite flag and rebinding every control makes the speed radio
                    // button read false.
                    this._trModeSpeed = false;
                    this.SetUIDataContext(null);
                    this.SetUIDataContext(this);
                    if (t.Config.BlockSibTrack != null)
                    {
                        t.Config.BlockSibTrack.Mode = SibTrackMode.Fixed;
                        t.Config.BlockSibTrack.IsDirty = true;
                    }
                    if (t.Config.BlockSibTrack2 != null)
                    {
                        t.Config.BlockSibTrack2.Mode = SibTrackMode.Fixed;
                        t.Config.BlockSibTrack2.IsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of TrackModeFixed for the speed radio button, writing SibTrackMode.Speed when set
        /// true.
        /// </summary>
        public bool TrackModeSpeed
        {
            get { return this._trModeSpeed; }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return;
                this._trModeSpeed = value;
                if (_trModeSpeed)
                {
                    this._trModeFixed = false;
                    this.SetUIDataContext(null);
                    this.SetUIDataContext(this);
                    if (t.Config.BlockSibTrack != null)
                    {
                        t.Config.BlockSibTrack.Mode = SibTrackMode.Speed;
                        t.Config.BlockSibTrack.IsDirty = true;
                    }
                    if (t.Config.BlockSibTrack2 != null)
                    {
                        t.Config.BlockSibTrack2.Mode = SibTrackMode.Speed;
                        t.Config.BlockSibTrack2.IsDirty = true;
                    }
                }
            }
        }
        

        /// <summary>
        /// Builds the text for the formula box from the same factors the chart plots, for example A
        /// = 10 and B = 100 give "TIME = 10 + 100/(SPEED + 2)".
        /// </summary>
        public string Formula
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return "";

                if (t.Config.BlockSibTrack != null)
                    return "TIME = " + t.Config.BlockSibTrack.FactorA + " + " + t.Config.BlockSibTrack.FactorB + "/(SPEED + 2)";

                if (t.Config.BlockSibTrack2 != null)
                    return "TIME = " + t.Config.BlockSibTrack2.FactorA + " + " + t.Config.BlockSibTrack2.FactorB + "/(SPEED + 2)";

                return "";
            }
            // Input is discarded, so the text always follows the factors and is refreshed when
            // FactorA or FactorB rebinds the box.
            set { }
        }

        /// <summary>
        /// Returns 1 when there is no model or no block; the value comes from the block's FactorA
        /// otherwise.
        /// </summary>
        public int FactorA
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return 1;
                if (t.Config.BlockSibTrack != null)
                    return t.Config.BlockSibTrack.FactorA;
                if (t.Config.BlockSibTrack2 != null)
                    return t.Config.BlockSibTrack2.FactorA;
                return 1;
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return;
                if (t.Config.BlockSibTrack != null)
                {
                    // The cast keeps only the low 8 bits in C#'s default unchecked context, so 300
                    // would be stored as 44.
                    t.Config.BlockSibTrack.FactorA = (byte)value;
                    t.Config.BlockSibTrack.IsDirty = true;
                }
                if (t.Config.BlockSibTrack2 != null)
                {
                    t.Config.BlockSibTrack2.FactorA = (byte)value;
                    t.Config.BlockSibTrack2.IsDirty = true;
                }
                // Only the formula text box and the slider's label are rebound here. Rebinding
                // everything would reassign the slider while it is being dragged.
                PART_textBoxFormula.DataContext = null;
                PART_textBoxFormula.DataContext = this;
                PART_labelFactorA.DataContext = null;
                PART_labelFactorA.DataContext = this;
                // Redraws right away so the curve follows the slider while it moves.
                this.GraphRedraw();
            }
        }

        /// <summary>
        /// Same pattern as FactorA: fallback 1, byte storage, and a rebind of only the formula box
        /// and this slider's label.
        /// </summary>
        public int FactorB
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return 1;
                if (t.Config.BlockSibTrack != null)
                    return t.Config.BlockSibTrack.FactorB;
                if (t.Config.BlockSibTrack2 != null)
                    return t.Config.BlockSibTrack2.FactorB;
                return 1;
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return;
                if (t.Config.BlockSibTrack != null)
                {
                    t.Config.BlockSibTrack.FactorB = (byte)value;
                    t.Config.BlockSibTrack.IsDirty = true;
                }
                if (t.Config.BlockSibTrack2 != null)
                {
                    t.Config.BlockSibTrack2.FactorB = (byte)value;
                    t.Config.BlockSibTrack2.IsDirty = true;
                }
                PART_textBoxFormula.DataContext = null;
                PART_textBoxFormula.DataContext = this;
                PART_labelFactorB.DataContext = null;
                PART_labelFactorB.DataContext = this;
                // Redraws with the new B so the chart and formula text stay in step.
                this.GraphRedraw();
            }
        }

        /// <summary>
        /// Exposes the block's IsAdaptiveMode flag to the power-saving check box.
        /// </summary>
        public bool IsUsePowerSaving
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return false;
                if (t.Config.BlockSibTrack != null)
                {
                    return t.Config.BlockSibTrack.IsAdaptiveMode;
                }
                if (t.Config.BlockSibTrack2 != null)
                {
                    return t.Config.BlockSibTrack2.IsAdaptiveMode;
                }
                return false;
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return;
                if (t.Config.BlockSibTrack != null)
                {
                    t.Config.BlockSibTrack.IsAdaptiveMode = value;
                    t.Config.BlockSibTrack.IsDirty = true;
                }
                if (t.Config.BlockSibTrack2 != null)
                {
                    t.Config.BlockSibTrack2.IsAdaptiveMode = value;
                    t.Config.BlockSibTrack2.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Chooses between two Russian help texts by device type, not by block: one for DT_01,
        /// DT_02 and DT_03, the other for all remaining types.
        /// </summary>
        public string IsUsePowerSavingTooltip
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return "";
                if (t.Typ == MirevelDeviceTyp.Mirag_DT_01 || t.Typ == MirevelDeviceTyp.Mirag_DT_02 || t.Typ == MirevelDeviceTyp.Mirag_DT_03)
                    return "Отключение модема во время длительных стоянок с выключенным зажиганием";
                return "При установленном флаге происходит увеличение времени отправки координат при отключенном зажигании и отсутствии движения";
            }
        }

        /// <summary>
        /// Collapsed unless the block in use reports IsAdaptiveModeSupported, and also when there
        /// is no model or no block.
        /// </summary>
        public Visibility IsUsePowerSavingVisible
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return Visibility.Collapsed;
                if (t.Config.BlockSibTrack != null)
                {
                    if (t.Config.BlockSibTrack.IsAdaptiveModeSupported == false)
                        return Visibility.Collapsed;
                    else
                        return Visibility.Visible;
                }
                if (t.Config.BlockSibTrack2 != null)
                {
                    if (t.Config.BlockSibTrack2.IsAdaptiveModeSupported == false)
                        return Visibility.Collapsed;
                    else
                        return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public List<string> TimeStopItems { get; set; }

        /// <summary>
        /// Works like FixedTimeItemSelected but for the SibTimeStop values and the TimeStop field.
        /// </summary>
        public string TimeStopItemSelected
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return "";
                if (t.Config.BlockSibTrack != null)
                    return ((SibTimeStop)t.Config.BlockSibTrack.TimeStop).ToText();
                if (t.Config.BlockSibTrack2 != null)
                    return ((SibTimeStop)t.Config.BlockSibTrack2.TimeStop).ToText();
                return "";
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null || value == null)
                    return;
                // Unmatched text leaves the configuration unchanged, as in FixedTimeItemSelected.
                foreach (SibTimeStop mytype in Enum.GetValues(typeof(SibTimeStop)))
                {
                    if (value == mytype.ToText())
                    {
                        if (t.Config.BlockSibTrack != null)
                        {
                            t.Config.BlockSibTrack.TimeStop = (ushort)mytype;
                            t.Config.BlockSibTrack.IsDirty = true;
                        }
                        if (t.Config.BlockSibTrack2 != null)
                        {
                            t.Config.BlockSibTrack2.TimeStop = (ushort)mytype;
                            t.Config.BlockSibTrack2.IsDirty = true;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Two choice lists built in the constructor; TimeStartItems returns one of them depending
        /// on which block is present.
        /// </summary>
        private List<string> _timeStartItems;
        private List<string> _timeStartItems2;

        /// <summary>
        /// Picks the second list only when BlockSibTrack2 exists, including when both blocks exist,
        /// while TimeStartItemSelected reads BlockSibTrack first in that case.
        /// </summary>
        public List<string> TimeStartItems {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t != null && t.Config.BlockSibTrack2 != null)
                    return _timeStartItems2;
                else
                    return _timeStartItems;
            }
        }

        /// <summary>
        /// The stored ushort is shown as a plain number so it matches entries such as "10".
        /// </summary>
        public string TimeStartItemSelected
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return "";
                if (t.Config.BlockSibTrack != null)
                    return t.Config.BlockSibTrack.TimeStart.ToString();
                if (t.Config.BlockSibTrack2 != null)
                    return t.Config.BlockSibTrack2.TimeStart.ToString();
                return "";
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null || value == null)
                    return;
                if (t.Config.BlockSibTrack != null)
                {
                    // Converted with ToUInt16Ex, the width of the TimeStart field.
                    t.Config.BlockSibTrack.TimeStart = value.ToUInt16Ex();
                    t.Config.BlockSibTrack.IsDirty = true;
                }
                if (t.Config.BlockSibTrack2 != null)
                {
                    t.Config.BlockSibTrack2.TimeStart = value.ToUInt16Ex();
                    t.Config.BlockSibTrack2.IsDirty = true;
                }
            }
        }

        private List<string> _startSpeedItems;
        private List<string> _startSpeedItems2;

        /// <summary>
        /// Chooses between the two speed lists with the same BlockSibTrack2 test as TimeStartItems.
        /// </summary>
        public List<string> StartSpeedItems {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t != null && t.Config.BlockSibTrack2 != null)
                    return _startSpeedItems2;
                else
                    return _startSpeedItems;
            }
        }

        /// <summary>
        /// The stored byte is shown as a plain number matching the StartSpeedItems entries.
        /// </summary>
        public string StartSpeedItemSelected
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return "";
                if (t.Config.BlockSibTrack != null)
                    return t.Config.BlockSibTrack.SpeedStart.ToString();
                if (t.Config.BlockSibTrack2 != null)
                    return t.Config.BlockSibTrack2.SpeedStart.ToString();
                return "";
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null || value == null)
                    return;
                if (t.Config.BlockSibTrack != null)
                {
                    t.Config.BlockSibTrack.SpeedStart = value.ToByteEx();
                    t.Config.BlockSibTrack.IsDirty = true;
                }
                if (t.Config.BlockSibTrack2 != null)
                {
                    t.Config.BlockSibTrack2.SpeedStart = value.ToByteEx();
                    t.Config.BlockSibTrack2.IsDirty = true;
                }
            }
        }

        public List<string> PdopItems { get; set; }

        /// <summary>
        /// The getter formats to one decimal and swaps a point for a comma, so 2.5 becomes "2,5"
        /// and 50 becomes "50,0", matching the PdopItems text.
        /// </summary>
        public string PdopItemSelected
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return "";
                // ToString("F1") uses the current culture; the Replace makes a point-decimal
                // result match the comma list too.
                if (t.Config.BlockSibTrack != null)
                    return t.Config.BlockSibTrack.PDOPStart.ToString("F1").Replace(".", ",");
                if (t.Config.BlockSibTrack2 != null)
                    return t.Config.BlockSibTrack2.PDOPStart.ToString("F1").Replace(".", ",");
                return "";
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null || value == null)
                    return;
                if (t.Config.BlockSibTrack != null)
                {
                    // ToFloatEx turns the chosen comma text back into the float field.
                    t.Config.BlockSibTrack.PDOPStart = value.ToFloatEx();
                    t.Config.BlockSibTrack.IsDirty = true;
                }
                if (t.Config.BlockSibTrack2 != null)
                {
                    t.Config.BlockSibTrack2.PDOPStart = value.ToFloatEx();
                    t.Config.BlockSibTrack2.IsDirty = true;
                }
            }
        }

        public List<string> HdopItems { get; set; }

        /// <summary>
        /// Same formatting and conversion as PdopItemSelected, applied to HDOPStart.
        /// </summary>
        public string HdopItemSelected
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t == null)
                    return "";
                if (t.Config.BlockSibTrack != null)
                    return t.Config.BlockSibTrack.HDOPStart.ToString("F1").Replace(".", ",");
                if (t.Config.BlockSibTrack2 != null)
                    return t.Config.BlockSibTrack2.HDOPStart.ToString("F1").Replace(".", ",");
                return "";
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null || value == null)
                    return;
                if (t.Config.BlockSibTrack != null)
                {
                    t.Config.BlockSibTrack.HDOPStart = value.ToFloatEx();
                    t.Config.BlockSibTrack.IsDirty = true;
                }
                if (t.Config.BlockSibTrack2 != null)
                {
                    t.Config.BlockSibTrack2.HDOPStart = value.ToFloatEx();
                    t.Config.BlockSibTrack2.IsDirty = true;
                }
            }
        }


        /// <summary>
        /// Shown and stored only for BlockSibTrack2; with only BlockSibTrack it reads as empty and
        /// ignores input, matching the fields Refresh hides.
        /// </summary>
        public string ModemSleep
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t != null && t.Config.BlockSibTrack2 != null)
                    return t.Config.BlockSibTrack2.TimeSleep.ToString();
                return "";
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null || value == null)
                    return;
                if (t.Config.BlockSibTrack2 != null)
                {
                    // ToByteEx converts the typed text into the byte field.
                    t.Config.BlockSibTrack2.TimeSleep = value.ToByteEx();
                    t.Config.BlockSibTrack2.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as ModemSleep for the TimeWakeup field.
        /// </summary>
        public string ModemWakeUp
        {
            get
            {
                MirevelDeviceModel t = this.Model;
                if (t != null && t.Config.BlockSibTrack2 != null)
                    return t.Config.BlockSibTrack2.TimeWakeup.ToString();
                return "";
            }
            set
            {
                MirevelDeviceModel t = this.Model;
                if (t == null || value == null)
                    return;
                if (t.Config.BlockSibTrack2 != null)
                {
                    t.Config.BlockSibTrack2.TimeWakeup = value.ToByteEx();
                    t.Config.BlockSibTrack2.IsDirty = true;
                }
            }
        }
        #endregion
    }
}
