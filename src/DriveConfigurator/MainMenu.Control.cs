/*
 * Builds the application's main menu in code and routes item clicks to one handler delegate. The
 * constructor creates each item, tags most of them with a MainMenuOperation and nests them under
 * File and Help, with Settings at the top level. A single click handler reads the tag back and
 * passes it to the delegate supplied through Init or the Handler property. Help instead runs a
 * command, and the items are exposed as properties so their state can be changed from outside.
 */
using SharpLib;
using System.Windows;
using System.Windows.Controls;

namespace DriveConfigurator {
    public partial class MainMenuControl :Menu {
        /// <summary>
        /// Delegate that receives the chosen operation; it must be set before any tagged item is
        /// clicked, because item_Click calls it without a null check.
        /// </summary>
        private MainMenuHandler _handler;
        private MenuItem _addNewItem;
        private MenuItem _connectPcnItem;
        private MenuItem _disconnectPcnItem;
        private MenuItem _tasksRunItem;
        private MenuItem _tasksStopItem;
        private MenuItem _searchDevItem;
        private MenuItem _searchKeyItem;
        private MenuItem _fileItem;
        private MenuItem _configItem;
        private MenuItem _helpMainItem;
        private MenuItem _helpItem;
        private MenuItem _aboutItem;
        private MenuItem _exitItem;

        /// <summary>
        /// Same field that Init sets; either way of assigning works.
        /// </summary>
        public MainMenuHandler Handler {
            get { return _handler; }
            set { _handler = value; }
        }

        #region Main menu items

        /// <summary>
        /// Assigning a new item only replaces the stored reference: the menu still holds the item
        /// built in the constructor, so the new one is neither shown nor wired to item_Click.
        /// </summary>
        public MenuItem AddNewItem {
            get { return _addNewItem; }
            set { _addNewItem = value; }
        }

        public MenuItem ConnectPcnItem {
            get { return _connectPcnItem; }
            set { _connectPcnItem = value; }
        }

        public MenuItem DisconnectPcnItem {
            get { return _disconnectPcnItem; }
            set { _disconnectPcnItem = value; }
        }

        public MenuItem TasksRunItem {
            get { return _tasksRunItem; }
            set { _tasksRunItem = value; }
        }

        public MenuItem TasksStopItem {
            get { return _tasksStopItem; }
            set { _tasksStopItem = value; }
        }

        public MenuItem SearchDevItem {
            get { return _searchDevItem; }
            set { _searchDevItem = value; }
        }

        public MenuItem SearchKeyItem {
            get { return _searchKeyItem; }
            set { _searchKeyItem = value; }
        }

        public MenuItem FileItem {
            get { return _fileItem; }
            set { _fileItem = value; }
        }

        public MenuItem ConfigItem {
            get { return _configItem; }
            set { _configItem = value; }
        }

        public MenuItem HelpMainItem {
            get { return _helpMainItem; }
            set { _helpMainItem = value; }
        }

        public MenuItem HelpItem {
            get { return _helpItem; }
            set { _helpItem = value; }
        }

        public MenuItem AboutItem {
            get { return _aboutItem; }
            set { _aboutItem = value; }
        }

        public MenuItem ExitItem {
            get { return _exitItem; }
            set { _exitItem = value; }
        }
        #endregion Main menu items

        /// <summary>
        /// InitializeComponent runs first so that the XAML part of this partial class is loaded
        /// before the items are added in code.
        /// </summary>
        public MainMenuControl() :base() {
            InitializeComponent();

            #region Main menu items

            // File has no Tag or Click handler, so clicking it only opens its submenu and never
            // reaches item_Click; Help is built the same way.
            _fileItem = new MenuItem();
            _fileItem.Height = 24;
            _fileItem.Header = "Файл";

            _connectPcnItem = new MenuItem();
            // The Tag carries the operation that item_Click casts back, so every item wired to
            // item_Click needs a MainMenuOperation Tag or the cast throws.
            _connectPcnItem.Tag = MainMenuOperation.ConnectPcn;
            _connectPcnItem.Click += new RoutedEventHandler(item_Click);
            _connectPcnItem.Header = "Подключиться к серверу...";

            _addNewItem = new MenuItem();
            _addNewItem.Tag = MainMenuOperation.AddNew;
            _addNewItem.Click += new RoutedEventHandler(item_Click);
            _addNewItem.Header = "Добавить устройство...";

            _disconnectPcnItem = new MenuItem();
            _disconnectPcnItem.Tag = MainMenuOperation.DisconnectPcn;
            _disconnectPcnItem.Click += new RoutedEventHandler(item_Click);
            // Disconnect starts disabled, as does Stop below; this file never enables them again.
            _disconnectPcnItem.IsEnabled = false;
            _disconnectPcnItem.Header = "Разорвать соединение с сервером";

            _tasksRunItem = new MenuItem();
            _tasksRunItem.Tag = MainMenuOperation.TasksRun;
            _tasksRunItem.Click += new RoutedEventHandler(item_Click);
            _tasksRunItem.Header = "Начать выполнение задач";

            _tasksStopItem = new MenuItem();
            _tasksStopItem.Tag = MainMenuOperation.TasksStop;
            _tasksStopItem.Click += new RoutedEventHandler(item_Click);
            _tasksStopItem.IsEnabled = false;
            _tasksStopItem.Header = "Приостановить выполнение задач";

            _searchDevItem = new MenuItem();
            _searchDevItem.Tag = MainMenuOperation.SearchDev;
            _searchDevItem.Click += new RoutedEventHandler(item_Click);
            // InputGestureText only displays the shortcut next to the header; it does not register
            // a key binding.
            _searchDevItem.InputGestureText = "Ctrl+F";
            _searchDevItem.Header = "Поиск по номеру / имени объекта...";

            _searchKeyItem = new MenuItem();
            _searchKeyItem.Tag = MainMenuOperation.SearchKey;
            _searchKeyItem.Click += new RoutedEventHandler(item_Click);
            _searchKeyItem.InputGestureText = "Ctrl+K";
            _searchKeyItem.Header = "Поиск ключа / кода...";

            // Settings is a top-level item with no subitems, so clicking it raises Click directly.
            _configItem = new MenuItem();
            _configItem.Tag = MainMenuOperation.Config;
            _configItem.Click += new RoutedEventHandler(item_Click);
            _configItem.Header = "Настройки";

            _exitItem = new MenuItem();
            _exitItem.Tag = MainMenuOperation.Exit;
            _exitItem.Click += new RoutedEventHandler(item_Click);
            _exitItem.Header = "Выход";

            _helpMainItem = new MenuItem();
            _helpMainItem.Header = "Помощь";

            _helpItem = new MenuItem();
            _helpItem.Header = "Справка";
            // Help runs a command instead of using a Tag and Click, so item_Click never sees it,
            // and its enabled state follows the command's CanExecute.
            _helpItem.Command = Program.HelpCommand;

            _aboutItem = new MenuItem();
            _aboutItem.Header = "О программе";
            _aboutItem.Tag = MainMenuOperation.About;
            _aboutItem.Click += new RoutedEventHandler(item_Click);

            // The order of these calls is the order shown in the submenu, with separators grouping
            // device, server, task, search and exit entries.
            _fileItem.Items.Add(_addNewItem);
            _fileItem.Items.Add(new Separator());
            _fileItem.Items.Add(_connectPcnItem);
            _fileItem.Items.Add(_disconnectPcnItem);
            _fileItem.Items.Add(new Separator());
            _fileItem.Items.Add(_tasksRunItem);
            _fileItem.Items.Add(_tasksStopItem);
            _fileItem.Items.Add(new Separator());
            _fileItem.Items.Add(_searchDevItem);
            _fileItem.Items.Add(_searchKeyItem);
            _fileItem.Items.Add(new Separator());
            _fileItem.Items.Add(_exitItem);

            _helpMainItem.Items.Add(_helpItem);
            _helpMainItem.Items.Add(new Separator());
            _helpMainItem.Items.Add(_aboutItem);

            // Top-level order: File, Settings, Help.
            this.Items.Add(_fileItem);
            this.Items.Add(_configItem);
            this.Items.Add(_helpMainItem);

            #endregion Main menu items
        }

        public void Init(MainMenuHandler handler) {
            _handler = handler;
        }

        private void item_Click(object sender, RoutedEventArgs e) {
            // Unboxes the tag set in the constructor; for example, clicking Exit sends
            // MainMenuOperation.Exit to the handler.
            MainMenuOperation item = (MainMenuOperation)((MenuItem)sender).Tag;
            _handler(item);
        }
    }
}
