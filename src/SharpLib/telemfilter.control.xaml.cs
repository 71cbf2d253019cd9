/*
 * Edits the settings of one telemetry channel of a device model, and the reference voltage of one
 * input. The channel settings are the calibration table, averaging level, time, delta and level
 * filters, and the event filter. TelemChannel and InIndex pick the channel and the input, with -1
 * meaning unused. Every property reads and writes straight into blocks of Model's Config behind
 * null checks and index ranges, and each write sets the touched block's IsDirty. None of these
 * properties raises change notification, so bindings refresh only when Model is assigned and
 * SetModel resets DataContext.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;


namespace SharpLib
{
    public partial class TelemFilterControl : UserControl
    {
        /// <summary>
        /// Copy of the Model dependency property value, kept for the accessors and updated only
        /// through SetModel.
        /// </summary>
        MirevelDeviceModel _model;
        int _chMax = DeviceBlockSibTelem2Channels.CHANNELS_COUNT; //таким разрешено работать с фильтром телеметрии

        #region Properties

        /// <summary>
        /// Registered with a change callback, so assigning Model from XAML or code runs SetModel
        /// and refreshes every binding.
        /// </summary>
        public static DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(TelemFilterControl), new PropertyMetadata(OnModelPropertyChanged));

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Index into the telemetry channel tables, checked against _chMax by every accessor. As a
        /// plain auto-property, changing it later does not refresh bindings until Model is set
        /// again.
        /// </summary>
        public int TelemChannel { get; set; }
        /// <summary>
        /// Index into BlockIns.Ins, valid from 0 to DeviceBlockIns.INS_COUNT - 1, used only by the
        /// reference voltage properties.
        /// </summary>
        public int InIndex { get; set; }

        public bool IsControlUsed
        {
            get
            {
                // True only when a model with a channel table exists and TelemChannel lies in 0 to
                // _chMax - 1; the same guard is repeated in the accessors below.
                if (_model != null && _model.Config.BlockSibTelem2Channels != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsCalibTableEnabled
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2Channels != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    MirevelTelemChannel telemChannel = _model.Config.BlockSibTelem2Channels.TelemChannels[TelemChannel];
                    // The calibration table is disabled for two channels: Power4 in the Power
                    // group and Power5 in the PowerReserve group. Any other in-range channel is
                    // enabled.
                    if (telemChannel.IndexGroup == (byte)BlockSibTelem2.InputGroup.Power && telemChannel.IndexChannel == (byte)TelemetryChannelIndex.Power4)
                    {
                        return false;
                    }
                    else if (telemChannel.IndexGroup == (byte)BlockSibTelem2.InputGroup.PowerReserve && telemChannel.IndexChannel == (byte)TelemetryChannelIndex.Power5)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string HeaderText
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2Channels != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    MirevelTelemChannel telemChannel = _model.Config.BlockSibTelem2Channels.TelemChannels[TelemChannel];
                    // The channel is named from its group and channel indexes; outside the guard a
                    // fixed not-used text is shown.
                    string chName = Telem2InputIndexer.GetNameByIndexes(telemChannel.IndexGroup, telemChannel.IndexChannel);
                    return "Телеметрия: " + chName;
                }
                return "Телеметрия: не используется";
            }
        }

        /// <summary>
        /// Display texts for the calibration table choices, filled in the constructor.
        /// </summary>
        public List<string> TableItems { get; set; }

        public string TableItemSelected
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2Channels != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // The stored byte is cast to Calib2Type and shown by its display text; a byte
                    // with no matching member still casts and is passed to Attributes.ToText as
                    // is.
                    return Attributes.ToText((Calib2Type)_model.Config.BlockSibTelem2Channels.TelemChannels[TelemChannel].IndexTransformTable);
                }
                return Attributes.ToText(Calib2Type.Unknow);
            }
            set
            {
                if (value == null) { return; }

                if (_model != null && _model.Config.BlockSibTelem2Channels != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    MirevelTelemChannel telemChannel = _model.Config.BlockSibTelem2Channels.TelemChannels[TelemChannel];
                    // Reverse lookup: the first Calib2Type member, in Enum.GetValues order, whose
                    // display text equals the value is stored as a byte. Text that matches no
                    // member leaves the channel and IsDirty untouched.
                    foreach (Calib2Type en in Enum.GetValues(typeof(Calib2Type)))
                    {
                        if (value == Attributes.ToText(en))
                        {
                            telemChannel.IndexTransformTable = (byte)en;
                            _model.Config.BlockSibTelem2Channels.IsDirty = true;
                            break;
                        }//if
                    }//foreach
                }//if
            }//set
        }//TableItemSelected

        public bool IsFilterTime
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // Filter settings live in BlockSibTelem2.Filter at the same channel number as
                    // the channel table, but are guarded by BlockSibTelem2 rather than
                    // BlockSibTelem2Channels.
                    return _model.Config.BlockSibTelem2.Filter[TelemChannel].TimeEna;
                }
                return false;
            }
            set
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    _model.Config.BlockSibTelem2.Filter[TelemChannel].TimeEna = value;
                    _model.Config.BlockSibTelem2.IsDirty = true;
                }
            }
        }

        public string MaxTime
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // F0 prints the time rounded to a whole number, so the comma replacement has
                    // nothing to change here; for example, 12.7 shows as 13.
                    return _model.Config.BlockSibTelem2.Filter[TelemChannel].TimeMax.ToString("F0").Replace(".", ",");
                }
                return "";
            }
            set
            {
                if (value == null) { return; }

                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // Text is converted with ToFloatEx and stored without any range check here.
                    _model.Config.BlockSibTelem2.Filter[TelemChannel].TimeMax = value.ToFloatEx();
                    _model.Config.BlockSibTelem2.IsDirty = true;
                }
            }
        }

        public bool IsFilterDelta
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    return _model.Config.BlockSibTelem2.Filter[TelemChannel].DeltaEna;
                }
                return false;
            }
            set
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    _model.Config.BlockSibTelem2.Filter[TelemChannel].DeltaEna = value;
                    _model.Config.BlockSibTelem2.IsDirty = true;
                }
            }
        }

        public string Delta
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // Six decimals with any dot turned into a comma, so 0.25 shows as "0,250000";
                    // under a culture that already uses a comma, the replacement changes nothing.
                    return _model.Config.BlockSibTelem2.Filter[TelemChannel].DeltaValue.ToString("F6").Replace(".", ",");
                }
                return "";
            }
            set
            {
                if (value == null) { return; }

                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    _model.Config.BlockSibTelem2.Filter[TelemChannel].DeltaValue = value.ToFloatEx();
                    _model.Config.BlockSibTelem2.IsDirty = true;
                }
            }
        }

        public string MinTime
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // Shown as a whole number like MaxTime, read from DeltaTimeMin of the same
                    // filter entry.
                    return _model.Config.BlockSibTelem2.Filter[TelemChannel].DeltaTimeMin.ToString("F0").Replace(".", ",");
                }
                return "";
            }
            set
            {
                if (value == null) { return; }

                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    _model.Config.BlockSibTelem2.Filter[TelemChannel].DeltaTimeMin = value.ToFloatEx();
                    _model.Config.BlockSibTelem2.IsDirty = true;
                }
            }
        }

        public bool IsFilterLevel
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    return _model.Config.BlockSibTelem2.Filter[TelemChannel].LevelEna;
                }
                return false;
            }
            set
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    _model.Config.BlockSibTelem2.Filter[TelemChannel].LevelEna = value;
                    _model.Config.BlockSibTelem2.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Display texts of every AveLevelType member, in Enum.GetValues order.
        /// </summary>
        public List<string> AveLevelItems { get; set; }
        public string AveLevelItemSelected
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2Channels != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // The averaging level is kept per channel in the channel table's Avg byte, not
                    // in the filter block.
                    return Attributes.ToText((AveLevelType)_model.Config.BlockSibTelem2Channels.TelemChannels[TelemChannel].Avg);
                }
                return Attributes.ToText(AveLevelType.Zero);
            }
            set
            {
                if (value == null) { return; }

                if (_model != null && _model.Config.BlockSibTelem2Channels != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // Same text-to-member lookup as TableItemSelected; it writes Avg and marks the
                    // channel table dirty only on a match.
                    foreach (AveLevelType en in Enum.GetValues(typeof(AveLevelType)))
                    {
                        if (value == Attributes.ToText(en))
                        {
                            _model.Config.BlockSibTelem2Channels.TelemChannels[TelemChannel].Avg = (byte)en;
                            _model.Config.BlockSibTelem2Channels.IsDirty = true;
                            break;
                        }//if
                    }//foreach
                }//if
            }//set
        }//AveLevelItemSelected

        public Visibility AveLevelVisibility
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2Channels != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    int group = _model.Config.BlockSibTelem2Channels.TelemChannels[TelemChannel].IndexGroup;
                    // Visible only when the channel table reports averaging support and the
                    // channel's group is one of the six listed input groups; otherwise collapsed.
                    if (_model.Config.BlockSibTelem2Channels.IsAvgSupported)
                    {
                        if (group == (int)BlockSibTelem2.InputGroup.Ins2 ||
                            group == (int)BlockSibTelem2.InputGroup.Ins1 ||
                            group == (int)BlockSibTelem2.InputGroup.Canlog ||
                            group == (int)BlockSibTelem2.InputGroup.TmCan ||
                            group == (int)BlockSibTelem2.InputGroup.Ds18 ||
                            group == (int)BlockSibTelem2.InputGroup.Lls
                            )
                        {
                            return Visibility.Visible;
                        }
                    }
                }
                return Visibility.Collapsed;
            }
        }

        public string LevelUp
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // Upper and lower level bounds (LevelMax, LevelMin) use the same six-decimal,
                    // comma-separated format as Delta.
                    return _model.Config.BlockSibTelem2.Filter[TelemChannel].LevelMax.ToString("F6").Replace(".", ",");
                }
                return "";
            }
            set
            {
                if (value == null) { return; }

                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    _model.Config.BlockSibTelem2.Filter[TelemChannel].LevelMax = value.ToFloatEx();
                    _model.Config.BlockSibTelem2.IsDirty = true;
                }
            }
        }

        public string LevelDown
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    return _model.Config.BlockSibTelem2.Filter[TelemChannel].LevelMin.ToString("F6").Replace(".", ",");
                }
                return "";
            }
            set
            {
                if (value == null) { return; }

                if (_model != null && _model.Config.BlockSibTelem2 != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    _model.Config.BlockSibTelem2.Filter[TelemChannel].LevelMin = value.ToFloatEx();
                    _model.Config.BlockSibTelem2.IsDirty = true;
                }
            }
        }

        public bool IsFilterEvents
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelemEvents != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // The event filter flag is a byte: any nonzero value reads as true, and writes
                    // store 1 or 0.
                    return _model.Config.BlockSibTelemEvents.FilterEvents[TelemChannel].IsEna != 0;
                }
                return false;
            }
            set
            {
                if (_model != null && _model.Config.BlockSibTelemEvents != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    _model.Config.BlockSibTelemEvents.FilterEvents[TelemChannel].IsEna = value ? (byte)1 : (byte)0;
                    _model.Config.BlockSibTelemEvents.IsDirty = true;
                }
            }
        }

        public string EventsDistance
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelemEvents != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    return _model.Config.BlockSibTelemEvents.FilterEvents[TelemChannel].Distance.ToString();
                }
                return "";
            }
            set
            {
                if (value == null) { return; }

                if (_model != null && _model.Config.BlockSibTelemEvents != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // The parsed integer is cast to ushort; in the default unchecked context,
                    // out-of-range input wraps, so 70000 stores 4464 and -1 stores 65535.
                    _model.Config.BlockSibTelemEvents.FilterEvents[TelemChannel].Distance = (ushort)value.ToIntEx(10);
                    _model.Config.BlockSibTelemEvents.IsDirty = true;
                }
            }
        }

        public string EventsStopTime
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTelemEvents != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    return _model.Config.BlockSibTelemEvents.FilterEvents[TelemChannel].StopTime.ToString();
                }
                return "";
            }
            set
            {
                if (value == null) { return; }

                if (_model != null && _model.Config.BlockSibTelemEvents != null && TelemChannel >= 0 && TelemChannel < _chMax)
                {
                    // Same conversion as EventsDistance, including the ushort wrap, applied to the
                    // stop time.
                    _model.Config.BlockSibTelemEvents.FilterEvents[TelemChannel].StopTime = (ushort)value.ToIntEx(10);
                    _model.Config.BlockSibTelemEvents.IsDirty = true;
                }
            }
        }

        public Visibility FilterEventsVisibility
        {
            get
            {
                // Depends only on firmware support for the events block, not on TelemChannel, so
                // the section can show for an unused channel whose fields then read empty.
                if (_model != null && _model.Config.BlockSibTelemEvents != null && _model.Config.BlockSibTelemEvents.IsSupportedByFirmware)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public string ReferenceVoltage
        {
            get
            {
                int index = InIndex;
                if (_model != null && _model.Config.BlockIns != null && index >= 0 && index < DeviceBlockIns.INS_COUNT)
                {
                    // Three decimals with a comma: a stored 3300 becomes 3.3 and shows as "3,300".
                    return ((float)_model.Config.BlockIns.Ins[index].URef / 1000d).ToString("F3").Replace(".", ","); //мВ в В
                }
                return "";
            }
            set
            {
                int index = InIndex;
                if (_model != null && _model.Config.BlockIns != null && index >= 0 && index < DeviceBlockIns.INS_COUNT)
                {
                    // Adding 0.5 before the cast truncates rounds positive input to the nearest
                    // unit: 3.2996 gives 3299.6 + 0.5 = 3300.1, stored as 3300.
                    _model.Config.BlockIns.Ins[index].URef = (ushort)((value.ToFloatEx() * 1000f) + 0.5); //В в мВ
                    _model.Config.BlockIns.IsDirty = true;
                }
            }
        }

        public Visibility ReferenceVoltageVisibility
        {
            get
            {
                int index = InIndex;
                if (_model != null && _model.Config.BlockIns != null && index >= 0 && index < DeviceBlockIns.INS_COUNT)
                {
                    // Visible only for inputs set to the Analog tactic, and only when the inputs
                    // block supports a reference voltage.
                    if (_model.Config.BlockIns.Ins[index].InTactic == InputTactic.Analog)
                    {
                        if (_model.Config.BlockIns.IsURefSupported)
                        {
                            return Visibility.Visible;
                        }
                    }
                }
                return Visibility.Collapsed;
            }
        }

        #endregion

        #region Constructors and destructor

        public TelemFilterControl()
        {
            TableItems = new List<string>();
            // Unknow is placed first and skipped in the loop, so it appears exactly once at the
            // top whatever its position in the enum.
            TableItems.Add(Attributes.ToText(Calib2Type.Unknow));

            foreach (Calib2Type en in Enum.GetValues(typeof(Calib2Type)))
            {
                if (en != Calib2Type.Unknow)
                {
                    TableItems.Add(Attributes.ToText(en));
                }
            }

            AveLevelItems = new List<string>();
            foreach (AveLevelType en in Enum.GetValues(typeof(AveLevelType)))
            {
                AveLevelItems.Add(Attributes.ToText(en));
            }

            // -1 fails every index guard, so all fields read empty or false until a caller assigns
            // valid indexes.
            TelemChannel = -1;
            InIndex = -1;

            InitializeComponent();

            _model = null;
            // The control is its own DataContext, so its XAML binds directly to these properties.
            this.DataContext = this;
        }

        #endregion

        #region Methods

        static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue is null when Model is cleared; SetModel then leaves every accessor in its
            // neutral state.
            MirevelDeviceModel device = (MirevelDeviceModel)e.NewValue;
            (sender as TelemFilterControl).SetModel(device);
        }

        void SetModel(MirevelDeviceModel model)
        {
            // Setting DataContext to null and back forces every binding to re-read its getter,
            // since these properties raise no change notification; reassigning the same object
            // alone would not trigger that.
            this.DataContext = null;
            _model = model;
            this.DataContext = this;
        }

        #endregion

    }//class
}//namespace
