/*
 * Builds the settings dialog as a grouped list. The constructor creates every editor control once,
 * and ConfigCreateView fills a list of ConfgListItem rows with only the controls that fit the
 * chosen connection type. Window_Loaded makes that list the DataContext and wraps it in a
 * collection view grouped by Category. The public properties read and write the live controls, so
 * preferences loading and saving work on the control text itself. Picking another connection type
 * rebuilds the rows and regroups the view, and preferences are saved on close only when
 * DialogResult is true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.ComponentModel;
using System.IO.Ports;

// ReSharper disable once CheckNamespace
namespace SharpLib
{
    public partial class WindowConfig
    {
        /// <summary>
        /// Rows shown in the dialog, cleared and refilled by ConfigCreateView. Because this is a
        /// plain List, the view learns of a rebuilt list through ConfigRefreshView rather than
        /// through change events.
        /// </summary>
        private List<ConfgListItem> _items;                       // Элементы модели просмотра
        /// <summary>
        /// Default view over _items, assigned in Window_Loaded; ConfigRefreshView needs it to be
        /// set before it runs.
        /// </summary>
        private ICollectionView _icv;                               // Элемент упорядочивания (сортировщик) вида
        private ComboBox _comboBoxConnectTyp;                       // Основные
        private ComboBox _comboBoxDeviceIOAttempts;
        private ComboBox _comboBoxSmartIO;
        private ComboBox _comboBoxRS232Port;                        // Параметры RS232
        private ComboBox _comboBoxRS232BaudRate;
        private ComboBox _comboBoxModemPort;                        // Параметры Modem
        private ComboBox _comboBoxModemBaudRate;
        private TextBox _textBoxModemInitString;
        private TextBox _textBoxTcpAddress;                         // Параметры TCP/IP
        private TextBox _textBoxTcpPort;
        private ComboBox _comboBoxPPPAuth;
        /// <summary>
        /// Only decides whether ConfigCreateView adds the PPP row. It starts false in
        /// ConfigInitControls and has no tie to the control's own Visibility.
        /// </summary>
        private bool _comboBoxPPPAuthVisible;
        private ComboBox _comboBoxNewsEnable;                       // Новости
        private Button _buttonShowNews;
        /// <summary>
        /// Holds the news combo box and the show-all button side by side, so both fit in one row of
        /// the list.
        /// </summary>
        private Grid _gridNews;
        /// <summary>
        /// Set when the dialog is closed with the news button, so code reading NewsShowNow can tell
        /// that case from a plain OK.
        /// </summary>
        private bool _newsShowNow;
        private ComboBox _comboBoxHelpAreaDisable;                  // Вид
        private TextBox _textBoxWiaHost;                            // Параметры Wialon
        private TextBox _textBoxWiaToken;

        // ========================================================================================================================================

        // Конструктор

        public WindowConfig()
        {
            // Load receives this window, and the public properties it can use read and write the
            // controls, so the controls must be built before preferences are loaded.
            InitializeComponent();
            Owner = Program.CurrentWindow;
            ShowInTaskbar = false;

            // create list

            _items = new List<ConfgListItem>();

            // init controls

            ConfigInitControls();

            // load preferences

            Program.Config.PrefConfig.Load(this);
        }

        // ===========================================================================================================================================

        private void InitPortName(ComboBox combobox)
        {
            // Заполнение комбобокса COM портами
            
            combobox.Items.Clear();
            
            // Port names are trimmed after the digits that follow COM. For COM12x the loop finds
            // the first non-digit at index 5 and keeps COM12. COM3, names of only three
            // characters, and names not starting with COM are added unchanged.
            foreach (string item in SerialPort.GetPortNames())
            {
                string value = item;

                if (item.Length > 3 && item.StartsWith("COM"))
                {
                    for (int i = 3; i < item.Length; i++)
                    {
                        if (!char.IsDigit(item[i]))
                        {
                            value = item.Substring(0, i);
                            break;
                        }
                    }
                }

                combobox.Items.Add(value);
            }
        }

        /// <summary>
        /// Fills a fixed list of rates as text; the chosen value is read back through the combo box
        /// Text.
        /// </summary>
        private void InitBaudrate(ComboBox combobox)
        {
            // Заполнение комбобокса Baudrate
            
            combobox.Items.Clear();
            combobox.Items.Add("2400");
            combobox.Items.Add("4800");
            combobox.Items.Add("9600");
            combobox.Items.Add("19200");
            combobox.Items.Add("57600");
            combobox.Items.Add("115200");
        }

        private void InitDatabits(ComboBox combobox)
        {
            // Заполнение комбобокса Databits
            
            combobox.Items.Clear();
            combobox.Items.Add("6");
            combobox.Items.Add("7");
            combobox.Items.Add("8");
        }

        private void InitParity(ComboBox combobox)
        {
            // Заполнение комбобокса Parity
            
            combobox.Items.Clear();
            combobox.Items.Add("Нет");
            combobox.Items.Add("Четная");
            combobox.Items.Add("Нечетная");
        }

        private void InitStopbits(ComboBox combobox)
        {
            // Заполнение комбобокса Stopbits
            
            combobox.Items.Clear();
            combobox.Items.Add("1");
            combobox.Items.Add("2");
        }

        /// <summary>
        /// Parity is the item index, so the order of entries in InitParity defines what 0, 1 and 2
        /// mean.
        /// </summary>
        private int GetParity(ComboBox combobox)
        {
            // Получить состояние бита четности
            // 0 - нет
            // 1 - четная
            // 2 - нечетная
            
            return combobox.SelectedIndex;
        }

        private void SetParity(ComboBox combobox, int value)
        {
            // Установить состояние бита четности
            // 0 - нет
            // 1 - четная
            // 2 - нечетная
            
            combobox.SelectedIndex = value;
        }


        private void SetDouble(TextBox textbox, double value)
        {
            // Текст в TextBox из значения типа double

            textbox.Text = Conv.DoubleToStr(value);
        }

        private double GetDouble(TextBox textbox)
        {
            // Tип double из текста в TextBox 

            return textbox.Text.ToDoubleEx();
        }

        private void SetInt(TextBox textbox, int value)
        {
            // Текст в TextBox из значения типа int

            textbox.Text = value.ToStringEx();
        }

        private int GetInt(TextBox textbox)
        {
            // Tип int из текста в TextBox 

            return textbox.Text.ToIntEx(10);
        }

        private void SetInt(ComboBox combobox, int value)
        {
            // Текст в ComboBox из значения типа int

            combobox.Text = value.ToString();
        }

        /// <summary>
        /// Conversions go through the project's text extensions, and none of these helpers checks
        /// for empty or unparseable text itself.
        /// </summary>
        private int GetInt(ComboBox combobox)
        {
            // Tип int из текста в ComboBox 

            return combobox.Text.ToIntEx(10);
        }

        private string GetString(ComboBox combobox)
        {
            // Получить из комбобокса
            
            return combobox.Text;
        }

        private void SetString(ComboBox combobox, string value)
        {
            // Установить в комбобокса

            combobox.Text = value;
        }

        /// <summary>
        /// Holds the connection type as the display text from DeviceConnectTyp ToText, which
        /// ConfigCreateView compares against to choose the rows.
        /// </summary>
        public string ConnectTypStr
        {
            get { return GetString(_comboBoxConnectTyp); }
            set { SetString(_comboBoxConnectTyp, value); }
        }

        /// <summary>
        /// Kept as text because the list ends with a non-numeric entry for an unlimited count.
        /// </summary>
        public string DeviceIOAttempts
        {
            get { return GetString(_comboBoxDeviceIOAttempts); }
            set { SetString(_comboBoxDeviceIOAttempts, value); }
        }

        public string SmartIO
        {
            get { return GetString(_comboBoxSmartIO); }
            set { SetString(_comboBoxSmartIO, value); }
        }


        public string Rs232Port
        {
            get { return GetString(_comboBoxRS232Port); }
            set { SetString(_comboBoxRS232Port, value); }
        }

        public string Rs232BaudRate
        {
            get { return GetString(_comboBoxRS232BaudRate); }
            set { SetString(_comboBoxRS232BaudRate, value); }
        }

        public string ModemPort
        {
            get { return GetString(_comboBoxModemPort); }
            set { SetString(_comboBoxModemPort, value); }
        }

        public string ModemBaudRate
        {
            get { return GetString(_comboBoxModemBaudRate); }
            set { SetString(_comboBoxModemBaudRate, value); }
        }

        /// <summary>
        /// Text box properties read and write the control directly, so the values are whatever the
        /// user typed, with no checking here.
        /// </summary>
        public string ModemInitString
        {
            get { return _textBoxModemInitString.Text; }
            set { _textBoxModemInitString.Text = value; }
        }

        public string TcpAddress
        {
            get { return _textBoxTcpAddress.Text; }
            set { _textBoxTcpAddress.Text = value; }
        }

        public string TcpPort
        {
            get { return _textBoxTcpPort.Text; }
            set { _textBoxTcpPort.Text = value; }
        }

        /// <summary>
        /// Maps the four combo box texts to codes 0 to 3 in list order; any other text, including
        /// an empty one, reads as 255. The setter does the reverse, so setting 2 shows CHAP, and
        /// any value above 3, such as 255, empties the text.
        /// </summary>
        public byte PPPAuth
        {
            get
            {
                if (GetString(_comboBoxPPPAuth) == "PAP/CHAP")
                    return 0;
                if (GetString(_comboBoxPPPAuth) == "PAP")
                    return 1;
                if (GetString(_comboBoxPPPAuth) == "CHAP")
                    return 2;
                if (GetString(_comboBoxPPPAuth) == "Нет")
                    return 3;
                
                return 255;
            }
                        
            set
            {
                if (value == 0)
                {
                    SetString(_comboBoxPPPAuth, "PAP/CHAP");
                    return;
                }
                if (value == 1)
                {
                    SetString(_comboBoxPPPAuth, "PAP");
                    return;
                }
                if (value == 2)
                {
                    SetString(_comboBoxPPPAuth, "CHAP");
                    return;
                }
                if (value == 3)
                {
                    SetString(_comboBoxPPPAuth, "Нет");
                    return;
                }
            
                SetString(_comboBoxPPPAuth, "");
            }
        }

        /// <summary>
        /// Plain flag, not a control; a change takes effect only the next time ConfigCreateView
        /// runs.
        /// </summary>
        public bool PPPAuthVisible
        {
            get { return _comboBoxPPPAuthVisible; }
            set { _comboBoxPPPAuthVisible = value; }
        }
        
        public string NewsEnable
        {
            get { return GetString(_comboBoxNewsEnable); }
            set { SetString(_comboBoxNewsEnable, value); }
        }

        /// <summary>
        /// Backed by a field, not a control. It is set by the news button and reset when the
        /// controls are built.
        /// </summary>
        public bool NewsShowNow
        {
            get { return _newsShowNow; }
            set { _newsShowNow = value; }
        }

        public string HelpAreaDisable
        {
            get { return GetString(_comboBoxHelpAreaDisable); }
            set { SetString(_comboBoxHelpAreaDisable, value); }
        }

        public string WiaHost
        {
            get { return _textBoxWiaHost.Text; }
            set { _textBoxWiaHost.Text = value; }
        }

        public string WiaToken
        {
            get { return _textBoxWiaToken.Text; }
            set { _textBoxWiaToken.Text = value; }
        }

        // ========================================================================================================================================

        private void ConfigInitControls()
        {
            // Создание контролов

            _newsShowNow = false;

            // general ----------------------------------------------------------------------

            _comboBoxConnectTyp = new ComboBox();
            // These entries must give the same ToText strings that ConfigCreateView compares
            // against. PcnDrive and Usb add no extra rows there.
            _comboBoxConnectTyp.Items.Add(DeviceConnectTyp.Rs232.ToText());
            _comboBoxConnectTyp.Items.Add(DeviceConnectTyp.PcnDrive.ToText());
            _comboBoxConnectTyp.Items.Add(DeviceConnectTyp.Wia.ToText());
            _comboBoxConnectTyp.Items.Add(DeviceConnectTyp.Usb.ToText());
            _comboBoxConnectTyp.Items.Add(DeviceConnectTyp.Data.ToText());
            // Hooked after the items are added; the handler rebuilds the list when the user picks
            // a different type.
            _comboBoxConnectTyp.SelectionChanged += _comboBoxChannelType_SelectionChanged;

            _comboBoxDeviceIOAttempts = new ComboBox();
            _comboBoxDeviceIOAttempts.Items.Add("1");
            _comboBoxDeviceIOAttempts.Items.Add("2");
            _comboBoxDeviceIOAttempts.Items.Add("3");
            _comboBoxDeviceIOAttempts.Items.Add("4");
            _comboBoxDeviceIOAttempts.Items.Add("5");
            _comboBoxDeviceIOAttempts.Items.Add("6");
            _comboBoxDeviceIOAttempts.Items.Add("7");
            _comboBoxDeviceIOAttempts.Items.Add("10");
            _comboBoxDeviceIOAttempts.Items.Add("20");
            _comboBoxDeviceIOAttempts.Items.Add("50");
            _comboBoxDeviceIOAttempts.Items.Add("100");
            _comboBoxDeviceIOAttempts.Items.Add("Не ограничено");

            _comboBoxSmartIO = new ComboBox();
            _comboBoxSmartIO.Items.Add("Да");
            _comboBoxSmartIO.Items.Add("Нет");
            _comboBoxSmartIO.ToolTip = "Запись только измененных блоков конфигурации";

            // rs232 ------------------------------------------------------------------------

            _comboBoxRS232Port = new ComboBox();
            InitPortName(_comboBoxRS232Port);

            _comboBoxRS232BaudRate = new ComboBox();
            InitBaudrate(_comboBoxRS232BaudRate);

            // modem ------------------------------------------------------------------------

            _comboBoxModemPort = new ComboBox();
            InitPortName(_comboBoxModemPort);

            _comboBoxModemBaudRate = new ComboBox();
            InitBaudrate(_comboBoxModemBaudRate);

            _textBoxModemInitString = new TextBox();

            // tcpip ------------------------------------------------------------------------

            _textBoxTcpAddress = new TextBox();
            _textBoxTcpPort = new TextBox();

            // communication ----------------------------------------------------------------

            _comboBoxPPPAuth = new ComboBox();
            _comboBoxPPPAuth.Items.Add("PAP/CHAP");
            _comboBoxPPPAuth.Items.Add("PAP");
            _comboBoxPPPAuth.Items.Add("CHAP");
            _comboBoxPPPAuth.Items.Add("Нет");
            _comboBoxPPPAuth.ToolTip = "По умолчанию 'PAP/CHAP', используйте другие значения только если возникли проблемы установки PPP с некоторыми операторами сотовой связи.";
            // Keeps the PPP row out of the list unless PPPAuthVisible is set to true before the
            // list is built.
            PPPAuthVisible = false;

            // news -------------------------------------------------------------------------

            _comboBoxNewsEnable = new ComboBox();
            // The right margin of 4 keeps the combo box from touching the button in the next
            // column.
            _comboBoxNewsEnable.Margin = new Thickness(0, 0, 4, 0);
            _comboBoxNewsEnable.Items.Add("Да");
            _comboBoxNewsEnable.Items.Add("Нет");

            _buttonShowNews = new Button();
            _buttonShowNews.Content = "Смотреть все...";
            _buttonShowNews.ToolTip = "Просмотр всех новостей для активного типа устройства";
            // Column 1 of the news grid; the combo box stays in the default column 0.
            _buttonShowNews.SetValue(Grid.ColumnProperty, 1);
            _buttonShowNews.Click += _buttonShowNews_Click;

            _gridNews = new Grid();
            _gridNews.ColumnDefinitions.Add(new ColumnDefinition());
            _gridNews.ColumnDefinitions.Add(new ColumnDefinition());
            // Splits the row 30 to 70 percent between the combo box and the button.
            _gridNews.ColumnDefinitions[0].Width = new GridLength(0.3, GridUnitType.Star);
            _gridNews.ColumnDefinitions[1].Width = new GridLength(0.7, GridUnitType.Star);
            _gridNews.Children.Add(_comboBoxNewsEnable);
            _gridNews.Children.Add(_buttonShowNews);

            _comboBoxHelpAreaDisable = new ComboBox();
            _comboBoxHelpAreaDisable.Items.Add("Нет");
            _comboBoxHelpAreaDisable.Items.Add("Да");

            // wialon

            _textBoxWiaHost = new TextBox();
            _textBoxWiaToken = new TextBox();
        }

        /// <summary>
        /// Setting DialogResult closes the dialog as accepted, so preferences are saved on closing
        /// just as with OK, and NewsShowNow tells the caller that the news list was asked for.
        /// </summary>
        private void _buttonShowNews_Click(object sender, RoutedEventArgs e)
        {
            // Просмотреть все новости
            
            _newsShowNow = true;
            DialogResult = true;
        }

        /// <summary>
        /// In WPF the combo box Text is updated after SelectionChanged, so here Text still holds
        /// the old type and SelectedItem holds the new one. The list is rebuilt only when they
        /// differ and Text is not empty, which skips a selection made while Text is still empty.
        /// </summary>
        private void _comboBoxChannelType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Выбор другого типа канала
            
            string text1 = (sender as ComboBox).Text;
            string text2 = "";

            if ((sender as ComboBox).SelectedItem != null)
            {
                text2 = (sender as ComboBox).SelectedItem.ToString();

                if ((text2 != text1) && (text1 != ""))
                {
                    // Writes the new type to Text first, because ConfigCreateView reads
                    // ConnectTypStr to choose the rows.
                    ConnectTypStr = text2;
                    ConfigCreateView();
                    ConfigRefreshView();
                }
            }
        }

        /// <summary>
        /// Always adds the three general rows, then the rows for the chosen type: two for Rs232,
        /// three for Data, two for Wia, and none for other types. These are followed by the
        /// optional PPP row and the news and view rows. Row order here is the order within each
        /// group.
        /// </summary>
        private void ConfigCreateView()
        {
            // Создание вида списка

            _items.Clear();

            AddToView("Общие настройки", "Используемый канал подключения", _comboBoxConnectTyp);
            AddToView("Общие настройки", "Попыток подключения", _comboBoxDeviceIOAttempts);
            AddToView("Общие настройки", "Быстрая запись конфигурации", _comboBoxSmartIO);

            if (ConnectTypStr == DeviceConnectTyp.Rs232.ToText())
            {
                AddToView("Параметры соединения через COM порт", "Порт", _comboBoxRS232Port);
                AddToView("Параметры соединения через COM порт", "Скорость", _comboBoxRS232BaudRate);
            }
            else if (ConnectTypStr == DeviceConnectTyp.Data.ToText())
            {
                AddToView("Параметры соединения через DATA модем", "Порт", _comboBoxModemPort);
                AddToView("Параметры соединения через DATA модем", "Скорость", _comboBoxModemBaudRate);
                AddToView("Параметры соединения через DATA модем", "Строка инициализации", _textBoxModemInitString);
            }
            else if (ConnectTypStr == DeviceConnectTyp.Wia.ToText())
            {
                AddToView("Параметры соединения через Wialon", "Хост", _textBoxWiaHost);
                AddToView("Параметры соединения через Wialon", "Токен", _textBoxWiaToken);
            }

            if (PPPAuthVisible)
                AddToView("Конфигурация сетей", "Тип авторизации PPP", _comboBoxPPPAuth);

            AddToView("Новости", "Разрешить уведомления", _gridNews);

            AddToView("Вид", "Скрывать поле комментариев", _comboBoxHelpAreaDisable);
        }

        /// <summary>
        /// Clearing and re-adding the Category grouping makes the default view regroup the current
        /// _items. Since the List raises no change events, this reset is what shows a rebuilt list.
        /// It needs _icv from Window_Loaded.
        /// </summary>
        private void ConfigRefreshView()
        {
            _icv.GroupDescriptions.Clear();
            _icv.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
        }

        /// <summary>
        /// Each row starts visible with an empty comment, and rows keep the order of the calls.
        /// </summary>
        private void AddToView(string category, string name, object content)
        {
            // Добавить строку в список

            ConfgListItem item = new ConfgListItem(category, name, content, "");
            _items.Add(item);
        }

        // Обработчики событий ===============================================

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Загрузка

            ConfigCreateView();

            // DataContext
            DataContext = _items;

            // Создать обертку CollectionViewSource вокруг ItemsSource
            _icv = CollectionViewSource.GetDefaultView(_items);

            // Создать PropertyGroupDescription 
            ConfigRefreshView();
        }

        /// <summary>
        /// Settings are saved only when the dialog was accepted (OK or the news button).
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Выход
            
            if (DialogResult == true) Program.Config.PrefConfig.Save(this);
        }

        /// <summary>
        /// Setting DialogResult to true closes the dialog and lets the closing handler save
        /// preferences.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// False closes the dialog without saving, because saving on closing happens only for true.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
