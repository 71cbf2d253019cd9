/*
 * Binds a device model's CAN-LOG settings and per-signal telemetry flags to a WPF panel. When the
 * Model dependency property changes, SetModel points each pre-built CanlogViewModel at the new
 * model, refills the displayed collection and rebinds the state and protocol combo boxes. Those
 * boxes and the list are enabled only when the firmware supports the CAN-LOG block. The state and
 * protocol properties translate between combo-box strings and the block's byte fields, and they
 * mark the block dirty only when a value really changes. Selecting rows reports the first selected
 * signal's telemetry table index through CallbackTelemetrySelectionChanged, and a short timer
 * resets the state combo box after a refused switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace SharpLib
{
    /// <summary>
    /// Логика взаимодействия для Canlog.control.xaml
    /// </summary>
    public partial class CanlogControl : UserControl
    {
        // Коллекция с данными для (отображения и) редактирования
        private MirevelDeviceModel _model;
        /// <summary>
        /// Holds one view model per CAN-LOG input, created once in the constructor and reused for
        /// every model that is assigned later.
        /// </summary>
        private ObservableCollection<CanlogViewModel> _canlogViewModelAll;
        /// <summary>
        /// The bound list, refilled from _canlogViewModelAll on each SetModel and left empty while
        /// there is no model.
        /// </summary>
        private ObservableCollection<CanlogViewModel> _canlogViewModelColl;

        // Используется для обратного оповещения об изменении выбранных пользователем данных (для отображения сигнала на графике)
        public TelemetrySelectionChangedHandler CallbackTelemetrySelectionChanged { get; set; }

        // Связь с "верхом"
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(CanlogControl), new PropertyMetadata(OnModelPropertyChanged));

        // Будет вызвано при распространении модели из "верху"
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is null when the model is cleared; SetModel then leaves the list empty and
            // the contexts unset.
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as CanlogControl).SetModel(model);
        }

        // Данные для отображения и редактирования
        public MirevelDeviceModel Model
        {
            get
            {
                return (MirevelDeviceModel)GetValue(ModelProperty);
            }
            set
            {
                SetValue(ModelProperty, value);
            }
        }
        #region Общие данные

        // Доступные состояния canlog
        public List<string> StateItems { get; set; }

        // Доступные протоколы canlog
        public List<string> ProtoItems { get; set; }
        // Отображаемое текущее состояние
        public string StateItemSelected
        {
            get
            {
                // An empty string matches no entry in StateItems, so the combo box shows no
                // selection without a model or block.
                if ((_model == null) || (_model.Config.BlockCanlog == null))
                    return "";

                // Any nonzero CanlogState shows as on; for example, both 1 and 5 give "Вкл.".
                if (_model.Config.BlockCanlog.CanlogState == 0)
                {
                    return "Выкл.";
                }
                return "Вкл.";
            }

            set
            {
                // A null selection, or a missing model or block, leaves the stored state as it is.
                if ((_model == null) || (value == null) || (_model.Config.BlockCanlog == null))
                    return;

                // Модем-Р01: включить Canlog поверх LLS ?
                if (_model.Typ == MirevelDeviceTyp.Mirag_DT_01)
                {
                    // On this device type, CAN-LOG is refused while the first LLS interface has a
                    // nonzero baud rate.
                    if ((value != "Выкл.") && _model.Config.BlockSibLls.LlsIfaces[0].BaudRate != 0)
                    {
                        WindowMessageBox.ShowWarning("Для включения CAN-LOG требуется выключить датчики уровня топлива (LLS) на интерфейсе RS-232, установите параметр \"Скорость интерфейса\" в значение \"Выкл.\"");
                        // The combo box already shows the refused item, so after 100 ms OnTimer
                        // rebinds it to re-read the unchanged state.
                        DispatcherTimer timer = new DispatcherTimer();
                        timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                        timer.Tick += new System.EventHandler(this.OnTimer);
                        timer.Start();
                        return;
                    }
                }

                // Модем-М1.01 / Модем-М1.02: включить Canlog поверх LLS ?
                if ((_model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (_model.Typ == MirevelDeviceTyp.Mirag_DT_03))
                {
                    // These two device types check the second LLS interface instead of the first.
                    if ((value != "Выкл.") && _model.Config.BlockSibLls.LlsIfaces[1].BaudRate != 0)
                    {
                        WindowMessageBox.ShowWarning("Для включения CAN-LOG требуется выключить датчики уровня топлива (LLS) на интерфейсе RS-232, поменяйте параметр \"Интерфейс\" в значение \"RS-485\"");
                        DispatcherTimer timer = new DispatcherTimer();
                        timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                        timer.Tick += new System.EventHandler(this.OnTimer);
                        timer.Start();
                        return;
                    }
                }

                // Any string other than "Выкл." maps to 1, so this path only ever stores 0 or 1.
                byte stateValue = (value == "Выкл.") ? (byte)0 : (byte)1;
                // IsDirty is set only on a real change, so picking the current item again does not
                // mark the block for writing.
                if (stateValue != _model.Config.BlockCanlog.CanlogState)
                {
                    _model.Config.BlockCanlog.CanlogState = stateValue;
                    _model.Config.BlockCanlog.IsDirty = true;
                }
            }
        }

        // Отображаемый текущий протокол
        public string ProtoItemSelected
        {
            get
            {
                if ((_model == null) || (_model.Config.BlockCanlog == null))
                    return "";

                // Byte values 0, 1 and 2 map to V1, V2 and V4; any other value yields an empty
                // string, which matches no ProtoItems entry.
                if (_model.Config.BlockCanlog.CanlogProto == 0)
                {
                    return "V1";
                }
                if (_model.Config.BlockCanlog.CanlogProto == 1)
                {
                    return "V2";
                }
                if (_model.Config.BlockCanlog.CanlogProto == 2)
                {
                    return "V4";
                }
                return "";
            }

            set
            {
                if ((_model == null) || (value == null) || (_model.Config.BlockCanlog == null))
                    return;

                // An unrecognised string leaves protoValue at 0, so it is stored as V1.
                byte protoValue = 0;
                if (value == "V1")
                {
                    protoValue = 0;
                }
                else if (value == "V2")
                {
                    protoValue = 1;
                }
                else if (value == "V4")
                {
                    protoValue = 2;
                }
                if (protoValue != _model.Config.BlockCanlog.CanlogProto)
                {
                    _model.Config.BlockCanlog.CanlogProto = protoValue;
                    _model.Config.BlockCanlog.IsDirty = true;
                }
            }
        }

        #endregion
        #region Списки и коллекции для отображения

        // Отображаемая коллекция
        public ObservableCollection<CanlogViewModel> CanlogsViewModelColl
        {
            get
            {
                return _canlogViewModelColl;
            }
        }

        #endregion

        // Создание компонента
        public CanlogControl()
        {
            // Элементы выбора
            StateItems = new List<string>() { "Выкл.", "Вкл." };
            // These strings must match the literals compared in the getters and setters, or
            // selections would be read as the wrong values.
            ProtoItems = new List<string>() { "V1", "V2", "V4" };

            // Создаем объекты для коллекций в памяти (формально)
            _canlogViewModelColl = new ObservableCollection<CanlogViewModel>();
            _canlogViewModelAll = new ObservableCollection<CanlogViewModel>();
            // Creates one view model for each CAN-LOG input index from 0 to
            // TELEM2_INPUT_INDEX_COUNT_CAN_LOG minus one, so each row's list position equals its
            // Index.
            for (int i = 0; i < (int)Telem2InputIndex.TELEM2_INPUT_INDEX_COUNT_CAN_LOG; i++)
            {
                _canlogViewModelAll.Add(new CanlogViewModel(i));
            }

            InitializeComponent();
        }

        private void SetModel(MirevelDeviceModel model)
        {
            this.DataContext = null;

            // Очищаем список
            _canlogViewModelColl.Clear();

            // Новое значение -> рассылаем всем клиентам
            this._model = model;

            // The combo-box contexts are cleared before the swap and set back to this only once
            // the new model is in place, so their bindings re-read StateItemSelected and
            // ProtoItemSelected against it.
            PART_comboBoxState.DataContext = null;
            PART_comboBoxProto.DataContext = null;
            if (_model != null)
            {
                // Создаем новую коллекция для отображения
                for (int i = 0; i < (int)Telem2InputIndex.TELEM2_INPUT_INDEX_COUNT_CAN_LOG; i++)
                {
                    // ApplyViewModel raises change notifications, so each reused row refreshes its
                    // name and telemetry flag for the new model.
                    _canlogViewModelAll[i].ApplyViewModel(_model);
                    _canlogViewModelColl.Add(_canlogViewModelAll[i]);
                }

                this.DataContext = this;
                PART_comboBoxState.DataContext = this;
                PART_comboBoxProto.DataContext = this;

                // Without the block or firmware support, all CAN-LOG controls are disabled,
                // although the rows are still listed.
                if ((_model.Config.BlockCanlog != null) && _model.Config.BlockCanlog.IsSupportedByFirmware)
                {
                    PART_labelState.IsEnabled = true;
                    PART_comboBoxState.IsEnabled = true;
                    PART_labelProto.IsEnabled = true;
                    PART_comboBoxProto.IsEnabled = true;
                    PART_listViewCanlogs.IsEnabled = true;
                }
                else
                {
                    PART_labelState.IsEnabled = false;
                    PART_comboBoxState.IsEnabled = false;
                    PART_labelProto.IsEnabled = false;
                    PART_comboBoxProto.IsEnabled = false;
                    PART_listViewCanlogs.IsEnabled = false;
                }
            }
        }

        // Пользовательское изменение выбора.
        private void PART_listViewUserSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the dependency property, which holds the same object as _model once SetModel
            // has run.
            MirevelDeviceModel model = Model;
            if ((model != null) && (model.Config.BlockSibTelem2Channels != null))
            {
                // Получаем список выбранных пользователем параметров
                List<CanlogViewModel> selectedList = new List<CanlogViewModel>();
                foreach (CanlogViewModel tagVM in PART_listViewCanlogs.SelectedItems)
                {
                    selectedList.Add(tagVM);
                }

                // When nothing is selected, no callback is raised.
                if (selectedList.Count > 0)
                {
                    // Оповещаем потенциальных подписчиков
                    if (this.CallbackTelemetrySelectionChanged != null)
                    {
                        // Номер в таблице телеметрии для первого выбранного параметра
                        int tableIndex = model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((int)SibTelemetryType.TELEMETRY_TYPE_CAN_LOG, (byte)selectedList[0].Index);
                        CallbackTelemetrySelectionChanged(model, tableIndex);
                    }
                }
            }
        }

        #region Вспомогательные методы

        // Чтобы List реагировал сразу с одинарного клика (а не по второму клику)
        private void PART_listViewCanlogs_GotFocus(object sender, RoutedEventArgs e)
        {
            // Null sender and arguments are acceptable because the selection handler uses neither.
            PART_listViewUserSelectionChanged(null, null);
        }

        #endregion

        // Перемещение текущей позиции списка на строку изменённого флажка
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk != null)
            {
                // The row index comes from the CheckBox Tag.
                int idx = (int)chk.Tag.ToUInt32Ex();
                System.ComponentModel.ICollectionView view = CollectionViewSource.GetDefaultView(_canlogViewModelColl);
                if (null != view)
                {
                    // Moving to -1 first ensures that the move to idx is always a change of
                    // position.
                    view.MoveCurrentToPosition(-1);
                    // An index past the end is clamped to the last row, or to 0 for an empty list;
                    // for example, idx 20 with 13 rows becomes 12.
                    if (idx >= _canlogViewModelColl.Count)
                        idx = (_canlogViewModelColl.Count > 0) ? _canlogViewModelColl.Count - 1 : 0;
                    view.MoveCurrentToPosition(idx);
                }
            }
        }

        // Позволяет скролить колесиком мыши если список заведомо не длинный (и поэтому долгое время показывается скроллбар)
        private void ListViewReRiseEvent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is ListView)
            {
                if (!e.Handled)
                {
                    // Marking the event handled keeps the ListView from consuming the wheel; a
                    // copy raised as MouseWheel on the parent lets the enclosing container scroll
                    // instead.
                    e.Handled = true;

                    MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = MouseWheelEvent;
                    eventArg.Source = sender;
                    UIElement parent = ((Control)sender).Parent as UIElement;
                    parent.RaiseEvent(eventArg);
                }
            }
        }

        private void OnTimer(object sender, EventArgs e)
        {
            // The timer fires once: it is stopped and unsubscribed on its first tick.
            var timer = sender as DispatcherTimer;
            timer.Stop();
            timer.Tick -= new System.EventHandler(this.OnTimer);

            //меняем доступное значение
            PART_comboBoxState.DataContext = null;
            // Setting DataContext to null and back forces the state combo box to re-read
            // StateItemSelected, which reverts the refused selection.
            PART_comboBoxState.DataContext = this;
        }
    }
}
