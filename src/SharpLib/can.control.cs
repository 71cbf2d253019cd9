/*
 * Shows a device's CAN settings: state and speed combo boxes bound to this control, and a list of
 * per-channel CanViewModel rows whose checkboxes put channels into telemetry. Assigning Model runs
 * SetModel, which points the fixed set of channel view models at the new device and resets the
 * DataContexts so the bindings read again. Selecting or focusing the list reports the first
 * selected channel's telemetry index through CallbackTelemetrySelectionChanged. Wheel events over
 * the list are forwarded to its parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Interaction logic for can.control.xaml
    /// </summary>
    public partial class CanControl : UserControl
    {
        #region Properties
        private MirevelDeviceModel _model;

        /// <summary>
        /// Holds one view model per CAN channel, created once in the constructor and reused for
        /// every device. _canViewModelColl is the visible list and is filled only while a model is
        /// set.
        /// </summary>
        private ObservableCollection<CanViewModel> _canViewModelAll;
        private ObservableCollection<CanViewModel> _canViewModelColl;

        public TelemetrySelectionChangedHandler CallbackTelemetrySelectionChanged { get; set; }

        public ObservableCollection<CanViewModel> CansViewModelColl { get { return _canViewModelColl; } }

   
        //Информация о работе CAN-контроллера
        public List<String> StateItems { get; set; }
        public String StateItemSelected
        {
            get
            {
                if (_model == null)
                    return "";

                if (_model.Config.BlockCan == null)
                    return "";

                // Zero reads as off, and any non-zero state reads as on.
                return (_model.Config.BlockCan.CanState == 0) ? "Выкл." : "Вкл.";
            }
            set
            {
                if (_model == null)
                    return;

                if (value == null)
                    return;

                if (_model.Config.BlockCan == null)
                    return;

                // Only the exact text "Выкл." stores 0; any other string stores 1.
                byte state = (value == "Выкл.") ? (byte)0 : (byte)1;

                if (state != _model.Config.BlockCan.CanState)
                {
                    _model.Config.BlockCan.CanState = state;
                    _model.Config.BlockCan.IsDirty = true;
                }
            }
        }

        //Скорость передачи по CAN-шине, [Кбит/сек]
        public List<String> SpeedItems { get; set; }

        public String SpeedItemSelected
        {
            get
            {
                if (_model == null)
                    return "";

                if (_model.Config.BlockCan == null)
                    return "";

                // The stored baud rate is cast to MirevelCanSpeed and shown through ToText. This
                // is the same text SpeedItems is built from, so the combo box can match it.
                return ((MirevelCanSpeed)_model.Config.BlockCan.CanBaudrate).ToText();
            }
            set
            {
                if (_model == null)
                    return;

                if (value == null)
                    return;

                if (_model.Config.BlockCan == null)
                    return;

                // Finds the enum member whose ToText equals the text and stores that member's
                // value. Text that matches no member leaves the baud rate unchanged.
                foreach (MirevelCanSpeed item in Enum.GetValues(typeof(MirevelCanSpeed)))
                {
                    if (value == item.ToText())
                    {

                        if (_model.Config.BlockCan.CanBaudrate != (uint)item)
                        {
                            _model.Config.BlockCan.CanBaudrate = (uint)item;
                            _model.Config.BlockCan.IsDirty = true;
                        }
                        return;
                    }
                }
            }
        }

        #endregion


        #region DependencyProperty
        //Значение по умолчанию самого свойства
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)this.GetValue(ModelProperty); }
            set { this.SetValue(ModelProperty, value); }
        }
        public static DependencyProperty ModelProperty;

        //Что делать когда зависимострное свойство изменилось
        private static void OnModelPropertyChanged(
        DependencyObject sender,
        DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as CanControl).SetModel(model);
        }

        //Регистрируем наше свойство как зависимостное
        static CanControl()
        {
            ModelProperty =
            DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(CanControl),
            new PropertyMetadata(
                new PropertyChangedCallback(OnModelPropertyChanged)));
        }
        #endregion

        #region Constructor
        public CanControl()
        {
            //CAN-контроллер
            StateItems = new List<string>()
            {
                "Выкл.", 
                "Вкл."
            };

            //Скорость CAN-обмена
            SpeedItems = new List<string>();
            // Builds the speed list from every MirevelCanSpeed member in enum order, so the combo
            // box and the setter's reverse lookup use the same strings.
            foreach (MirevelCanSpeed item in Enum.GetValues(typeof(MirevelCanSpeed)))
            {
                SpeedItems.Add(item.ToText());
            }

            _canViewModelColl = new ObservableCollection<CanViewModel>();

            _canViewModelAll = new ObservableCollection<CanViewModel>();
            // The channel list has a fixed length of MirevelDiagBlockCan.CAN_COUNT, and each
            // CanViewModel keeps its index for its whole life.
            for (int i = 0; i < MirevelDiagBlockCan.CAN_COUNT; i++)
            {
                _canViewModelAll.Add(new CanViewModel(i));
            }

            // The item lists and view models are created before InitializeComponent, so they
            // already exist when the XAML elements are built.
            InitializeComponent();
        }
        #endregion

        private void SetModel(MirevelDeviceModel model)
        {
            // CanControl raises no change notifications of its own. Clearing and then setting
            // DataContext, and the combo boxes' own DataContext, is what makes the bindings read
            // StateItemSelected and SpeedItemSelected again for the new model.
            DataContext = null;
            _canViewModelColl.Clear();

            _model = model;
            PART_comboBoxState.DataContext = null;
            PART_comboBoxSpeed.DataContext = null;
            if (model != null)
            {
                // Each channel view model is pointed at the model before it is shown. With a null
                // model, the list stays empty and the combo boxes stay unbound.
                for (int i = 0; i < MirevelDiagBlockCan.CAN_COUNT; i++)
                {
                    _canViewModelAll[i].ApplyViewModel(_model);
                    _canViewModelColl.Add(_canViewModelAll[i]);
                }

                DataContext = this;
                PART_comboBoxState.DataContext = this;
                PART_comboBoxSpeed.DataContext = this;
            }

        }

        private void PART_listViewUserSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var model = Model;
            if (model == null)
                return;

            if (model.Config.BlockSibTelem2Channels == null)
                return;

            // Only the first selected row is reported. Its index from TelemetryChannelIndexGet is
            // passed on as returned, a negative value included.
            var listSelectedItems = new List<CanViewModel>();
            foreach (CanViewModel item in PART_listViewCans.SelectedItems)
            {
                listSelectedItems.Add(item);
            }

            if (listSelectedItems.Count > 0)
            {
                if (CallbackTelemetrySelectionChanged != null)
                {
                    var index = model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.TmCan, (byte)listSelectedItems[0].Index);
                    CallbackTelemetrySelectionChanged(model, index);
                }
            }
        }

        private void PART_listViewCans_GotFocus(object sender, RoutedEventArgs e)
        {
            // The selection handler ignores its arguments, so focus reuses it by passing null for
            // both.
            PART_listViewUserSelectionChanged(null, null);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {


            var chb = sender as CheckBox;
            if (chb != null)
            {
                // The checkbox Tag carries the row position, which ToUInt32Ex converts to a
                // number.
                int positionListView = (int)chb.Tag.ToUInt32Ex();

                //Активируем строку ListView
                var coll = CollectionViewSource.GetDefaultView(_canViewModelColl);
                if (coll != null)
                {
                    // Moving to -1 first makes the next move a real change, even when that row was
                    // already current.
                    coll.MoveCurrentToPosition(-1);

                    // A position past the end is clamped to the last row, or to 0 for an empty
                    // list. With 4 rows, position 7 becomes 3.
                    if (positionListView >= _canViewModelColl.Count)
                    {
                        positionListView = (_canViewModelColl.Count > 0) ? (_canViewModelColl.Count - 1) : 0;
                    }

                    coll.MoveCurrentToPosition(positionListView);
                }
            }
        }

        /// <summary>
        /// A ListView handles wheel input itself, so an outer scrolling container would not scroll
        /// while the pointer is over the list. This handler marks the event handled and raises a
        /// new MouseWheelEvent with the same delta on the list's parent. The Handled check skips
        /// events that are already consumed.
        /// </summary>
        private void ListViewReRiseEvent_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (sender is ListView)
            {
                if (e.Handled == false)
                {
                    e.Handled = true;

                    var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                    {
                        RoutedEvent = UserControl.MouseWheelEvent,
                        Source = sender
                    };
                    var parent = (sender as ListView).Parent as UIElement;

                    //ListView испускает новое событие колесика для родительского элемента
                    parent.RaiseEvent(eventArg);
                }
            }
        }

    }
}
