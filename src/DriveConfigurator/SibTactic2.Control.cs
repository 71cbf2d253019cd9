/*
 * Binds the device model's tactic configuration to the WPF screen for the device's inputs and
 * outputs, and drives relay commands and a telemetry filter panel from it. Each input or output
 * row gets a view model tied to one index; its properties turn enum values into display text
 * through SharpLib.Attributes.ToText, and turn selected text back into enum values. Those setters
 * write straight into the model's Config blocks and set IsDirty. SibTactic2Control rebuilds its
 * row collections whenever its Model dependency property changes, and button, selection and
 * checkbox handlers read the current Model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
namespace DriveConfigurator
{
    /// <summary>
    /// Row view model for one tactic input. Until ApplyViewModel supplies a model, getters return
    /// "", null, false or Collapsed and setters do nothing. The index must lie in 0..IN_COUNT-1,
    /// because it indexes both the option lists and BlockSibTactic.In.
    /// </summary>
    public class InViewModel : SharpLib.ModuleNotifyBase
    {
        private SharpLib.MirevelDeviceModel _model;
        private int _index;
        /// <summary>
        /// One option list per input position. Each instance fills all of them but exposes only the
        /// entry at its own index, so different inputs offer different tactic choices.
        /// </summary>
        private List<string>[] _tacticItems;
        /// <summary>
        /// Text of every InputDuration value, in Enum.GetValues order; shared by all tactics except
        /// Pulse.
        /// </summary>
        private List<string> _durationItems;
        public int Index
        {
            get { return _index; }
        }
        /// <summary>
        /// One-based number for display; index 0 shows as 1.
        /// </summary>
        public int Number
        {
            get { return _index + 1; }
        }
        /// <summary>
        /// Returns the same list instance that ApplyViewModel later clears and refills, so a bound
        /// view sees the rebuilt options for index 1 without a new list.
        /// </summary>
        public List<string> TacticItems
        {
            get
            {
                return _tacticItems[_index];
            }
        }
        /// <summary>
        /// Maps between the display text of an InputTactic and the stored tactic. The setter
        /// compares the text with each known tactic's text in turn; text that matches none of them
        /// is ignored.
        /// </summary>
        public string TacticItemSelected
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTactic != null)
                    return SharpLib.Attributes.ToText(_model.Config.BlockSibTactic.In[_index].Tactic);
                return "";
            }
            set
            {
                if (_model == null || value == null)
                    return;
                if (_model.Config.BlockSibTactic != null)
                {
                    // None marks unmatched text and is never written to the model.
                    SharpLib.InputTactic tactic = SharpLib.InputTactic.None;
                    if (value == SharpLib.Attributes.ToText(SharpLib.InputTactic.StaffMode))
                        tactic = SharpLib.InputTactic.StaffMode;
                    else if (value == SharpLib.Attributes.ToText(SharpLib.InputTactic.Guard))
                        tactic = SharpLib.InputTactic.Guard;
                    else if (value == SharpLib.Attributes.ToText(SharpLib.InputTactic.Digital))
                        tactic = SharpLib.InputTactic.Digital;
                    else if (value == SharpLib.Attributes.ToText(SharpLib.InputTactic.PressButton))
                        tactic = SharpLib.InputTactic.PressButton;
                    else if (value == SharpLib.Attributes.ToText(SharpLib.InputTactic.Ignition))
                        tactic = SharpLib.InputTactic.Ignition;
                    else if (value == SharpLib.Attributes.ToText(SharpLib.InputTactic.Pulse))
                        tactic = SharpLib.InputTactic.Pulse;
                    // Writes and sets IsDirty only on a real change, so reselecting the current
                    // tactic leaves the configuration clean.
                    if (_model.Config.BlockSibTactic.In[_index].Tactic != tactic)
                        if (tactic != SharpLib.InputTactic.None)
                        {
                            _model.Config.BlockSibTactic.In[_index].Tactic = tactic;
                            _model.Config.BlockSibTactic.IsDirty = true;

                            // Time means a duration code for most tactics but a pulse count for
                            // Pulse, so every property derived from Time or from the tactic is
                            // re-read after a change.
                            OnPropertyChanged("ImpulseCount");
                            OnPropertyChanged("DurationItemSelected");
                            OnPropertyChanged("ImpulseVisibility");
                            OnPropertyChanged("ImpulseVisibilityInverted");
                        }
                }
            }
        }
        public List<string> DurationItems
        {
            get
            {
                return _durationItems;
            }
        }
        /// <summary>
        /// Shows Time as InputDuration text. For tactics other than Pulse it returns null when that
        /// text matches no defined duration, so the selector shows no selection rather than an
        /// unknown value.
        /// </summary>
        public string DurationItemSelected
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTactic != null)
                {
                    // Time is a UInt16 cast directly to the enum. For example, a stored 3 becomes
                    // whatever InputDuration member has numeric value 3, if one exists.
                    string res = SharpLib.Attributes.ToText((SharpLib.InputDuration)_model.Config.BlockSibTactic.In[_index].Time);
                    // Pulse is exempt from the check because its Time holds a count that need not
                    // match any duration value.
                    if (_model.Config.BlockSibTactic.In[_index].Tactic != SharpLib.InputTactic.Pulse)
                    {
                        bool is_found = false;
                        foreach (SharpLib.InputDuration dur in Enum.GetValues(typeof(SharpLib.InputDuration)))
                            if (res == SharpLib.Attributes.ToText(dur))
                            {
                                is_found = true;
                                break;
                            }
                        if (!is_found) return null;
                    }
                    return res;
                }
                return null;
            }
            set
            {
                if (_model == null || value == null)
                    return;
                // Stores the numeric value of the first duration whose text equals the selection;
                // text with no match changes nothing and leaves IsDirty unset.
                if (_model.Config.BlockSibTactic != null)
                    foreach (SharpLib.InputDuration dur in Enum.GetValues(typeof(SharpLib.InputDuration)))
                        if (value == SharpLib.Attributes.ToText(dur))
                        {
                            _model.Config.BlockSibTactic.In[_index].Time = (UInt16)dur;
                            _model.Config.BlockSibTactic.IsDirty = true;
                            break;
                        }
            }
        }
        public bool FlagInvert
        {
            get { return _model != null
                && _model.Config.BlockSibTactic != null
                && _model.Config.BlockSibTactic.In[_index].Invert;
            }
            set
            {
                if (_model == null)
                    return;
                if (_model.Config.BlockSibTactic != null)
                {
                    _model.Config.BlockSibTactic.In[_index].Invert = value;
                    _model.Config.BlockSibTactic.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Visible only when this input's tactic is Pulse; the pulse-count field and the duration
        /// selector switch on this property and its inverse.
        /// </summary>
        public Visibility ImpulseVisibility
        {
            get
            {
                if (_model != null 
                    && _model.Config.BlockSibTactic != null
                    && _model.Config.BlockSibTactic.In[_index].Tactic == SharpLib.InputTactic.Pulse )
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility ImpulseVisibilityInverted
        {
            get
            {
                return ImpulseVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Shares the Time field with DurationItemSelected. It shows Time as a plain number and
        /// parses entered text into Time.
        /// </summary>
        public string ImpulseCount
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTactic != null)
                    return _model.Config.BlockSibTactic.In[_index].Time.ToString();
                return "";
            }
            set
            {
                if (_model == null)
                    return;
                if (_model.Config.BlockSibTactic != null && value != null)
                {
                    ushort res = SharpLib.ExtensionString.ToUInt16Ex(value);
                    // Clamps the value to 1..999. For example, a parsed 0 is stored as 1, and 1500
                    // as 999.
                    if (res < 1) res = 1;
                    if (res > 999) res = 999;
                    _model.Config.BlockSibTactic.In[_index].Time = res;
                    _model.Config.BlockSibTactic.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Fills the option lists by position. Position 0 offers StaffMode and Guard; position 1
        /// offers Guard, Digital and Pulse; position 2 offers only PressButton; position 3 offers
        /// only Ignition.
        /// </summary>
        public InViewModel(int index)
        {
            _index = index;
            _tacticItems = new List<string>[SharpLib.DeviceBlockSibTactic.IN_COUNT];
            for (int n = 0; n < SharpLib.DeviceBlockSibTactic.IN_COUNT; n++)
                _tacticItems[n] = new List<string>();
            _tacticItems[0].Add(SharpLib.Attributes.ToText(SharpLib.InputTactic.StaffMode));
            _tacticItems[0].Add(SharpLib.Attributes.ToText(SharpLib.InputTactic.Guard));
            _tacticItems[1].Add(SharpLib.Attributes.ToText(SharpLib.InputTactic.Guard));
            _tacticItems[1].Add(SharpLib.Attributes.ToText(SharpLib.InputTactic.Digital));
            _tacticItems[1].Add(SharpLib.Attributes.ToText(SharpLib.InputTactic.Pulse));
            _tacticItems[2].Add(SharpLib.Attributes.ToText(SharpLib.InputTactic.PressButton));
            _tacticItems[3].Add(SharpLib.Attributes.ToText(SharpLib.InputTactic.Ignition));
            _durationItems = new List<string>();
            foreach (SharpLib.InputDuration dur in Enum.GetValues(typeof(SharpLib.InputDuration)))
            {
                _durationItems.Add(SharpLib.Attributes.ToText(dur));
            }
        }
        /// <summary>
        /// Attaches the model and adjusts position 1's options to the device. It must run before
        /// the properties reflect the device; passing null detaches the model and leaves the lists
        /// as they were.
        /// </summary>
        public void ApplyViewModel(SharpLib.MirevelDeviceModel model)
        {
            _model = model;
            if (model != null)
            {
                // Rebuilds the list in place so that repeated calls never duplicate entries.
                _tacticItems[1].Clear();
                // 2 digi ins
                _tacticItems[1].Add(SharpLib.Attributes.ToText(SharpLib.InputTactic.Guard));
                _tacticItems[1].Add(SharpLib.Attributes.ToText(SharpLib.InputTactic.Digital));
                // 3rd analog pulse in
                if (model.Config.BlockSibTactic.IsPulseInSupported)
                    _tacticItems[1].Add(SharpLib.Attributes.ToText(SharpLib.InputTactic.Pulse));
                else if (_model.Config.BlockSibTactic.In[_index].Tactic == SharpLib.InputTactic.Pulse)
                {
                    // If the device lacks pulse input but this input is stored as Pulse, it falls
                    // back to Guard and marks the block dirty, so the stored tactic stays within
                    // the offered options.
                    _model.Config.BlockSibTactic.In[_index].Tactic = SharpLib.InputTactic.Guard;
                    _model.Config.BlockSibTactic.IsDirty = true;
                }


            }
        }
    }
    /// <summary>
    /// Row view model for one tactic output. It works like the input version, but it never changes
    /// options per device, and it uses OutputDuration with no pulse mode.
    /// </summary>
    public class OutViewModel : SharpLib.ModuleNotifyBase
    {
        private SharpLib.MirevelDeviceModel _model;
        private int _index;
        private List<string>[] _tacticItems;
        private List<string> _durationItems;
        public int Index
        {
            get { return _index; }
        }
        public int Number
        {
            get { return _index + 1; }
        }
        public List<string> TacticItems
        {
            get
            {
                return _tacticItems[_index];
            }
        }
        /// <summary>
        /// Text that matches none of the four known output tactics leaves tactic as Unknow, and the
        /// check below then skips the write.
        /// </summary>
        public string TacticItemSelected
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTactic != null)
                    return SharpLib.Attributes.ToText(_model.Config.BlockSibTactic.Out[_index].Tactic);
                return "";
            }
            set
            {
                if (_model == null || value == null)
                    return;
                if (_model.Config.BlockSibTactic != null)
                {
                    SharpLib.OutputTactic tactic = SharpLib.OutputTactic.Unknow;
                    if (value == SharpLib.Attributes.ToText(SharpLib.OutputTactic.SibirIgnition))
                        tactic = SharpLib.OutputTactic.SibirIgnition;
                    else if (value == SharpLib.Attributes.ToText(SharpLib.OutputTactic.Remote))
                        tactic = SharpLib.OutputTactic.Remote;
                    else if (value == SharpLib.Attributes.ToText(SharpLib.OutputTactic.SibirPump))
                        tactic = SharpLib.OutputTactic.SibirPump;
                    else if (value == SharpLib.Attributes.ToText(SharpLib.OutputTactic.SibirMode))
                        tactic = SharpLib.OutputTactic.SibirMode;
                    if (_model.Config.BlockSibTactic.Out[_index].Tactic != tactic)
                        if (tactic != SharpLib.OutputTactic.Unknow)
                        {
                            _model.Config.BlockSibTactic.Out[_index].Tactic = tactic;
                            _model.Config.BlockSibTactic.IsDirty = true;
                            // Only IsControlBtnVisible depends on the output tactic, so it is the
                            // only property re-announced.
                            OnPropertyChanged("IsControlBtnVisible");
                        }
                }
            }
        }
        public List<string> DurationItems
        {
            get
            {
                return _durationItems;
            }
        }
        /// <summary>
        /// Returns null when the stored Time, cast to OutputDuration, has text that equals no
        /// defined duration's text.
        /// </summary>
        public string DurationItemSelected
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTactic != null)
                {
                    string res = SharpLib.Attributes.ToText((SharpLib.OutputDuration)_model.Config.BlockSibTactic.Out[_index].Time);
                    bool is_found = false;
                    foreach (SharpLib.OutputDuration dur in Enum.GetValues(typeof(SharpLib.OutputDuration)))
                        if (res == SharpLib.Attributes.ToText(dur))
                        {
                            is_found = true;
                            break;
                        }
                    if (!is_found)
                        return null;
                    return res;
                }
                return null;
            }
            set
            {
                if (_model == null || value == null)
                    return;
                if (_model.Config.BlockSibTactic != null)
                    foreach (SharpLib.OutputDuration dur in Enum.GetValues(typeof(SharpLib.OutputDuration)))
                        if (value == SharpLib.Attributes.ToText(dur))
                        {
                            _model.Config.BlockSibTactic.Out[_index].Time = (UInt16)dur;
                            _model.Config.BlockSibTactic.IsDirty = true;
                            break;
                        }
            }
        }
        public bool FlagInvert
        {
            get
            {
                return _model != null
                    && _model.Config.BlockSibTactic != null
                    && _model.Config.BlockSibTactic.Out[_index].Invert;
            }
            set
            {
                if (_model == null)
                    return;
                if (_model.Config.BlockSibTactic != null)
                {
                    _model.Config.BlockSibTactic.Out[_index].Invert = value;
                    _model.Config.BlockSibTactic.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Visible only for the Remote tactic, which puts the manual relay buttons on this row.
        /// </summary>
        public Visibility IsControlBtnVisible
        {
            get
            {
                if (_model != null && _model.Config.BlockSibTactic != null)
                {
                    return _model.Config.BlockSibTactic.Out[_index].Tactic == SharpLib.OutputTactic.Remote ?
                        Visibility.Visible : Visibility.Collapsed;
                }
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Position 0 pairs SibirIgnition with Remote, position 1 pairs SibirPump with Remote, and
        /// position 2 pairs SibirMode with Remote.
        /// </summary>
        public OutViewModel(int index)
        {
            _index = index;
            _tacticItems = new List<string>[SharpLib.DeviceBlockSibTactic.OUT_COUNT];
            for (int n = 0; n < SharpLib.DeviceBlockSibTactic.OUT_COUNT; n++)
                _tacticItems[n] = new List<string>();
            _tacticItems[0].Add(SharpLib.Attributes.ToText(SharpLib.OutputTactic.SibirIgnition));
            _tacticItems[0].Add(SharpLib.Attributes.ToText(SharpLib.OutputTactic.Remote));
            _tacticItems[1].Add(SharpLib.Attributes.ToText(SharpLib.OutputTactic.SibirPump));
            _tacticItems[1].Add(SharpLib.Attributes.ToText(SharpLib.OutputTactic.Remote));
            _tacticItems[2].Add(SharpLib.Attributes.ToText(SharpLib.OutputTactic.SibirMode));
            _tacticItems[2].Add(SharpLib.Attributes.ToText(SharpLib.OutputTactic.Remote));
            _durationItems = new List<string>();
            foreach (SharpLib.OutputDuration dur in Enum.GetValues(typeof(SharpLib.OutputDuration)))
            {
                _durationItems.Add(SharpLib.Attributes.ToText(dur));
            }
        }
        /// <summary>
        /// Only attaches the model; none of the options depend on the device.
        /// </summary>
        public void ApplyViewModel(SharpLib.MirevelDeviceModel model)
        {
            _model = model;
        }
    }
    public partial class SibTactic2Control : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Keeps row view models across model changes, indexed by input or output number, so
        /// SetModel reuses each instance and only rebinds it to the new model.
        /// </summary>
        private In2ViewModel[] _inViewModelAll;
        private ObservableCollection<In2ViewModel> _inViewModelColl;

        private Out2ViewModel[] _outViewModelAll;
        private ObservableCollection<Out2ViewModel> _outViewModelColl;

        public SharpLib.MirevelDeviceModel Model
        {
            get { return (SharpLib.MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Every assignment, including null, goes through OnModelPropertyChanged and rebuilds the
        /// rows.
        /// </summary>
        public static DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(SharpLib.MirevelDeviceModel), typeof(SibTactic2Control),
                new PropertyMetadata(OnModelPropertyChanged));

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SharpLib.MirevelDeviceModel model = (SharpLib.MirevelDeviceModel)e.NewValue;
            (sender as SibTactic2Control).SetModel(model);
        }
        /// <summary>
        /// Clears both row collections and the filter panel before rebuilding, so no row or
        /// telemetry channel from the previous device survives.
        /// </summary>
        private void SetModel(SharpLib.MirevelDeviceModel model)
        {
            _inViewModelColl.Clear();
            _outViewModelColl.Clear();
            
            // The telemetry filter stays empty until an input row is selected.
            PART_telemFilterControl.TelemChannel = -1;
            PART_telemFilterControl.Model = null;


            if (model != null)
            {
                // These two device types count 2 inputs in the first range; all others count 4.
                // The same rule picks the group name here and the telemetry input group on
                // selection.
                int cnt_in = model.Typ == SharpLib.MirevelDeviceTyp.Mirag_DT_02 || model.Typ == SharpLib.MirevelDeviceTyp.Mirag_DT_03 ? 2 : 4;
                for (int n = 0; n < SharpLib.DeviceBlockIns.INS_COUNT; n++)
                {
                    // On the two smaller device types, inputs 6 to 9 get no row.
                    if( ! ((model.Typ == SharpLib.MirevelDeviceTyp.Mirag_DT_02 || model.Typ == SharpLib.MirevelDeviceTyp.Mirag_DT_03) && (n == 6 || n == 7 || n == 8 || n == 9)) )
                    {
                        if (_inViewModelAll[n] == null)
                            _inViewModelAll[n] = new In2ViewModel(n);
                        // Indices above cnt_in get the first group name and the rest get the
                        // second. For example, with cnt_in 2, inputs 0 to 2 fall in the second
                        // group and input 3 onward in the first.
                        _inViewModelAll[n].Name = n > cnt_in ? "Универсальные" : "Цифровые";
                        _inViewModelAll[n].ApplyViewModel(model);
                        _inViewModelColl.Add(_inViewModelAll[n]);
                    }
                }
                for (int n = 0; n < SharpLib.DeviceBlockOutputs.OUTPUTS_COUNT; n++)
                {
                    if (_outViewModelAll[n] == null)
                        _outViewModelAll[n] = new Out2ViewModel(n);
                    _outViewModelAll[n].ApplyViewModel(model);
                    _outViewModelColl.Add(_outViewModelAll[n]);
                }
                PART_listViewIn.DataContext = _inViewModelColl;
                PART_listViewOut.DataContext = _outViewModelColl;
                // Groups the input list by each row's Name property, so the view shows the two
                // input ranges under separate headers.
                ICollectionView collView = CollectionViewSource.GetDefaultView(_inViewModelColl);
                if (collView != null)
                {
                    collView.GroupDescriptions.Clear();
                    collView.GroupDescriptions.Add(new PropertyGroupDescription("Name"));
                }
            }
            else
            {
                // Only the input list has its DataContext cleared; the output list keeps its now
                // empty collection.
                PART_listViewIn.DataContext = null;
            }
        }

        public SibTactic2Control()
        {
            _inViewModelColl = new ObservableCollection<In2ViewModel>();
            _inViewModelAll = new In2ViewModel[SharpLib.DeviceBlockIns.INS_COUNT];
            _outViewModelColl = new ObservableCollection<Out2ViewModel>();
            _outViewModelAll = new Out2ViewModel[SharpLib.DeviceBlockOutputs.OUTPUTS_COUNT];
            InitializeComponent();
        }
        private void PART_buttonActivate_Click(object sender, RoutedEventArgs e)
        {
            RelayAction(SharpLib.DeviceBaseOperation.RelayActivate, sender as System.Windows.Controls.Button);
        }
        private void PART_buttonDeactivate_Click(object sender, RoutedEventArgs e)
        {
            RelayAction(SharpLib.DeviceBaseOperation.RelayDeactivate, sender as System.Windows.Controls.Button);
        }
        private void PART_buttonPulse_Click(object sender, RoutedEventArgs e)
        {
            RelayAction(SharpLib.DeviceBaseOperation.RelayPulse, sender as System.Windows.Controls.Button);
        }
        /// <summary>
        /// Reads the relay number from the clicked button's Tag. int.Parse throws if the Tag text
        /// is not an integer. With a model present, it runs the operation in a modal write/read
        /// window.
        /// </summary>
        private void RelayAction(SharpLib.DeviceBaseOperation relayOperation, Button button)
        {
            int relay_index  = int.Parse(button.Tag.ToString());

            SharpLib.MirevelDeviceModel model = this.Model;
            if (model == null)
            {
                SharpLib.WindowMessageBox.ShowError("Не выбрано устройство");

            }
            else
            {
                SharpLib.WindowWriteReadBase wnd = new SharpLib.WindowWriteReadBase(relayOperation, model);
                wnd.RelayIndexGlobal = relay_index;
                wnd.ShowDialog();
            }
        }

        /// <summary>
        /// Points the telemetry filter panel at the first selected input. If no model or no
        /// telemetry channel block exists, the panel keeps its current state.
        /// </summary>
        private void PART_listViewUserSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SharpLib.MirevelDeviceModel model = this.Model;
            if (model == null || model.Config.BlockSibTelem2Channels == null)
                return;
            List<In2ViewModel> vms = new List<In2ViewModel>();
            foreach (In2ViewModel vm in PART_listViewIn.SelectedItems)
                vms.Add(vm);
            if (vms.Count > 0)
            {
                In2ViewModel vm = vms[0];
                int cnt_in = model.Typ == SharpLib.MirevelDeviceTyp.Mirag_DT_02 || model.Typ == SharpLib.MirevelDeviceTyp.Mirag_DT_03 ? 2 : 4;
                int telem_index;
                // Indices above cnt_in are looked up in group Ins2 and the rest in Ins1. For
                // example, with cnt_in 4, input 5 uses Ins2 and input 4 uses Ins1.
                if (vm.Index > cnt_in)
                    telem_index = model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)SharpLib.BlockSibTelem2.InputGroup.Ins2, (byte)vm.Index);
                else
                    telem_index = model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)SharpLib.BlockSibTelem2.InputGroup.Ins1, (byte)vm.Index);



                // Resets the panel first, so an input without a telemetry channel leaves it empty
                // instead of showing the previous input.
                PART_telemFilterControl.InIndex = -1;
                PART_telemFilterControl.TelemChannel = -1;
                PART_telemFilterControl.Model = null;

                // A negative result means no channel is mapped for this input.
                if (telem_index >= 0)
                {
                    PART_telemFilterControl.InIndex = vm.Index;
                    PART_telemFilterControl.TelemChannel = telem_index;
                    PART_telemFilterControl.Model = model;
                }
            }
        }

        /// <summary>
        /// Makes the checkbox's row the current item of the grouped input view, using the Tag value
        /// as the position.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chck = sender as CheckBox;
            if (chck != null)
            {
                UInt32 index = SharpLib.ExtensionObject.ToUInt32Ex(chck.Tag);
                ICollectionView collView = CollectionViewSource.GetDefaultView(_inViewModelColl);
                if (collView != null)
                {
                    // Moves off any item first, so the next move always changes position and
                    // raises the current-item notifications, even for the row that was already
                    // current.
                    collView.MoveCurrentToPosition(-1);
                    // Clamps an out-of-range index to the last row; for example, Tag 9 with 5 rows
                    // selects position 4. An empty list gives 0.
                    if (index >= _inViewModelColl.Count)
                        index = _inViewModelColl.Count > 0 ? (uint)(_inViewModelColl.Count - 1) : 0;
                    collView.MoveCurrentToPosition((int)index);
                }
            }
        }
    }
}
