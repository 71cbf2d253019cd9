/*
 * A WPF user control that lists the temperature sensors held in the device model's BlockDallas ROM
 * table and lets the user add sensors, remove them and choose them for telemetry. The constructor
 * builds one view model per ROM slot, and they are reused from then on. SetModel rebuilds the
 * bound list from the slots whose ROM value is non-zero, and it runs again after each add or
 * delete so that the list matches the config. Adding asks for a slot number, runs the search
 * dialog and writes the chosen ROM into that slot; deleting clears the ROM and resets any
 * telemetry channel and filter tied to it. A selection change is passed to
 * CallbackTelemetrySelectionChanged along with the telemetry channel index of the first selected
 * sensor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SharpLib
{
    /// <summary>
    /// Логика взаимодействия для DsSensorControl.xaml
    /// </summary>
    public partial class DsSensorControl : UserControl
    {
        #region Private DATA

        /// <summary>
        /// Number of ROM slots. The constructor and SetModel index BlockDallas.Roms from 0 to 3, so
        /// the Roms array must hold at least this many entries.
        /// </summary>
        private const int DS_SENSOR_MAX_COUNT = 4;

        private MirevelDeviceModel _model;

        /// <summary>
        /// One view model per slot, created once and reused across model changes, so a slot keeps
        /// the same object whether or not it is listed.
        /// </summary>
        private ObservableCollection<DsSensorViewModel> _dsSensorsViewModelAll;
        /// <summary>
        /// The subset of _dsSensorsViewModelAll bound to the list view, in slot order; it holds
        /// only slots whose ROM is non-zero.
        /// </summary>
        private ObservableCollection<DsSensorViewModel> _dsSensorsViewModelColl;

        #endregion Private DATA

        #region Public PROPERTY

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Receives the model and the telemetry channel index of the first selected sensor; that
        /// index is negative when the sensor has no channel bound.
        /// </summary>
        public TelemetrySelectionChangedHandler CallbackTelemetrySelectionChanged { get; set; }
        
        #endregion Public PROPERTY

        #region Public Dependency PROPERTY

        /// <summary>
        /// Any change to Model, whether by binding or in code, reaches SetModel through
        /// OnModelPropertyChanged.
        /// </summary>
        public static DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(DsSensorControl),
            new PropertyMetadata(OnModelPropertyChanged));

        #endregion Public Dependency PROPERTY

        #region Public ACCESSOR

        /// <summary>Список отображаемых датчиков - паблик для привязки</summary>
        public ObservableCollection<DsSensorViewModel> DsSensorsViewModelColl
        {
            get { return _dsSensorsViewModelColl; }
        }

        #endregion Public ACCESSOR

        #region Construction and Destruction

        /// <summary>Конструктор объекта</summary>
        public DsSensorControl()
        {
            _dsSensorsViewModelColl = new ObservableCollection<DsSensorViewModel>();
            _dsSensorsViewModelAll = new ObservableCollection<DsSensorViewModel>();

            for (int idx = 0; idx < DS_SENSOR_MAX_COUNT; idx++)
            {
                _dsSensorsViewModelAll.Add(new DsSensorViewModel(idx));
            }

            InitializeComponent();

            PART_buttonAdd.Content = new System.Windows.Controls.Image() { Source = GuiImages.IconAdd.Source };
            PART_buttonDel.Content = new System.Windows.Controls.Image() { Source = GuiImages.IconDelete.Source };
        }


        #endregion Construction and Destruction

        #region Dependency PROPERTY

        /// <summary>Событие изменения свойства - сигнал привязки - Dependency</summary>
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A null new value is passed on as well; SetModel then leaves the list empty and the
            // DataContext null.
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as DsSensorControl).SetModel(model);
        }

        #endregion

        #region Private TOOL
        private void SetModel(MirevelDeviceModel model)
        {
            // The DataContext is cleared before the list is rebuilt and set back only when a model
            // is present, so a null model leaves the control unbound.
            DataContext = null;
            _dsSensorsViewModelColl.Clear();

            _model = model;
            if (model != null)
            {
                for (int idx = 0; idx < DS_SENSOR_MAX_COUNT; idx++)
                {
                    // A slot is listed only when its ROM value is non-zero; zero marks a free
                    // slot, which is also what delete writes. Example: Roms = {A, 0, B, 0} lists
                    // sensors No 1 and No 3.
                    if (_model.Config.BlockDallas != null && _model.Config.BlockDallas.Roms[idx].Value64 != 0)
                    {
                         // The row is attached to the model before it is added, so its bound
                         // properties are re-read for the new model.
                         _dsSensorsViewModelAll[idx].ApplyViewModel(_model);
                        _dsSensorsViewModelColl.Add(_dsSensorsViewModelAll[idx]);
                    }
                }
                DataContext = this;
            }
        }



        private void PART_buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            // BlockRcd is needed for the identification check that follows; a missing block or
            // model makes the click do nothing.
            if (_model == null || _model.Config.BlockDallas == null || _model.Config.BlockRcd == null)
            {
                return;
            }
            else if (_model.Config.BlockRcd.Ident == IdentTyp.Touch)
            {
                WindowMessageBox.ShowWarning("Установлена идентификация 'Электронный ключ', датчики температуры не используются\nВНИМАНИЕ, если поменяете идентификацию обязательно запишите конфигурацию в устройство перед работой с датчиками температуры");
                return;
            }

            ObservableCollection<DsSensorViewModel> coll = this.DsSensorsViewModelColl;
            const int collMaxCount = DS_SENSOR_MAX_COUNT;

            if (coll.Count < collMaxCount) // читать можно не больше
            {
                bool flag = true;
                int num = 1;
                if(collMaxCount > 1)
                {
                    WindowPromt promt = new WindowPromt("Введите номер термодатчика от 1 до " + collMaxCount.ToString(), false, false);
                    // Proposes a default number one past the highest listed index. Example: listed
                    // indexes 0 and 2 give num 4; a listed index 3 gives num 5, which is over the
                    // maximum and falls through to the scan below.
                    foreach (var item in coll) //ищем ПЕРВОГО свободного
                    {
                        if (item.Index + 1 >= num)
                        {
                            num = item.Index + 2;
                        }
                    }
                    if (num > collMaxCount)
                    {
                        num = 1;
                        // Scans for the lowest free number from 1 up, so the error below is
                        // reached only if no number from 1 to the maximum is free.
                        for (; num <= collMaxCount; num++)
                        {
                            if (IsSensorAlreadyExist(num) == false)
                            {
                                break;
                            }
                        }
                    }
                    if(num > collMaxCount)
                    {
                        WindowMessageBox.ShowError("Ошибка при добавлении датчика");
                        return;
                    }
                    promt.Text = num.ToString();
                    if (promt.ShowDialog() == true)
                    {
                        // The typed text replaces the proposed number; anything outside 1 to the
                        // maximum is rejected below.
                        num = ExtensionString.ToIntEx(promt.Text);
                    }
                    else
                    {
                        flag = false;
                    }
                }
                if (flag == true)
                {
                    if (num < 1 || num > collMaxCount)
                    {
                        WindowMessageBox.ShowError("Значение вне диапазона");
                    }
                    else if (IsSensorAlreadyExist(num) == true)
                    {
                        WindowMessageBox.ShowError("Датчик с указанным номером уже существует");
                    }
                    else
                    {
                        // The search dialog runs against the model. The slot's ROM is written only
                        // when the dialog completes and a non-zero ROM was selected; the slot
                        // index is the entered number minus one.
                        WindowSearchDallas window = new WindowSearchDallas(_model);
                        window.ShowDialog();
                        if (window.AllComplete)
                        {
                            if (num > 0)
                            {
                                if (window.SelectedRomId != 0)
                                {
                                    _model.Config.BlockDallas.Roms[num - 1].Value64 = window.SelectedRomId;
                                    _model.Config.BlockDallas.IsDirty = true;
                                }
                                else
                                {
                                    WindowMessageBox.ShowWarning("Датчик температуры не выбран из списка");
                                }
                            }
                            else
                            {
                                WindowMessageBox.ShowError("Индекс датчика температуры вне диапазона");
                            }
                        }
                        // Runs even when the search was cancelled or nothing was chosen, so the
                        // list always reflects the current config.
                        SetModel(_model);
                    }
                }
            }
            else
            {
                if (collMaxCount > 1)
                {
                    WindowMessageBox.ShowWarning("Нельзя добавить более " + collMaxCount.ToString() + " датчиков");
                }
                else
                {
                    WindowMessageBox.ShowWarning("Нельзя добавить более " + collMaxCount.ToString() + " датчика");
                }
            }
        }


        private void PART_buttonDel_Click(object sender, RoutedEventArgs e)
        {
            if (_model == null || _model.Config.BlockDallas == null)
            {
                return;
            }

            List<DsSensorViewModel> removeList = new List<DsSensorViewModel>();
            foreach (DsSensorViewModel item in PART_listViewDsSensors.SelectedItems)
            {
                removeList.Add(item);
            }
            if (removeList.Count > 0)
            {
                MessageBoxResult result;
                if (removeList.Count > 1)
                {
                    result = WindowMessageBox.ShowQuestion("Удалить датчики?");
                }
                else
                {
                    result = WindowMessageBox.ShowQuestion("Удалить датчик?");
                }
                if (result == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < removeList.Count; i++)
                    {
                        if (_model.Config.BlockSibTelem2Channels != null)
                        {
                            // Before the ROM is cleared, any telemetry channel bound to this slot
                            // (group Ds18, slot index) is reset to factory values. The filter
                            // entry at the same channel index is reset with it.
                            int idx = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Ds18, (byte)removeList[i].Index);
                            if (idx >= 0)
                            {
                                _model.Config.BlockSibTelem2Channels.TelemChannels[idx].Factory();
                                _model.Config.BlockSibTelem2Channels.IsDirty = true;
                                if (_model.Config.BlockSibTelem2 != null)
                                {
                                    _model.Config.BlockSibTelem2.Filter[idx].Factory();
                                    _model.Config.BlockSibTelem2.IsDirty = true;
                                }
                            }
                            
                        }
                        // Zeroing the ROM frees the slot; the SetModel call after the loop then
                        // drops it from the list.
                        _model.Config.BlockDallas.Roms[removeList[i].Index].Value64 = 0;
                        _model.Config.BlockDallas.IsDirty = true;
                    }
                    SetModel(_model);
                }
            }
            else
            {
                WindowMessageBox.ShowInformation("Для удаления одного или нескольких датчиков сделайте выбор из списка, затем нажмите 'Удалить'");
            }
        }

        private bool IsSensorAlreadyExist(int num)
        {
            foreach (var item in DsSensorsViewModelColl)
            {
                if (item.Index + 1 == num)
                {
                    return true;
                }
            }
            return false;
        }


        private void PART_listViewUserSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the dependency property rather than _model; SetModel sets both from the same
            // value.
            MirevelDeviceModel model = this.Model;
            if (model == null || model.Config.BlockSibTelem2Channels == null)
            {
                return;
            }
            List<DsSensorViewModel> coll = new List<DsSensorViewModel>();
            foreach (DsSensorViewModel item in PART_listViewDsSensors.SelectedItems)
            {
                coll.Add(item);
            }
            // Only the first selected sensor is reported, and an empty selection sends nothing.
            if(coll.Count > 0)
            {
                if (CallbackTelemetrySelectionChanged != null)
                {
                    int idx = model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Ds18, (byte)coll[0].Index);
                    CallbackTelemetrySelectionChanged(model, idx);
                }
            }
        }

        private void PART_listViewDsSensors_GotFocus(object sender, RoutedEventArgs e)
        {
            // The handler ignores its arguments, so nulls are passed; getting focus sends the
            // current selection again.
            PART_listViewUserSelectionChanged(null, null);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            if(checkbox != null)
            {
                // The row's position in the list, which shows only some slots.
                int idx = _dsSensorsViewModelColl.IndexOf(checkbox.DataContext as DsSensorViewModel);
                ICollectionView collView = CollectionViewSource.GetDefaultView(_dsSensorsViewModelColl);
                if (collView != null)
                {
                    // Moving to -1 and then back to the row changes the current item even when
                    // that row was already current.
                    collView.MoveCurrentToPosition(-1); //показывает всю телеметрию
                    // Example: with 3 rows, an index of 3 becomes 2; an empty list gives 0.
                    if (idx >= _dsSensorsViewModelColl.Count)
                    {
                        idx = _dsSensorsViewModelColl.Count > 0 ? _dsSensorsViewModelColl.Count - 1 : 0;
                    }
                    collView.MoveCurrentToPosition(idx);
                }
            }
        }
        #endregion Private TOOL

        #region Private EVENT HANDLER

        /// <summary>Вспомогательный обработчик - форвардит вверх события MouseWheel для ListView - прокручивается окно а не список</summary>
        private void ListViewReRiseEvent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only a wheel event not yet handled is taken. It is marked handled so the ListView
            // itself does not scroll, and a copy is raised on the ListView's parent, so an
            // enclosing container scrolls instead.
            if (sender is ListView && e.Handled == false)
            {
                e.Handled = true;
                MouseWheelEventArgs eventNew = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventNew.RoutedEvent = MouseWheelEvent;
                eventNew.Source = sender;
                ((UIElement)((Control)sender).Parent).RaiseEvent(eventNew);
            }
        }
        #endregion Private EVENT HANDLER
    }
}
