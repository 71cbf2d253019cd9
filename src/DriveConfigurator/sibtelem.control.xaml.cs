/*
 * Builds the telemetry settings page of a device configurator: a user control keeps one view model
 * per telemetry channel (Temperature, ExtPowerVoltage, AnalogIn), and each view model exposes a
 * list of labelled editors bound to string properties that read and write the device model's
 * configuration blocks. Assigning the Model dependency property triggers SetModel, which detaches
 * the DataContext, reuses or creates the three view models, calls ApplyViewModel on each with the
 * new model and the channel saved in the model's tree structure, and then reattaches. Each view
 * model builds its ComboBox and TextBox editors once, in its constructor, and re-adds them to its
 * list on every ApplyViewModel. Setters write the converted value into the model and set the
 * written block's IsDirty flag, while getters format values as text with a comma decimal
 * separator. Text boxes share a key handler that moves focus between them in list order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using SharpLib;

namespace DriveConfigurator
{
    /// <summary>
    /// Control to edit telemetry filter and input settings.
    /// </summary>
    public partial class SibTelemControl : UserControl
    {
        #region fields
        /// <summary>
        /// Rows shown by the control, one per channel; cleared and refilled by SetModel rather than
        /// replaced.
        /// </summary>
        private ObservableCollection<SibTelemViewModel> _sibTelemViewModelColl;
        /// <summary>
        /// One cached view model per channel, created by SetModel on first need and reused for
        /// every later model, so the editors each one owns are built only once per control.
        /// </summary>
        private SibTelemViewModel _viewModel_Temperature;
        private SibTelemViewModel _viewModel_ExtPowerVoltage;
        private SibTelemViewModel _viewModel_AnalogIn;
        #endregion

        #region dependency property
        /// <summary>
        /// Model is registered with a change callback that forwards every new value, including
        /// null, to SetModel; WPF invokes the callback only when the value actually changes, so
        /// assigning the same model again does not rebuild the list.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
                "Model",
                typeof(MirevelDeviceModel),
                typeof(SibTelemControl),
                new PropertyMetadata(new PropertyChangedCallback(OnModelPropertyChanged)));
        #endregion

        #region properties
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        /// <summary>
        /// Read-only access to the channel list; this same instance becomes the DataContext once
        /// SetModel has filled it.
        /// </summary>
        public ObservableCollection<SibTelemViewModel> SibTelemViewModelColl
        {
            get { return _sibTelemViewModelColl; }
        }
        #endregion
        #region functions
        /// <summary>
        /// The collection is created once here and afterwards only cleared and refilled, so the
        /// reference returned by SibTelemViewModelColl stays valid for the life of the control.
        /// </summary>
        public SibTelemControl()
        {
            InitializeComponent();

            _sibTelemViewModelColl = new ObservableCollection<SibTelemViewModel>();
        }
        /// <summary>
        /// Static callback for ModelProperty; the sender is the SibTelemControl the property was
        /// set on, and e.NewValue is null when the model is cleared.
        /// </summary>
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel deviceModel = (MirevelDeviceModel)e.NewValue;
            SibTelemControl control = sender as SibTelemControl;

            control.SetModel(deviceModel);
        }
        /// <summary>
        /// Rebuilds the channel list for a new model. Because DataContext is null during the
        /// refill, no binding is attached to the collection while rows are cleared and added; it is
        /// reattached only after the list is complete.
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            // [workaround]: detach from DataContext for reset ListView's GridView, which contains columns with fixed widths.
            DataContext = null;
            // fill collection from scratch
            _sibTelemViewModelColl.Clear();
            // A null model ends here with an empty, detached list; the cached view models keep
            // their previous model reference until the next non-null SetModel applies a new one.
            if (model != null)
            {
                // Fixed display order of the rows: Temperature, then ExtPowerVoltage, then
                // AnalogIn.
                List<TelemType> telemTypes = new List<TelemType>();
                telemTypes.Add(TelemType.Temperature);
                telemTypes.Add(TelemType.ExtPowerVoltage);
                telemTypes.Add(TelemType.AnalogIn);
                // telemType selected in device properties tree
                TelemType selectedTelemType = model.TreeStructure.SibTelemTypeSaved;

                // fill view model collection
                foreach (TelemType telemType in telemTypes)
                {
                    // Each branch reuses the cached view model of its channel or creates it on
                    // first use; a channel outside the three handled ones would leave viewModel
                    // null and be skipped below.
                    SibTelemViewModel viewModel = null;
                    if (telemType == TelemType.Temperature)
                    {
                        if (_viewModel_Temperature == null)
                        {
                            _viewModel_Temperature = new SibTelemViewModel(TelemType.Temperature);
                        }
                        viewModel = _viewModel_Temperature;
                    }
                    else if (telemType == TelemType.ExtPowerVoltage)
                    {
                        if (_viewModel_ExtPowerVoltage == null)
                        {
                            _viewModel_ExtPowerVoltage = new SibTelemViewModel(TelemType.ExtPowerVoltage);
                        }
                        viewModel = _viewModel_ExtPowerVoltage;
                    }
                    else if (telemType == TelemType.AnalogIn)
                    {
                        if (_viewModel_AnalogIn == null)
                        {
                            _viewModel_AnalogIn = new SibTelemViewModel(TelemType.AnalogIn);
                        }
                        viewModel = _viewModel_AnalogIn;
                    }

                    if (viewModel != null)
                    {
                        // Only the channel equal to SibTelemTypeSaved is marked selected; for
                        // example, with AnalogIn saved, only the third view model receives true.
                        // ApplyViewModel also binds the view model to the new model before it is
                        // added to the list.
                        viewModel.ApplyViewModel(model, (telemType == selectedTelemType) ? true : false);
                        _sibTelemViewModelColl.Add(viewModel);
                    }
                }

                // attach to DataContext
                DataContext = SibTelemViewModelColl;
            }
        }
        #endregion
    }
    #region SibTelemViewModel
    /// <summary>
    /// Per-channel view model holding the device model, the channel's TelemType and a list of
    /// ConfgListItem rows whose editors bind back to this object's string properties.
    /// OnPropertyChanged comes from ModuleNotifyBase and is raised explicitly by ApplyViewModel and
    /// In_Type, because the property setters here raise no notification themselves.
    /// </summary>
    public class SibTelemViewModel : ModuleNotifyBase
    {
        #region fields
        /// <summary>
        /// Null until ApplyViewModel runs; while it is null every string property getter returns an
        /// empty string and every setter does nothing.
        /// </summary>
        private MirevelDeviceModel _model;
        /// <summary>
        /// Selects the entry of BlockSibTelem.Filter used by the filter properties, indexed by the
        /// enum's numeric value, and decides in the constructor whether the input editors are
        /// built.
        /// </summary>
        private TelemType _telemType;
        private bool _isSelected;

        /// <summary>
        /// Rows shown for this channel, rebuilt by ApplyViewModel from the item fields below; those
        /// items and their editors are created once and re-added, never recreated.
        /// </summary>
        private ObservableCollection<ConfgListItem> _sibTelemViewModelColl;

        // Filter
        ConfgListItem _listItem_comboBoxFilter_TimeEna;
        /// <summary>
        /// Together with the time-enable item above, these filter rows are built for every channel
        /// in the constructor.
        /// </summary>
        ConfgListItem _listItem_textBoxFilter_TimeMax;
        ConfgListItem _listItem_comboBoxFilter_DeviationEna;
        ConfgListItem _listItem_textBoxFilter_DeviationDelta;
        ConfgListItem _listItem_textBoxFilter_DeviationTimeMin;
        ConfgListItem _listItem_comboBoxFilter_ThresholdEna;
        ConfgListItem _listItem_textBoxFilter_ThresholdMax;
        ConfgListItem _listItem_textBoxFilter_ThresholdMin;

        // In
        ConfgListItem _listItem_comboBoxIn_Type;
        /// <summary>
        /// Input rows and the four combos behind In_A to In_D; created only when the channel is
        /// AnalogIn and null otherwise. The combos are kept so ComboEnabledApply can enable or
        /// disable them.
        /// </summary>
        ConfgListItem _listItem_comboBoxIn_A;
        ConfgListItem _listItem_comboBoxIn_B;
        ConfgListItem _listItem_comboBoxIn_C;
        ConfgListItem _listItem_comboBoxIn_D;
        ComboBox _comboBoxIn_A;
        ComboBox _comboBoxIn_B;
        ComboBox _comboBoxIn_C;
        ComboBox _comboBoxIn_D;

        #endregion

        #region properties

        /// <summary>
        /// Bound row list; grouping on its default collection view is set up by ApplyViewModel.
        /// </summary>
        public ObservableCollection<ConfgListItem> SibTelemPropViewModelColl
        {
            get { return _sibTelemViewModelColl; }
        }
        /// <summary>
        /// Display name of the channel from the TelemType ToText extension.
        /// </summary>
        public string TelemName
        {
            get { return _telemType.ToText(); }
        }
        /// <summary>
        /// The setter is ignored until a model is applied; setting true stores this channel as
        /// SibTelemTypeSaved in the model's tree structure, which SetModel reads to choose the
        /// selected channel next time. Setting false only changes the local flag, and neither case
        /// raises a notification.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { 
                if (_model == null)
                {
                    return;
                }

                _isSelected = value;
                if (value)
                {
                    _model.TreeStructure.SibTelemTypeSaved = _telemType;
                }
            }
        }
        #region Filter
        /// <summary>
        /// Enable flag of the time filter as combo text: "Вкл." for true, "Выкл." for false, empty
        /// when there is no model or no BlockSibTelem. The setter maps only the exact text "Выкл."
        /// to false; any other non-null text, including an empty string, stores true.
        /// </summary>
        public string Filter_TimeEna
        {
            get 
            {
                if ((_model != null) && (_model.Config.BlockSibTelem != null))
                {
                    if (_model.Config.BlockSibTelem.Filter[(int)_telemType].TimeEna)
                    {
                        return "Вкл.";
                    }
                    else
                    {
                        return "Выкл.";
                    }
                }
                return ""; 
            }
            set
            {
                if ((value != null) && 
                    (_model != null) && 
                    (_model.Config.BlockSibTelem != null))
                {
                    _model.Config.BlockSibTelem.Filter[(int)_telemType].TimeEna = 
                        (value == "Выкл.") ? false : true;
                    // Marks the telemetry block as changed after every write, even when the
                    // written value equals the old one.
                    _model.Config.BlockSibTelem.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Shown as a whole number: F0 prints no fraction, so 12.7 appears as "13", and the comma
        /// replacement finds nothing to change.
        /// </summary>
        public string Filter_TimeMax
        {
            get 
            {
                if ((_model != null) && (_model.Config.BlockSibTelem != null))
                {
                    return _model.Config.BlockSibTelem.Filter[(int)_telemType].TimeMax.ToString("F0").Replace(".", ",");
                }
                return ""; 
            }
            set
            {
                if ((value != null) && 
                    (_model != null) && 
                    (_model.Config.BlockSibTelem != null))
                {
                    // Text is converted by the ToFloatEx extension before it is stored.
                    _model.Config.BlockSibTelem.Filter[(int)_telemType].TimeMax = value.ToFloatEx();
                    _model.Config.BlockSibTelem.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Same on/off text mapping as Filter_TimeEna, applied to the deviation filter's enable
        /// flag.
        /// </summary>
        public string Filter_DeviationEna
        {
            get 
            {
                if ((_model != null) && (_model.Config.BlockSibTelem != null))
                {
                    if (_model.Config.BlockSibTelem.Filter[(int)_telemType].DeviationEna)
                    {
                        return "Вкл.";
                    }
                    else
                    {
                        return "Выкл.";
                    }
                }
                return ""; 
            }
            set
            {
                if ((value != null) && 
                    (_model != null) && 
                    (_model.Config.BlockSibTelem != null))
                {
                    _model.Config.BlockSibTelem.Filter[(int)_telemType].DeviationEna =
                        (value == "Выкл.") ? false : true;
                    _model.Config.BlockSibTelem.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Shown with six decimals; under a culture whose decimal point is ".", 0.25 becomes
        /// "0.250000" and then "0,250000", so the box shows a comma under either separator.
        /// </summary>
        public string Filter_DeviationDelta
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockSibTelem != null))
                {
                    return _model.Config.BlockSibTelem.Filter[(int)_telemType].DeviationDelta.ToString("F6").Replace(".", ",");
                }
                return "";
            }
            set
            {
                if ((value != null) && 
                    (_model != null) && 
                    (_model.Config.BlockSibTelem != null))
                {
                    // The text the box holds when its binding updates the source (for a TextBox,
                    // by default when it loses focus) is converted by ToFloatEx.
                    _model.Config.BlockSibTelem.Filter[(int)_telemType].DeviationDelta =
                        value.ToFloatEx();
                    _model.Config.BlockSibTelem.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Minimum time of the deviation filter, rounded to a whole number for display like
        /// Filter_TimeMax.
        /// </summary>
        public string Filter_DeviationTimeMin
        {
            get 
            {
                if ((_model != null) && (_model.Config.BlockSibTelem != null))
                {
                    return _model.Config.BlockSibTelem.Filter[(int)_telemType].DeviationTimeMin.ToString("F0").Replace(".", ",");
                }
                return ""; 
            }
            set
            {
                if ((value != null) && 
                    (_model != null) && 
                    (_model.Config.BlockSibTelem != null))
                {
                    _model.Config.BlockSibTelem.Filter[(int)_telemType].DeviationTimeMin =
                        value.ToFloatEx();
                    _model.Config.BlockSibTelem.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// On/off text for the threshold filter's enable flag, mapped the same way as the other
        /// enable properties.
        /// </summary>
        public string Filter_ThresholdEna
        {
            get 
            {
                if ((_model != null) && (_model.Config.BlockSibTelem != null))
                {
                    if (_model.Config.BlockSibTelem.Filter[(int)_telemType].ThresholdEna)
                    {
                        return "Вкл.";
                    }
                    else
                    {
                        return "Выкл.";
                    }
                }
                return ""; 
            }
            set
            {
                if ((value != null) && 
                    (_model != null) && 
                    (_model.Config.BlockSibTelem != null))
                {
                    _model.Config.BlockSibTelem.Filter[(int)_telemType].ThresholdEna =
                        (value == "Выкл.") ? false : true;
                    _model.Config.BlockSibTelem.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Upper threshold, shown with six decimals and a comma separator like
        /// Filter_DeviationDelta.
        /// </summary>
        public string Filter_ThresholdMax
        {
            get 
            {
                if ((_model != null) && (_model.Config.BlockSibTelem != null))
                {
                    return _model.Config.BlockSibTelem.Filter[(int)_telemType].ThresholdMax.ToString("F6").Replace(".", ",");
                }
                return ""; 
            }
            set
            {
                if ((value != null) && 
                    (_model != null) && 
                    (_model.Config.BlockSibTelem != null))
                {
                    _model.Config.BlockSibTelem.Filter[(int)_telemType].ThresholdMax = value.ToFloatEx();
                    _model.Config.BlockSibTelem.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Lower threshold, formatted and converted the same way as Filter_ThresholdMax.
        /// </summary>
        public string Filter_ThresholdMin
        {
            get 
            {
                if ((_model != null) && (_model.Config.BlockSibTelem != null))
                {
                    return _model.Config.BlockSibTelem.Filter[(int)_telemType].ThresholdMin.ToString("F6").Replace(".", ",");
                }
                return ""; 
            }
            set
            {
                if ((value != null) && 
                    (_model != null) && 
                    (_model.Config.BlockSibTelem != null))
                {
                    _model.Config.BlockSibTelem.Filter[(int)_telemType].ThresholdMin = value.ToFloatEx();
                    _model.Config.BlockSibTelem.IsDirty = true;
                }
            }
        }
        #endregion
        #region In
        /// <summary>
        /// Analog input type as combo text, read from the model's IsSibAnalogInTypeInternal flag
        /// rather than from a configuration block.
        /// </summary>
        public string In_Type
        {
            get 
            {
                // Every read also resets the enabled state of the A to D combos, so refreshing
                // In_Type, as ApplyViewModel does, brings them in line with the model.
                if (_model != null)
                {
                    // to ramdrive value
                    bool isIntern = _model.IsSibAnalogInTypeInternal;
                    // apply combo enabled state
                    ComboEnabledApply(isIntern);
                    // update combo
                    if (isIntern == false)
                    {
                        return SibAnalogInTyp.External.ToText();
                    }
                    else
                    {
                        return SibAnalogInTyp.Internal.ToText();
                    }
                }
                return ""; 
            }
            set
            {
                if ((value != null) && (_model != null))
                {
                    // Only the exact Internal text counts as internal; any other non-null text is
                    // treated as external.
                    bool isIntern = (value == SibAnalogInTyp.Internal.ToText()) ? true : false;
                    // to ramdrive value
                    if (_model.IsSibAnalogInTypeInternal != isIntern)
                    {
                        // An unchanged type skips this whole block. Switching to internal never
                        // reaches this check; switching to external is refused while the tactic
                        // block's identification is Switcher.
                        if ((!isIntern) && (_model.Config.BlockSibTactic.Ident == IdentTyp.Switcher))
                        {
                            // Warning dialog; the model stays unchanged, but the combo still shows
                            // the rejected choice until the deferred notification below runs.
                            MessageBox.Show(
                            "Установлен параметр на закладке 'Тактика' -> 'Дополнительная идентификация' -> 'Скрытый выключатель', поэтому выбор типа входа 'Внешний' не возможен.",
                            "Отмена операции",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                            // restore combo content
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Posted at ContextIdle so the combo re-reads In_Type after the
                                // current selection change has finished, which puts its display
                                // back to the model's value.
                                this.OnPropertyChanged("In_Type");
                            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                            return;                        
                        }

                        // Written before the enabled-state update and the In_A to In_D
                        // notifications below, so the four combos re-read their calibration blocks
                        // only once the model holds the new type.
                        _model.IsSibAnalogInTypeInternal = isIntern;

                        // apply combo enabled state
                        ComboEnabledApply(isIntern);

                        // update related combo content
                        this.OnPropertyChanged("In_A");
                        this.OnPropertyChanged("In_B");
                        this.OnPropertyChanged("In_C");
                        this.OnPropertyChanged("In_D");
                    }                
                }
            }
        }
        /// <summary>
        /// Enable flag of the first calibration table, as on/off combo text, empty when
        /// BlockSibCalib_1_0 is absent; In_B, In_C and In_D repeat this for blocks 2_0, 3_0 and
        /// 4_0.
        /// </summary>
        public string In_A
        {
            get 
            {
                if ((_model != null) && (_model.Config.BlockSibCalib_1_0 != null))
                {
                    if (_model.Config.BlockSibCalib_1_0.CommonBlock.TableEna)
                    {
                        return "Вкл.";
                    }
                    else
                    {
                        return "Выкл.";
                    }
                }
                return ""; 
            }
            set
            {
                if ((value != null) && (_model != null) && (_model.Config.BlockSibCalib_1_0 != null))
                {
                    _model.Config.BlockSibCalib_1_0.CommonBlock.TableEna = 
                        (value == "Выкл.") ? false : true;
                    // Only the calibration block written here is marked dirty, not BlockSibTelem.
                    _model.Config.BlockSibCalib_1_0.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Same mapping as In_A, applied to BlockSibCalib_2_0.
        /// </summary>
        public string In_B
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockSibCalib_2_0 != null))
                {
                    if (_model.Config.BlockSibCalib_2_0.CommonBlock.TableEna)
                    {
                        return "Вкл.";
                    }
                    else
                    {
                        return "Выкл.";
                    }
                }
                return "";
            }
            set
            {
                if ((value != null) && (_model != null) && (_model.Config.BlockSibCalib_2_0 != null))
                {
                    _model.Config.BlockSibCalib_2_0.CommonBlock.TableEna =
                        (value == "Выкл.") ? false : true;
                    _model.Config.BlockSibCalib_2_0.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Same mapping as In_A, applied to BlockSibCalib_3_0.
        /// </summary>
        public string In_C
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockSibCalib_3_0 != null))
                {
                    if (_model.Config.BlockSibCalib_3_0.CommonBlock.TableEna)
                    {
                        return "Вкл.";
                    }
                    else
                    {
                        return "Выкл.";
                    }
                }
                return "";
            }
            set
            {
                if ((value != null) && (_model != null) && (_model.Config.BlockSibCalib_3_0 != null))
                {
                    _model.Config.BlockSibCalib_3_0.CommonBlock.TableEna =
                        (value == "Выкл.") ? false : true;
                    _model.Config.BlockSibCalib_3_0.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Same mapping as In_A, applied to BlockSibCalib_4_0.
        /// </summary>
        public string In_D
        {
            get 
            {
                if ((_model != null) && (_model.Config.BlockSibCalib_4_0 != null))
                {
                    if (_model.Config.BlockSibCalib_4_0.CommonBlock.TableEna)
                    {
                        return "Вкл.";
                    }
                    else
                    {
                        return "Выкл.";
                    }
                }
                return ""; 
            }
            set
            {
                if ((value != null) && (_model != null) && (_model.Config.BlockSibCalib_4_0 != null))
                {
                    _model.Config.BlockSibCalib_4_0.CommonBlock.TableEna =
                        (value == "Выкл.") ? false : true;
                    _model.Config.BlockSibCalib_4_0.IsDirty = true;
                }
            }
        }
        #endregion
        #endregion

        #region functions
        /// <summary>
        /// Builds every editor and row item for the channel once. Because _model starts null, the
        /// bindings created here read empty strings until ApplyViewModel supplies a model and
        /// raises change notifications.
        /// </summary>
        public SibTelemViewModel(TelemType telemType)
        {
            // fill data members
            _telemType = telemType;
            _model = null;
            _isSelected = false;

            // fill view model collection
            _sibTelemViewModelColl = new ObservableCollection<ConfgListItem>();

            // In
            {
                // Input editors exist only for the AnalogIn channel; for other channels these
                // fields stay null.
                if (_telemType == TelemType.AnalogIn)
                {
                    // In
                    ComboBox comboBox1 = new ComboBox();
                    comboBox1.Items.Add(SibAnalogInTyp.Internal.ToText());
                    comboBox1.Items.Add(SibAnalogInTyp.External.ToText());
                    // The items are the ToText strings of Internal and External, the same strings
                    // In_Type returns and compares against, so selection and source match by
                    // string equality.
                    comboBox1.SetBinding(Selector.SelectedItemProperty, new Binding("In_Type") { Source = this });
                    this._listItem_comboBoxIn_Type = new ConfgListItem(
                        "Настройка входа",
                        "Тип",
                        comboBox1,
                        "");

                    // In A
                    _comboBoxIn_A = new ComboBox();
                    // Items are "Выкл." then "Вкл.", the texts In_A returns; an empty getter
                    // result selects no item.
                    _comboBoxIn_A.Items.Add("Выкл.");
                    _comboBoxIn_A.Items.Add("Вкл.");
                    _comboBoxIn_A.SetBinding(Selector.SelectedItemProperty, new Binding("In_A") { Source = this });
                    // The row label is the ToText of ExternalA; the B, C and D rows below follow
                    // the same pattern, each with its own calibration block.
                    this._listItem_comboBoxIn_A = new ConfgListItem(
                        "Настройка входа",
                        SibAnalogInTyp.ExternalA.ToText(),
                        _comboBoxIn_A,
                        "");

                    // In B
                    _comboBoxIn_B = new ComboBox();
                    _comboBoxIn_B.Items.Add("Выкл.");
                    _comboBoxIn_B.Items.Add("Вкл.");
                    _comboBoxIn_B.SetBinding(Selector.SelectedItemProperty, new Binding("In_B") { Source = this });
                    this._listItem_comboBoxIn_B = new ConfgListItem(
                        "Настройка входа",
                        SibAnalogInTyp.ExternalB.ToText(),
                        _comboBoxIn_B,
                        "");

                    // In C
                    _comboBoxIn_C = new ComboBox();
                    _comboBoxIn_C.Items.Add("Выкл.");
                    _comboBoxIn_C.Items.Add("Вкл.");
                    _comboBoxIn_C.SetBinding(Selector.SelectedItemProperty, new Binding("In_C") { Source = this });
                    this._listItem_comboBoxIn_C = new ConfgListItem(
                        "Настройка входа",
                        SibAnalogInTyp.ExternalC.ToText(),
                        _comboBoxIn_C,
                        "");

                    // In D
                    _comboBoxIn_D = new ComboBox();
                    _comboBoxIn_D.Items.Add("Выкл.");
                    _comboBoxIn_D.Items.Add("Вкл.");
                    _comboBoxIn_D.SetBinding(Selector.SelectedItemProperty, new Binding("In_D") { Source = this });
                    this._listItem_comboBoxIn_D = new ConfgListItem(
                        "Настройка входа",
                        SibAnalogInTyp.ExternalD.ToText(),
                        _comboBoxIn_D,
                        "");
                }
            }

            // Filter
            {
                // Filter editors are built for every channel, each bound by property name to this
                // view model.
                ComboBox comboBoxFilter_TimeEna = new ComboBox();
                comboBoxFilter_TimeEna.Items.Add("Выкл.");
                comboBoxFilter_TimeEna.Items.Add("Вкл.");
                comboBoxFilter_TimeEna.SetBinding(Selector.SelectedItemProperty, new Binding("Filter_TimeEna") { Source = this });
                this._listItem_comboBoxFilter_TimeEna = new ConfgListItem(
                    "Фильтр по времени",
                    "Статус",
                    comboBoxFilter_TimeEna,
                    "");

                TextBox textBoxFilter_TimeMax = new TextBox();
                // Every numeric box in this list has the same 12-character length cap.
                textBoxFilter_TimeMax.MaxLength = 12;
                textBoxFilter_TimeMax.SetBinding(TextBox.TextProperty, new Binding("Filter_TimeMax") { Source = this });
                // Arrow, Return and Tab keys move focus between the numeric boxes of this view
                // model's list.
                textBoxFilter_TimeMax.PreviewKeyDown += new KeyEventHandler(OnTextBox_PreviewKeyDown);
                this._listItem_textBoxFilter_TimeMax = new ConfgListItem(
                    "Фильтр по времени",
                    "Максимальное время, сек.",
                    textBoxFilter_TimeMax,
                    "");

                ComboBox comboBoxFilter_DeviationEna = new ComboBox();
                comboBoxFilter_DeviationEna.Items.Add("Выкл.");
                comboBoxFilter_DeviationEna.Items.Add("Вкл.");
                comboBoxFilter_DeviationEna.SetBinding(Selector.SelectedItemProperty, new Binding("Filter_DeviationEna") { Source = this });
                this._listItem_comboBoxFilter_DeviationEna = new ConfgListItem(
                    "Фильтр по отклонению",
                    "Статус",
                    comboBoxFilter_DeviationEna,
                    "");

                TextBox textBoxFilter_DeviationDelta = new TextBox();
                textBoxFilter_DeviationDelta.MaxLength = 12;
                textBoxFilter_DeviationDelta.SetBinding(TextBox.TextProperty, new Binding("Filter_DeviationDelta") { Source = this });
                textBoxFilter_DeviationDelta.PreviewKeyDown += new KeyEventHandler(OnTextBox_PreviewKeyDown);
                this._listItem_textBoxFilter_DeviationDelta = new ConfgListItem(
                    "Фильтр по отклонению",
                    "Отклонение",
                    textBoxFilter_DeviationDelta,
                    "");

                TextBox textBoxFilter_DeviationTimeMin = new TextBox();
                textBoxFilter_DeviationTimeMin.MaxLength = 12;
                textBoxFilter_DeviationTimeMin.SetBinding(TextBox.TextProperty, new Binding("Filter_DeviationTimeMin") { Source = this });
                textBoxFilter_DeviationTimeMin.PreviewKeyDown += new KeyEventHandler(OnTextBox_PreviewKeyDown);
                this._listItem_textBoxFilter_DeviationTimeMin = new ConfgListItem(
                    "Фильтр по отклонению",
                    "Минимальное время, сек.",
                    textBoxFilter_DeviationTimeMin,
                    "");

                ComboBox comboBoxFilter_ThresholdEna = new ComboBox();
                comboBoxFilter_ThresholdEna.Items.Add("Выкл.");
                comboBoxFilter_ThresholdEna.Items.Add("Вкл.");
                comboBoxFilter_ThresholdEna.SetBinding(Selector.SelectedItemProperty, new Binding("Filter_ThresholdEna") { Source = this });
                this._listItem_comboBoxFilter_ThresholdEna = new ConfgListItem(
                    "Фильтр по порогам",
                    "Статус",
                    comboBoxFilter_ThresholdEna,
                    "");

                TextBox textBoxFilter_ThresholdMax = new TextBox();
                textBoxFilter_ThresholdMax.MaxLength = 12;
                textBoxFilter_ThresholdMax.SetBinding(TextBox.TextProperty, new Binding("Filter_ThresholdMax") { Source = this });
                textBoxFilter_ThresholdMax.PreviewKeyDown += new KeyEventHandler(OnTextBox_PreviewKeyDown);
                this._listItem_textBoxFilter_ThresholdMax = new ConfgListItem(
                    "Фильтр по порогам",
                    "Верхний порог",
                    textBoxFilter_ThresholdMax,
                    "");

                TextBox textBoxFilter_ThresholdMin = new TextBox();
                textBoxFilter_ThresholdMin.MaxLength = 12;
                textBoxFilter_ThresholdMin.SetBinding(TextBox.TextProperty, new Binding("Filter_ThresholdMin") { Source = this });
                textBoxFilter_ThresholdMin.PreviewKeyDown += new KeyEventHandler(OnTextBox_PreviewKeyDown);
                this._listItem_textBoxFilter_ThresholdMin = new ConfgListItem(
                    "Фильтр по порогам",
                    "Нижний порог",
                    textBoxFilter_ThresholdMin,
                    "");
            }
        }
        /// <summary>
        /// Rebinds the reused editors to a new model: the row list is rebuilt in a fixed order, and
        /// a PropertyChanged is raised for each added row's property because neither the setters
        /// nor the model notify on their own. An AnalogIn channel whose firmware supports the first
        /// calibration block gets 13 rows (type, A to D, eight filter rows); every other case gets
        /// the eight filter rows.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model, bool isSelected)
        {
            // start filling
            _sibTelemViewModelColl.Clear();
            _model = model;
            // Assigned directly rather than through IsSelected, so SibTelemTypeSaved is not
            // rewritten here.
            _isSelected = isSelected;

            // In
            {
                if (_telemType == TelemType.AnalogIn)
                {
                    // The first calibration block's firmware support alone gates all five input
                    // rows, including B to D.
                    if (model.Config.BlockSibCalib_1_0.IsSupportedByFirmware)
                    {
                        // In
                        this._sibTelemViewModelColl.Add(this._listItem_comboBoxIn_Type);
                        // When the bound combo re-reads In_Type, its getter also runs
                        // ComboEnabledApply, so the A to D combos get their enabled state as they
                        // are added.
                        this.OnPropertyChanged("In_Type");
                        this._sibTelemViewModelColl.Add(this._listItem_comboBoxIn_A);
                        this.OnPropertyChanged("In_A");
                        this._sibTelemViewModelColl.Add(this._listItem_comboBoxIn_B);
                        this.OnPropertyChanged("In_B");
                        this._sibTelemViewModelColl.Add(this._listItem_comboBoxIn_C);
                        this.OnPropertyChanged("In_C");
                        this._sibTelemViewModelColl.Add(this._listItem_comboBoxIn_D);
                        this.OnPropertyChanged("In_D");
                    }
                }
            }

            // Filter
            {
                // Filter rows appear in the order time, deviation, threshold;
                // OnTextBox_PreviewKeyDown uses this list order for its Up and Down moves.
                this._sibTelemViewModelColl.Add(this._listItem_comboBoxFilter_TimeEna);
                this.OnPropertyChanged("Filter_TimeEna");
                this._sibTelemViewModelColl.Add(this._listItem_textBoxFilter_TimeMax);
                this.OnPropertyChanged("Filter_TimeMax");

                this._sibTelemViewModelColl.Add(this._listItem_comboBoxFilter_DeviationEna);
                this.OnPropertyChanged("Filter_DeviationEna");
                this._sibTelemViewModelColl.Add(this._listItem_textBoxFilter_DeviationDelta);
                this.OnPropertyChanged("Filter_DeviationDelta");
                this._sibTelemViewModelColl.Add(this._listItem_textBoxFilter_DeviationTimeMin);
                this.OnPropertyChanged("Filter_DeviationTimeMin");

                this._sibTelemViewModelColl.Add(this._listItem_comboBoxFilter_ThresholdEna);
                this.OnPropertyChanged("Filter_ThresholdEna");
                this._sibTelemViewModelColl.Add(this._listItem_textBoxFilter_ThresholdMax);
                this.OnPropertyChanged("Filter_ThresholdMax");
                this._sibTelemViewModelColl.Add(this._listItem_textBoxFilter_ThresholdMin);
                this.OnPropertyChanged("Filter_ThresholdMin");
            }

            // Set group description.
            // It will be applied the first time when the collection view is used.
            ICollectionView view = CollectionViewSource.GetDefaultView(this._sibTelemViewModelColl);
            // GetDefaultView returns the same view for this collection on each call, so the
            // descriptions are cleared first; without that, repeated ApplyViewModel calls would
            // stack duplicate Category groupings.
            if (view != null)
            {
                view.GroupDescriptions.Clear();
                view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            }
        }
        /// <summary>
        /// Disables the A to D combos when the input is internal and enables them when it is
        /// external. These fields exist only on an AnalogIn instance, and the only In_Type binding
        /// is created for that instance.
        /// </summary>
        private void ComboEnabledApply(bool isIntern)
        {
            _comboBoxIn_A.IsEnabled = !isIntern;
            _comboBoxIn_B.IsEnabled = !isIntern;
            _comboBoxIn_C.IsEnabled = !isIntern;
            _comboBoxIn_D.IsEnabled = !isIntern;
        }
        /// <summary>
        /// Keyboard navigation among the text boxes of this list, in list order with wraparound;
        /// combo rows are skipped because only rows whose Content is a TextBox are considered.
        /// </summary>
        void OnTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handle key
                
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                TextBox tbUp = null;
                TextBox tbCurrent = null;
                TextBox tbDown = null;

                TextBox tbFirst = null;
                TextBox tbLast = null;
                // One pass finds the first and last boxes, the box just before the sender (tbUp)
                // and the box just after it (tbDown).
                foreach (ConfgListItem item in _sibTelemViewModelColl)
                {
                    TextBox textBox = item.Content as TextBox;
                    if (textBox != null)
                    {
                        if (tbFirst == null)
                        {
                            tbFirst = textBox;
                        }
                        tbLast = textBox;

                        if (textBox == tb)
                        {
                            tbCurrent = textBox;
                        }
                        else if (tbCurrent == null)
                        {
                            // Overwritten for each box seen before the sender, so it ends as the
                            // nearest preceding one.
                            tbUp = textBox;
                        }
                        else if (tbDown == null)
                        {
                            tbDown = textBox;
                        }
                    }
                }

                TextBox tbShift = null;
                // Example with the five filter boxes TimeMax, DeviationDelta, DeviationTimeMin,
                // ThresholdMax, ThresholdMin: Up in TimeMax finds no tbUp and wraps to
                // ThresholdMin; Down in ThresholdMin finds no tbDown and wraps to TimeMax.
                if (e.Key == Key.Up)
                {
                    tbShift = (tbUp != null) ? tbUp : tbLast;
                }
                else if ((e.Key == Key.Down) || (e.Key == Key.Return) || (e.Key == Key.Tab))
                {
                    // Return and Tab count as Down; Tab is matched whatever modifier is held, so
                    // Shift+Tab also moves forward.
                    tbShift = (tbDown != null) ? tbDown : tbFirst;
                }

                // With a single box the target is the sender itself, so the key is left unhandled
                // and the box's own handling applies.
                if ((tbShift != null) && (tbShift != tb))
                {
                    tbShift.SelectAll();
                    tbShift.Focus();
                    // Marking the key handled stops the text box and default focus navigation from
                    // also processing it; moving focus away from the sender also lets its Text
                    // binding push the typed value to the model.
                    e.Handled = true;
                }
            }
        }
        #endregion
    }
    #endregion
}
