/*
 * Presents a device's Bluetooth block as four editable rows for a list view: module state, name
 * with a search button, MAC address and PIN. The constructor builds the row controls once and
 * binds them to this object's string properties. ApplyViewModel then points those properties at a
 * device model and fills the displayed collection. Each setter writes into the Bluetooth block
 * only when the value differs, then sets IsDirty. Each accessor does nothing, or returns an empty
 * string, while there is no model or no Bluetooth block.
 */
using System;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;

namespace SharpLib
{
    public class BluetoothViewModel : ModuleNotifyBase
    {
        private MirevelDeviceModel _model;

        /// <summary>
        /// Holds the rows the view shows. ApplyViewModel empties and refills it, and it stays empty
        /// while no model is applied.
        /// </summary>
        private ObservableCollection<ConfgListItem> _bluetoothViewModelColl;
        public ObservableCollection<ConfgListItem> BluetoothViewModelColl { get { return _bluetoothViewModelColl; } }

        private ConfgListItem _listItem_comboBoxBluetooth_State;
        public String BlueState
        {
            get
            {
                if (_model == null)
                    return "";

                if (_model.Config.BlockBluetooth == null)
                    return "";

                // The stored state is a byte in which 1 means on and any other value reads as off.
                // The two strings match the combo box items exactly, so the binding can select one
                // of them.
                return (_model.Config.BlockBluetooth.BlueState == (byte)1) ? "Вкл." : "Выкл.";
            }
            set
            {
                if (value == null)
                    return;

                if (_model == null)
                    return;

                if (_model.Config.BlockBluetooth == null)
                    return;

                // Only the exact text "Вкл." stores 1; every other string, an empty one included,
                // stores 0.
                byte state = (value == "Вкл.") ? (byte)1 : (byte)0;

                if (_model.Config.BlockBluetooth.BlueState != state)
                {
                    _model.Config.BlockBluetooth.BlueState = state;
                    _model.Config.BlockBluetooth.IsDirty = true;
                }
            }
        }

        private TextBox _textBoxBluetooth_Name;
        private Button _buttonBluetooth_Name;
        private ConfgListItem _listItem_gridBluetooth_Name;
        public String BlueName
        {
            get
            {
                if (_model == null)
                    return "";

                if (_model.Config.BlockBluetooth == null)
                    return "";

                return _model.Config.BlockBluetooth.BlueName;
            }
            set
            {
                if (value == null)
                    return;

                if (_model == null)
                    return;

                if (_model.Config.BlockBluetooth == null)
                    return;

                if (_model.Config.BlockBluetooth.BlueName != value)
                {
                    _model.Config.BlockBluetooth.BlueName = value;
                    _model.Config.BlockBluetooth.IsDirty = true;
                }
            }
        }

        private ConfgListItem _listItem_textBoxBluetooth_Mac;
        public String BlueMac
        {
            get
            {
                if (_model == null)
                    return "";

                if (_model.Config.BlockBluetooth == null)
                    return "";

                // The address is shown as its ToString text, and the setter compares against that
                // same text to decide whether anything changed.
                return _model.Config.BlockBluetooth.BlueAdr.ToString();
            }
            set
            {
                if (value == null)
                    return;

                if (_model == null)
                    return;

                if (_model.Config.BlockBluetooth == null)
                    return;


                // An empty box is replaced by this literal address before the comparison, so
                // clearing the field writes that address instead of being ignored.
                string mac = "00:00:00:00:00:00";

                if (value != "")
                {
                    mac = value;
                }

                if (_model.Config.BlockBluetooth.BlueAdr.ToString() != mac)
                {
                    _model.Config.BlockBluetooth.BlueAdr.ToMac(mac);
                    _model.Config.BlockBluetooth.IsDirty = true;
                }
            }
        }

        private ConfgListItem _listItem_textBoxBluetooth_Pin;
        public String BluePin
        {
            get
            {
                if (_model == null)
                    return "";

                if (_model.Config.BlockBluetooth == null)
                    return "";

                return _model.Config.BlockBluetooth.BluePin;
            }
            set
            {
                if (value == null)
                    return;

                if (_model == null)
                    return;

                if (_model.Config.BlockBluetooth == null)
                    return;

                if (_model.Config.BlockBluetooth.BluePin != value)
                {
                    _model.Config.BlockBluetooth.BluePin = value;
                    _model.Config.BlockBluetooth.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Builds the four row controls once. Every binding uses this object as its Source, so the
        /// rows keep working when the model is swapped and only need change notifications to
        /// refresh.
        /// </summary>
        public BluetoothViewModel()
        {
            _bluetoothViewModelColl = new ObservableCollection<ConfgListItem>();

            TextBox textBox;

            //Работа в Bluetooth
            var comboBox = new ComboBox();
            comboBox.Items.Add("Выкл.");
            comboBox.Items.Add("Вкл.");
            // SelectedItem is bound to BlueState. When the getter returns an empty string, no item
            // matches and the combo box shows no selection.
            comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding() { Source = this, Path = new PropertyPath("BlueState") });
            _listItem_comboBoxBluetooth_State = new ConfgListItem("", "Bluetooth-модуль", comboBox, "");

            //Имя
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // The name box takes all the width left over after the fixed 70-unit column for the
            // search button.
            grid.ColumnDefinitions[0].Width = new GridLength(10, GridUnitType.Star);
            grid.ColumnDefinitions[1].Width = new GridLength(70);

            _textBoxBluetooth_Name = new TextBox();
            _textBoxBluetooth_Name.SetValue(Grid.ColumnProperty, 0);
            _textBoxBluetooth_Name.Margin = new Thickness(0, 0, 4, 0);
            _textBoxBluetooth_Name.MaxLength = 16;
            // UpdateSourceTrigger.PropertyChanged writes every keystroke into BlueName, so the
            // block is marked dirty while the user types. The MAC and PIN boxes keep the TextBox
            // default and write only when they lose focus.
            _textBoxBluetooth_Name.SetBinding(TextBox.TextProperty, new Binding() { Source = this, Path = new PropertyPath("BlueName"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            grid.Children.Add(_textBoxBluetooth_Name);

            _buttonBluetooth_Name = new Button();
            _buttonBluetooth_Name.ToolTip = "Выполнить поиск Bluetooth устройств";
            _buttonBluetooth_Name.SetValue(Grid.ColumnProperty, 1);
            _buttonBluetooth_Name.Click += new RoutedEventHandler(ButtonBluetooth_Name_Click);
            var stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            var image = new Image();
            image.Source = GuiImages.IconBluetooth.Source;
            image.Stretch = Stretch.None;
            var label = new Label();
            label.Content = " Поиск...";
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Padding = new Thickness(0);
            stackPanel.Children.Add(image);
            stackPanel.Children.Add(label);
            _buttonBluetooth_Name.HorizontalContentAlignment = HorizontalAlignment.Left;
            _buttonBluetooth_Name.Content = stackPanel;
            grid.Children.Add(_buttonBluetooth_Name);
            _listItem_gridBluetooth_Name = new ConfgListItem("", "Имя", grid, "");

            //Целевой MAC-адрес Bluetooth-радиомодуля
            textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, new Binding() { Source = this, Path = new PropertyPath("BlueMac") });
            // Seventeen characters fits six two-digit pairs with five separators, the same shape
            // as the literal address in the setter.
            textBox.MaxLength = 17;
            _listItem_textBoxBluetooth_Mac = new ConfgListItem("", "MAC-адрес", textBox, "");


            textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, new Binding() { Source = this, Path = new PropertyPath("BluePin") });
            // The box limits the PIN to 4 characters; the BluePin setter does no length check of
            // its own.
            textBox.MaxLength = 4;
            _listItem_textBoxBluetooth_Pin = new ConfgListItem("", "PIN-код", textBox, "");
        }


        /// <summary>
        /// Clears the rows before switching models, so a null model leaves an empty list. Each row
        /// is re-added together with a notification for its property, because the bindings' source
        /// stays this same object and only these notifications make them read from the new model.
        /// The order of the adds sets the display order.
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _bluetoothViewModelColl.Clear();

            _model = model;
            if (model != null)
            {
                _bluetoothViewModelColl.Add(_listItem_comboBoxBluetooth_State);
                OnPropertyChanged("BlueState");

                _bluetoothViewModelColl.Add(_listItem_gridBluetooth_Name);
                OnPropertyChanged("BlueName");

                _bluetoothViewModelColl.Add(_listItem_textBoxBluetooth_Mac);
                OnPropertyChanged("BlueMac");

                _bluetoothViewModelColl.Add(_listItem_textBoxBluetooth_Pin);
                OnPropertyChanged("BluePin");
            }
        }

        /// <summary>
        /// Opens the search dialog modally for the current model, and applies a result only when
        /// the dialog reports AllComplete. A chosen device overwrites both the address and the
        /// name, marks the block dirty and notifies the name and MAC bindings, because the fields
        /// are set directly on the model and not through the properties.
        /// </summary>
        private void ButtonBluetooth_Name_Click(object sender, RoutedEventArgs e)
        {

            // The local copy keeps one model for the whole handler, across the modal dialog as
            // well.
            var model = _model;
            if (model != null)
            {

                var window = new WindowSearchBluetooth(model);
                window.ShowDialog();

                if (window.AllComplete)
                {
                    if (window.SelectedBluetoothId != null)
                    {
                        model.Config.BlockBluetooth.BlueAdr = window.SelectedBluetoothId.MAC;
                        model.Config.BlockBluetooth.BlueName = window.SelectedBluetoothId.BTName;
                        model.Config.BlockBluetooth.IsDirty = true;

                        OnPropertyChanged("BlueName");
                        OnPropertyChanged("BlueMac");
                    }
                    else
                    {
                        // A completed dialog with no selection only shows a warning; the model is
                        // left unchanged.
                        WindowMessageBox.ShowWarning("Устройство Bluetooth не выбрано из списка");
                    }

                }
            }
        }
    }
}
