/*
 * A WPF control for editing the LLS part of a device configuration: the speed and interface of the
 * two links in BlockSibLls.LlsIfaces, the list of enabled sensors, and the telemetry channels tied
 * to those sensors. Setting Model calls SetModel. SetModel refills an LlsInterfaceViewModel that
 * the sensor list binds to, and points both combo boxes back at this control. Every edit writes
 * straight into model.Config and sets the IsDirty flag of the block it changed. If CAN-LOG is on,
 * a request to use RS-232 is refused with a warning, and a 100 ms DispatcherTimer then rebinds the
 * combo boxes so they show the stored values again. Changes in the sensor list are reported
 * through CallbackTelemetrySelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.ObjectModel;


namespace SharpLib
{
    public partial class LlsControl
    {
        #region Члены

        /// <summary>
        /// Created once in the constructor and refilled by SetModel on each model change. It
        /// becomes the control's DataContext, so the sensor list binds to its
        /// LlsSensorsViewModelColl.
        /// </summary>
        private LlsInterfaceViewModel _llsInterfaceViewModel;

        /// <summary>
        /// Registered in the static constructor with OnModelPropertyChanged as its change callback,
        /// so any new value, including null, reaches SetModel.
        /// </summary>
        public static DependencyProperty ModelProperty;

        #endregion

        #region Свойства

        /// <summary>
        /// The property getters and setters below read this on every call, and they fall back to
        /// defaults or do nothing while it is null.
        /// </summary>
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }    
        }

        /// <summary>
        /// Receives the model and a telemetry channel index when the list selection changes, and -1
        /// after sensors are deleted. The delete handler calls it without a null check, so it has
        /// to be assigned before sensors can be deleted.
        /// </summary>
        public TelemetrySelectionChangedHandler CallbackTelemetrySelectionChanged { get; set; }

        /// <summary>
        /// "Выкл." is turned into a baud rate of 0 by the SpeedItemSelected setter. Every other
        /// entry is parsed as a decimal number.
        /// </summary>
        public List<string> SpeedItems { get; set; }

        /// <summary>
        /// Shows the speed of the active link. The getter returns "" when there is no model or no
        /// BlockSibLls, the baud rate as text when it is above 0, and otherwise "Выкл.".
        /// </summary>
        public string SpeedItemSelected
        {
            get
            {
                MirevelDeviceModel model = this.Model;
                if (model == null || model.Config.BlockSibLls == null) return "";

                int row = 0;
                // Only DT_02 and DT_03 use LlsIfaces[1]. Index 1 is checked last, so it wins when
                // both rates are nonzero. For example, rates {0, 9600} give row 1 and the text
                // "9600". Every other type reads row 0.
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_02 || model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    if (model.Config.BlockSibLls.LlsIfaces[0].BaudRate > 0)
                        row = 0;
                    if (model.Config.BlockSibLls.LlsIfaces[1].BaudRate > 0)
                        row = 1;
                }
                if (model.Config.BlockSibLls.LlsIfaces[row].BaudRate > 0)
                    return (model.Config.BlockSibLls.LlsIfaces[row].BaudRate.ToString());

                return ("Выкл.");
            }
            set
            {
                MirevelDeviceModel model = this.Model;
                if (model == null || value == null || model.Config.BlockSibLls == null) return;

                // flagOff blocks turning RS-232 on while CAN-LOG is supported by the firmware and
                // its state is not 0. On DT_01 that applies to any speed other than off on row 0.
                // On DT_02 and DT_03 it applies only when row 1 is the active link.
                bool flagOff = false;
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_01 && value != "Выкл.")
                {
                    if (model.Config.BlockCanlog != null && model.Config.BlockCanlog.IsSupportedByFirmware && model.Config.BlockCanlog.CanlogState != 0)
                    {
                        flagOff = true;
                    }
                }
                int row = 0;
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_02 || model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    if (model.Config.BlockSibLls.LlsIfaces[0].BaudRate > 0)
                        row = 0;
                    if (model.Config.BlockSibLls.LlsIfaces[1].BaudRate > 0)
                        row = 1;
                    // row comes from the stored rates, so for DT_02 and DT_03 the RS-232 check is
                    // made only when RS-232 is already the selected link.
                    if (row == 1 && value != "Выкл.")
                    {
                        if (model.Config.BlockCanlog != null && model.Config.BlockCanlog.IsSupportedByFirmware && model.Config.BlockCanlog.CanlogState != 0)
                        {
                            flagOff = true;
                        }
                    }
                }
                // Nothing is written. The combo boxes are rebound from the timer after this setter
                // has returned, which makes them show the unchanged stored speed again.
                if (flagOff)
                {
                    WindowMessageBox.ShowWarning("Для включения датчиков уровня топлива (LLS) на интерфейсе RS-232 требуется выключить CAN-LOG, установите параметр \"Состояние\" в значение \"Выкл.\"");
                    System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer
                    {
                        Interval = new TimeSpan(0, 0, 0, 0, 100) // 100 миллисекунд
                    };
                    timer.Tick += OnTimer;
                    timer.Start();
                    return;
                }

                // Only the active row is changed. IsDirty is set only when the value really
                // differs, so choosing the same speed again leaves the block clean.
                uint newBaud = value == "Выкл." ? (uint)0 : value.ToUInt32Ex(10);
                if (model.Config.BlockSibLls.LlsIfaces[row].BaudRate != newBaud)
                {
                    model.Config.BlockSibLls.LlsIfaces[row].BaudRate = newBaud;
                    model.Config.BlockSibLls.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// True only when more than one interface is offered. SetModel offers one interface for
        /// DT_01 and two for every other type.
        /// </summary>
        public bool IFaceIsEnabled
        {
            get
            {
                if (IFaceItems.Count > 1)
                    return true;
                return false;
            }
        }

        public List<string> IFaceItems { get; set; }

        public string IFaceItemSelected
        {
            // For DT_02 and DT_03 the getter returns RS-485 when LlsIfaces[0] has a rate, else
            // RS-232 when LlsIfaces[1] has one, else RS-485 as the default. Every other type
            // always shows RS-232.
            get
            {
                MirevelDeviceModel model = this.Model;
                if (model == null || model.Config.BlockSibLls == null) return "";

                if (model.Typ == MirevelDeviceTyp.Mirag_DT_02 || model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    if (model.Config.BlockSibLls.LlsIfaces[0].BaudRate > 0)
                        return "RS-485";
                    if (model.Config.BlockSibLls.LlsIfaces[1].BaudRate > 0)
                        return "RS-232";
                    return "RS-485";
                }
                return "RS-232";
            }
            set
            {
                MirevelDeviceModel model = this.Model;
                if (model == null || value == null || model.Config.BlockSibLls == null) return;

                // For types other than DT_02 and DT_03, choosing "RS-232" stores 19200 in
                // LlsIfaces[0] and 0 in LlsIfaces[1]. Any other value sets both rates to 0.
                uint baudRS485 = (value == "RS-232") ? (uint)19200 : (uint)0;
                uint baudRS232 = 0;

                if (model.Typ == MirevelDeviceTyp.Mirag_DT_02 || model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    // For DT_02 and DT_03, the chosen link gets 19200 and the other link gets 0.
                    // Switching the interface therefore also resets the speed to 19200.
                    baudRS485 = (value == "RS-485") ? (uint)19200 : (uint)0;
                    baudRS232 = (value == "RS-232") ? (uint)19200 : (uint)0;

                    if (baudRS232 > 0)
                    {
                        // This is the same CAN-LOG rule as in the speed setter. The refusal and
                        // the delayed rebind work the same way.
                        if (model.Config.BlockCanlog != null && model.Config.BlockCanlog.IsSupportedByFirmware && model.Config.BlockCanlog.CanlogState != 0)
                        {
                            WindowMessageBox.ShowWarning("Для включения датчиков уровня топлива (LLS) на интерфейсе RS-232 требуется выключить CAN-LOG, установите параметр \"Состояние\" в значение \"Выкл.\"");
                            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer
                            {
                                Interval = new TimeSpan(0, 0, 0, 0, 100) // 100 миллисекунд
                            };
                            timer.Tick += OnTimer;
                            timer.Start();
                            return;
                        }
                    }
                }

                // When either rate changes, every enabled sensor is moved to the link that is now
                // active. For example, choosing RS-232 on DT_02 gives rates {0, 19200}, and every
                // sensor with LlsEnable set gets LlsInterface 1.
                if (model.Config.BlockSibLls.LlsIfaces[0].BaudRate != baudRS485 || model.Config.BlockSibLls.LlsIfaces[1].BaudRate != baudRS232)
                {
                    model.Config.BlockSibLls.LlsIfaces[0].BaudRate = baudRS485;
                    model.Config.BlockSibLls.LlsIfaces[1].BaudRate = baudRS232;
                    for (int n = 0; n < DeviceBlockSibLls.SENSORS_COUNT; n++)
                    {
                        if (model.Config.BlockSibLls.LlsSensors[n].LlsEnable != 0)
                        {
                            if (model.Config.BlockSibLls.LlsIfaces[1].BaudRate > 0)
                                model.Config.BlockSibLls.LlsSensors[n].LlsInterface = (byte)1;
                            else
                                model.Config.BlockSibLls.LlsSensors[n].LlsInterface = (byte)0;
                        }
                    }
                    model.Config.BlockSibLls.IsDirty = true;
                }
            }
        }
        #endregion

        #region Конструкторы

        static LlsControl()
        {
            // Passing PropertyMetadata with a callback makes every change to Model, whether by
            // code or by binding, go through OnModelPropertyChanged.
            ModelProperty = DependencyProperty.Register("Model",
              typeof(MirevelDeviceModel), typeof(LlsControl),
              new PropertyMetadata(OnModelPropertyChanged));
        }

        public LlsControl()
        {
            // These defaults hold only until a model arrives. SetModel then replaces IFaceItems
            // with a list for the device type.
            this.SpeedItems = new List<string>() { "Выкл.", "2400", "4800", "9600", "19200", "57600", "115200" };
            this.IFaceItems = new List<string>() { "RS-232", "RS-485" };
            this.InitializeComponent();
            _llsInterfaceViewModel = new LlsInterfaceViewModel();
            // The add and delete buttons show images from GuiImages instead of text.
            var imageAdd = new System.Windows.Controls.Image();
            imageAdd.Source = GuiImages.IconAdd.Source;
            this.PART_buttonAdd.Content = imageAdd;

            var imageDel = new System.Windows.Controls.Image();
            imageDel.Source = GuiImages.IconDelete.Source;
            this.PART_buttonDel.Content = imageDel;

        }

        static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue may be null. SetModel then only clears the data contexts.
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as LlsControl).SetModel(model);
        }

        #endregion

        #region Методы

        /// <summary>
        /// Clears all three data contexts first, so a null model leaves the control unbound.
        /// Assigning a DataContext again is how the combo boxes here are made to read
        /// SpeedItemSelected and IFaceItemSelected afresh.
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            this.DataContext = null;
            this.PART_comboBoxIFace.DataContext = null;
            this.PART_comboBoxSpeed.DataContext = null;

            if (model != null)
            {
                // The sensor list must be rebuilt before it is bound, so that the list shows only
                // sensors with LlsEnable == 1 for this model.
                _llsInterfaceViewModel.ApplyViewModel(model);
                this.DataContext = _llsInterfaceViewModel;
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_01)
                {
                    // IFaceItems is replaced before the combo boxes get their DataContext back, so
                    // they pick up the new list.
                    this.IFaceItems = new List<string>() { "RS-232" };
                }
                else
                {
                    this.IFaceItems = new List<string>() { "RS-485", "RS-232" };
                }
                this.PART_comboBoxIFace.DataContext = this;
                this.PART_comboBoxSpeed.DataContext = this;
            }
        }

        #endregion

        #region Обработка событий

        /// <summary>
        /// Changing the interface can change the stored baud rate and the active row. The speed
        /// combo box is rebound so that it reads SpeedItemSelected again.
        /// </summary>
        private void PART_comboBoxIFace_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.PART_comboBoxSpeed.DataContext = null;
            this.PART_comboBoxSpeed.DataContext = this;
        }
        /// <summary>
        /// DT_02 and DT_03 allow four sensors and every other type allows one. With one slot there
        /// is no prompt and the sensor number is always 1.
        /// </summary>
        private void PART_buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceModel model = this.Model;
            if (model == null) return;

            ObservableCollection<LlsSensorViewModel> sensors = _llsInterfaceViewModel.LlsSensorsViewModelColl;
            int maxSensorCount = 1;
            if (model.Typ == MirevelDeviceTyp.Mirag_DT_02 || model.Typ == MirevelDeviceTyp.Mirag_DT_03)
            {
                maxSensorCount = 4;
            }
            if (sensors.Count < maxSensorCount)
            {
                int iSensorPref = 1;
                if (maxSensorCount > 1)
                {
                    WindowPromt windowPromt = new WindowPromt("Введите номер LLS датчика от 1 до " + maxSensorCount.ToString());
                    // The suggested number is one past the highest existing Index. If that is
                    // above the maximum, the first free number from 1 up is suggested. For
                    // example, with sensors 1 and 4 and a maximum of 4, 5 is too high, so 2 is
                    // suggested.
                    foreach (LlsSensorViewModel vm in sensors)
                    {
                        if (vm.Index + 1 >= iSensorPref)
                            iSensorPref = vm.Index + 2;
                    }
                    if (iSensorPref > maxSensorCount)
                    {
                        iSensorPref = 1;
                        for (; iSensorPref <= maxSensorCount; iSensorPref++)
                        {
                            if (IsSensorAlreadyExist(iSensorPref) == false)
                                break;
                        }
                    }
                    if (iSensorPref > maxSensorCount)
                    {
                        WindowMessageBox.ShowError("Ошибка при добавлении датчика");
                        return;
                    }
                    windowPromt.Text = iSensorPref.ToString();
                    bool? isOk = windowPromt.ShowDialog();
                    if (isOk == true)
                    {
                        // The typed text is parsed as a decimal number. A number out of range or
                        // one already taken is rejected by the checks below.
                        iSensorPref = windowPromt.Text.ToIntEx(10);
                    }
                    else
                        return;
                }
                if (iSensorPref < 1 || iSensorPref > maxSensorCount)
                {
                    WindowMessageBox.ShowError("Значение вне диапазона");
                    return;
                }
                if (IsSensorAlreadyExist(iSensorPref))
                {
                    WindowMessageBox.ShowError("Датчик с указанным номером уже существует");
                    return;
                }
                // The 1-based number becomes a slot index. The sensor starts at address 255 and on
                // the link chosen by the same rule the interface setter uses. DT_01 always uses 0.
                int i = iSensorPref - 1; // индекс
                model.Config.BlockSibLls.LlsSensors[i].LlsEnable = 1;
                model.Config.BlockSibLls.LlsSensors[i].LlsAddr = 255;
                if (model.Typ == MirevelDeviceTyp.Mirag_DT_01)
                {
                    model.Config.BlockSibLls.LlsSensors[i].LlsInterface = (byte)0;
                }
                else
                {
                    if (model.Config.BlockSibLls.LlsIfaces[1].BaudRate > 0)
                        model.Config.BlockSibLls.LlsSensors[i].LlsInterface = (byte)1;
                    else
                        model.Config.BlockSibLls.LlsSensors[i].LlsInterface = (byte)0;
                }
                model.Config.BlockSibLls.IsDirty = true;
                // Rebuilds the list from the LlsEnable flags so the new sensor appears.
                this.SetModel(model);
                return;
            }
            // Reached only when the list already holds maxSensorCount sensors. The text differs
            // only in the plural ending.
            if (maxSensorCount > 1)
                WindowMessageBox.ShowWarning("Нельзя добавить более " + maxSensorCount.ToString() + " датчиков");
            else
                WindowMessageBox.ShowWarning("Нельзя добавить более " + maxSensorCount.ToString() + " датчика");
        }

        private void PART_buttonDel_Click(object sender, RoutedEventArgs e)
        {
            // The selected rows are copied into a plain list before the model is changed.
            List<LlsSensorViewModel> listLlsSensors = new List<LlsSensorViewModel>();

            foreach (LlsSensorViewModel vm in this.PART_listViewLlsSensors.SelectedItems)
            {
                listLlsSensors.Add(vm);
            }
            if (listLlsSensors.Count > 0)
            {
                MessageBoxResult result = MessageBoxResult.None;
                if (listLlsSensors.Count > 1)
                {
                    result = WindowMessageBox.ShowQuestion("Удалить датчики?");
                }
                else
                {
                    result = WindowMessageBox.ShowQuestion("Удалить датчик?");
                }
                if (result == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < listLlsSensors.Count; i++)
                    {
                        if (this.Model.Config.BlockSibTelem2Channels != null) // удалить телеметрию
                        {
                            // Each sensor owns two LLS telemetry inputs, Index*2 and Index*2+1.
                            // Any channel tied to either input is reset with Factory, together
                            // with the filter at the same channel index, before the sensor is
                            // disabled.
                            int iChan = this.Model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Lls, (byte)(listLlsSensors[i].Index * 2));
                            if (iChan >= 0)
                            {
                                this.Model.Config.BlockSibTelem2Channels.TelemChannels[iChan].Factory();
                                this.Model.Config.BlockSibTelem2Channels.IsDirty = true;
                                if (this.Model.Config.BlockSibTelem2 != null)
                                {
                                    this.Model.Config.BlockSibTelem2.Filter[iChan].Factory();
                                    this.Model.Config.BlockSibTelem2.IsDirty = true;
                                }
                            }
                            iChan = this.Model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Lls, (byte)(listLlsSensors[i].Index * 2 + 1));
                            if (iChan >= 0)
                            {
                                this.Model.Config.BlockSibTelem2Channels.TelemChannels[iChan].Factory();
                                this.Model.Config.BlockSibTelem2Channels.IsDirty = true;
                                if (this.Model.Config.BlockSibTelem2 != null)
                                {
                                    this.Model.Config.BlockSibTelem2.Filter[iChan].Factory();
                                    this.Model.Config.BlockSibTelem2.IsDirty = true;
                                }
                            }
                        }
                        // A deleted sensor is only disabled. Its other stored values stay as they
                        // were.
                        this.Model.Config.BlockSibLls.LlsSensors[listLlsSensors[i].Index].LlsEnable = 0;
                        this.Model.Config.BlockSibLls.IsDirty = true;
                    }
                    // Rebuilds the list. The callback then gets -1 because no sensor stays
                    // selected.
                    this.SetModel(this.Model);

                    this.CallbackTelemetrySelectionChanged(this.Model, -1);
                }

            }
            else
            {
                WindowMessageBox.ShowInformation("Для удаления одного или нескольких датчиков сделайте выбор из списка, затем нажмите 'Удалить'");
            }
        }

        /// <summary>
        /// num is 1-based, so it is compared with Index + 1.
        /// </summary>
        private bool IsSensorAlreadyExist(int num)
        {
            foreach (LlsSensorViewModel vm in _llsInterfaceViewModel.LlsSensorsViewModelColl)
            {
                if (vm.Index + 1 == num)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Reports the telemetry channel of the first selected sensor. The even input (Index*2) is
        /// tried first and then the odd one. If neither has a channel, the negative result is
        /// passed on unchanged.
        /// </summary>
        private void PART_listViewUserSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MirevelDeviceModel model = this.Model;
            if (model == null || model.Config.BlockSibTelem2Channels == null) return;

            List<LlsSensorViewModel> listLlsSensors = new List<LlsSensorViewModel>();

            foreach (LlsSensorViewModel vm in this.PART_listViewLlsSensors.SelectedItems)
            {
                listLlsSensors.Add(vm);
            }

            if (listLlsSensors.Count > 0 && this.CallbackTelemetrySelectionChanged != null)
            {
                int iLLSChannel = listLlsSensors[0].Index;
                int iChan = model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Lls, (byte)(iLLSChannel * 2));
                if(iChan < 0)
                    iChan = model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Lls, (byte)(iLLSChannel * 2 + 1));
                this.CallbackTelemetrySelectionChanged(model, iChan);
            }
        }

        private void PART_listViewLlsSensors_GotFocus(object sender, RoutedEventArgs e)
        {
            // The handler never reads its arguments, so passing null is enough to report the
            // current selection again when the list gets focus.
            this.PART_listViewUserSelectionChanged(null, null);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // тут реализация refresh для списка PART_listViewLlsSensors
            // таким образом обновляется параметр тип телеметрии для текущей строки списка PART_listViewLlsSensors 
            ComboBox cmb = sender as ComboBox;
            if (cmb != null)
            {
                // IndexOf returns -1 when the combo box's row is not in the collection. The
                // collection view is then left with no current item.
                int pos = _llsInterfaceViewModel.LlsSensorsViewModelColl.IndexOf(cmb.DataContext as LlsSensorViewModel);

                ICollectionView collectionView = CollectionViewSource.GetDefaultView(_llsInterfaceViewModel.LlsSensorsViewModelColl);
                if (collectionView != null)
                {
                    // Moving to -1 first and then back to the row forces a change of the current
                    // item, so the row's telemetry type is refreshed. A position past the end is
                    // clamped to the last row, or to 0 when the list is empty.
                    collectionView.MoveCurrentToPosition(-1);
                    if (pos >= _llsInterfaceViewModel.LlsSensorsViewModelColl.Count)
                        pos = _llsInterfaceViewModel.LlsSensorsViewModelColl.Count > 0 ? _llsInterfaceViewModel.LlsSensorsViewModelColl.Count - 1 : 0;
                    collectionView.MoveCurrentToPosition(pos);
                }
            }
        }

        /// <summary>
        /// Marks the ListView's preview wheel event as handled and raises a new MouseWheel event on
        /// its parent, so the wheel scrolls the surrounding content.
        /// </summary>
        private void ListViewReRiseEvent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is ListView) || e.Handled) return;


            e.Handled = true;
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;
            eventArg.Source = sender;
            (((Control)sender).Parent as UIElement).RaiseEvent(eventArg);
        }

        #endregion

        /// <summary>
        /// A one-shot handler. It stops and unsubscribes the timer, then resets and reassigns both
        /// combo boxes' DataContext so they show the stored values after a refused change.
        /// </summary>
        private void OnTimer(Object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer timer = sender as System.Windows.Threading.DispatcherTimer;
            timer.Stop();
            timer.Tick -= OnTimer;
            this.PART_comboBoxIFace.DataContext = null;
            this.PART_comboBoxIFace.DataContext = this;
            this.PART_comboBoxSpeed.DataContext = null;
            this.PART_comboBoxSpeed.DataContext = this;
        }
    }
}
