/*
 * Runs the main window: it loads the device models, builds the device tree from them and routes
 * main-menu, hotkey and context-menu operations to dialogs that read, write or template a device,
 * and the model is saved after the dialogs that can change it. Most operations end in RebuildTree,
 * which rebuilds the whole tree from _manager.Models and reselects the current device's node.
 * Server and USB callbacks attach a connection to the model with the same serial number, or else
 * keep it in the manager's not-in-list collections. Device tasks advance on a DispatcherTimer tick
 * until no enabled task is left. Closing the window stops running tasks, then saves the manager,
 * stops the USB thread, disconnects from the server and saves the news and the config.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SharpLib;

namespace DriveConfigurator
{
    /// <summary>
    /// Главное окно: главное меню, дерево устройств и рабочая область.
    /// Окно создает менеджер устройств, загружает файлы устройств при старте и сохраняет текущее
    /// устройство при смене выбора (MirevelDeviceManager.Current) и при выходе.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the device models and the current device; the tree, the tabs, the task timer and
        /// both connection callbacks read and change its state.
        /// </summary>
        private MirevelDeviceManager _manager;
        /// <summary>
        /// Server connection; its Callback reports a device's online state by serial number to
        /// OnManagerPcn.
        /// </summary>
        private MirevelDeviceManagerPcn _managerPcn;
        /// <summary>
        /// USB watcher; its Callback reports attached and removed USB connections to OnManagerUsb.
        /// </summary>
        private MirevelDeviceManagerUsb _managerUsb;
        private MirevelNewsManager _newsManager;
        /// <summary>
        /// Hidden news window whose thread refreshes news in the background; null when refresh is
        /// off or has been stopped.
        /// </summary>
        private WindowNews _newsRefresh;
        private DeviceTreeContextMenu _treeMenu;
        /// <summary>
        /// Drives task execution: each tick calls DoTasksTick once, on the window's thread.
        /// </summary>
        private DispatcherTimer _timerTasks;

        /// <summary>
        /// Interval between task ticks in milliseconds.
        /// </summary>
        private const int TASKS_TICK_MS = 500;

        public MainWindow()
        {
            InitializeComponent();
            Program.CurrentWindow = this;

            // Menu clicks come back as MainMenuOperation values to OnMainMenu.
            PART_mainMenu.Init(new MainMenuHandler(OnMainMenu));

            _manager = new MirevelDeviceManager();
            // Models must be loaded before the connection settings are pushed into them and before
            // the tree and the news manager are built from them.
            _manager.LoadAll();
            UpdateConnectTyp();

            _treeMenu = new DeviceTreeContextMenu();
            _treeMenu.Callback = OnTreeMenu;
            // Built with no current device, so at start no node is selected and ShowTabs below
            // shows the empty view.
            PART_deviceTree.Build(_manager.Models, null);

            _managerPcn = new MirevelDeviceManagerPcn(false);
            _managerPcn.Callback += OnManagerPcn;

            // The USB authentication type is taken from the program settings once, at window
            // creation.
            _managerUsb = new MirevelDeviceManagerUsb(Program.Config.UsbAuthType);
            _managerUsb.Callback += OnManagerUsb;

            // News are kept only for the distinct types of the configured devices.
            _newsManager = new MirevelNewsManager(GetDeviceTypes());
            StartNewsRefresh();

            // Задачи выполняются по шагу за тик, в потоке окна: окна задач сообщают о ходе работы в поток, который их запустил
            _timerTasks = new DispatcherTimer();
            _timerTasks.Interval = TimeSpan.FromMilliseconds(TASKS_TICK_MS);
            _timerTasks.Tick += TimerTasks_Tick;

            // The tabs report tab changes and changes that must show in the tree; both handlers
            // refresh this window.
            PART_tabsControl.OnTabSelectionChanged += OnTabSelectionChanged;
            PART_tabsControl.OnUpdateTreeStructure += OnUpdateTreeStructure;
            // The tasks tab works on the same manager whose tasks the timer runs.
            PART_tabsControl.PART_stiTasksControl.DeviceMgr = _manager;
            // Help visibility is set before ShowTabs, because OnTabSelectionChanged loads a help
            // page only into a visible browser.
            UpdateHelpArea();
            ShowTabs();

            InitCommands();
        }

        #region Команды и клавиши

        private void InitCommands()
        {
            // Hotkeys share the context-menu path: DoTreeOperation applies the operation to the
            // selected tree node.
            AddCommand(MainWindowCustomCommands.DoItemNew, new KeyGesture(Key.N, ModifierKeys.Control), delegate { AddDevice(); });
            AddCommand(MainWindowCustomCommands.DoReadConf, new KeyGesture(Key.F5), delegate { DoTreeOperation(DeviceTreeMenuOperation.ReadBase); });
            AddCommand(MainWindowCustomCommands.DoWriteConf, new KeyGesture(Key.F2), delegate { DoTreeOperation(DeviceTreeMenuOperation.WriteBase); });
            // F6 is sent as plain ReadTemplate and resolved by the selected node's kind in
            // DoTreeOperation.
            AddCommand(MainWindowCustomCommands.DoLoadTemplate, new KeyGesture(Key.F6), delegate { DoTreeOperation(DeviceTreeMenuOperation.ReadTemplate); });
            AddCommand(MainWindowCustomCommands.DoSearchDevs, new KeyGesture(Key.F, ModifierKeys.Control), delegate { SearchDevices(); });
            AddCommand(MainWindowCustomCommands.DoSearchKeys, new KeyGesture(Key.K, ModifierKeys.Control), delegate { SearchKeys(); });
            AddCommand(DeviceTreeCustomCommands.DoItemDel, new KeyGesture(Key.Delete), delegate { DoTreeOperation(DeviceTreeMenuOperation.Delete); });
            // DoItemSel has no key; the device comes as the command parameter, and a parameter
            // that is not a MirevelDeviceModel becomes null, which clears the current device.
            AddCommand(DeviceTreeCustomCommands.DoItemSel, null, delegate(object sender, ExecutedRoutedEventArgs e) { SelectDevice(e.Parameter as MirevelDeviceModel); });
        }

        private void AddCommand(RoutedCommand command, KeyGesture gesture, ExecutedRoutedEventHandler handler)
        {
            // The command binding alone serves commands raised from menus or controls; a key
            // binding is added only when a gesture is given.
            CommandBindings.Add(new CommandBinding(command, handler));
            if (gesture != null)
                InputBindings.Add(new KeyBinding(command, gesture));
        }

        #endregion

        #region Главное меню

        private void OnMainMenu(MainMenuOperation operation)
        {
            switch (operation)
            {
                case MainMenuOperation.AddNew:
                    AddDevice();
                    break;
                case MainMenuOperation.ConnectPcn:
                    ConnectPcn();
                    break;
                case MainMenuOperation.DisconnectPcn:
                    DisconnectPcn();
                    break;
                case MainMenuOperation.TasksRun:
                    TasksRun();
                    break;
                case MainMenuOperation.TasksStop:
                    TasksStop();
                    break;
                case MainMenuOperation.SearchDev:
                    SearchDevices();
                    break;
                case MainMenuOperation.SearchKey:
                    SearchKeys();
                    break;
                case MainMenuOperation.Config:
                    ShowConfig();
                    break;
                case MainMenuOperation.About:
                    ShowAbout();
                    break;
                case MainMenuOperation.Exit:
                    // Close raises Window_Closing, which does the saving.
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Окно настроек; настройки сохраняет само окно при закрытии, затем они передаются моделям
        /// </summary>
        private void ShowConfig()
        {
            WindowConfig window = new WindowConfig();
            window.ShowDialog();
            // After the dialog the new connection settings are pushed into every model, the help
            // area is shown or hidden, and the header, status and help page are refreshed.
            UpdateConnectTyp();
            UpdateHelpArea();
            OnTabSelectionChanged();

            if (window.NewsShowNow)
            {
                MirevelDeviceModel model = _manager.Current;
                // With no current device the news window is opened for MirevelDeviceTyp.Unknow.
                ShowNews(model != null ? model.Typ : MirevelDeviceTyp.Unknow);
            }
        }

        private void ShowAbout()
        {
            // The version shown is the executing assembly's version.
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            WindowMessageBox.ShowInformation("Конфигуратор панелей охраны и телеметрии\nВерсия " + version);
        }

        /// <summary>
        /// Параметры подключения из настроек программы - во все модели
        /// </summary>
        private void UpdateConnectTyp()
        {
            ProgramConfig config = Program.Config;
            // Every model gets the same connection type and parameters; switching the connection
            // type in the settings affects all devices at once.
            _manager.UpdateConnectTyp(config.ConnectTypStr, config.Rs232Port, config.Rs232BaudRate, config.ModemPort,
                config.ModemBaudRate, config.ModemInitString, config.TcpAddress, config.TcpPort, config.WiaHost, config.WiaToken);
        }

        #endregion

        #region Устройства

        /// <summary>
        /// Добавить устройство: тип, номер и шаблон настроек из окна добавления
        /// </summary>
        private void AddDevice()
        {
            // Opened for a whole device (Sti) of unknown type, so the user picks the type in the
            // dialog.
            WindowAddPart window = new WindowAddPart(DeviceTreeItemTyp.Sti, MirevelDeviceTyp.Unknow);
            if (window.ShowDialog() != true)
                return;

            // A null result ends the addition: nothing is templated, saved or selected.
            MirevelDeviceModel model = _manager.Add(window.SelectedDevice, window.Serial, false, true);
            if (model == null)
                return;
            // The template is applied as a whole-device template before the first Save, so the
            // device's first saved state already holds it.
            if (window.SelectedTemplate != null)
                model.ApplyTemplate(window.SelectedTemplate, DeviceTreeItemTyp.Sti);
            model.Save();

            // A new device can bring a new device type, so the news manager is rebuilt for the new
            // type list.
            RebuildNews();
            // Makes the new device current and rebuilds the tree with its node selected.
            SelectDevice(model);
        }

        private void DeleteDevice(MirevelDeviceModel model)
        {
            if (WindowMessageBox.ShowQuestion("Удалить устройство " + model.Desc + ", S/N " + model.Serial + "?") != MessageBoxResult.Yes)
                return;
            // The deleted device must not stay current; with Current null the rebuilt tree has no
            // selected node.
            if (_manager.Current == model)
                _manager.Current = null;
            _manager.Delete(model.Serial);
            RebuildTree();
        }

        /// <summary>
        /// Выбрать устройство: оно становится текущим (прежнее при этом сохраняется)
        /// </summary>
        private void SelectDevice(MirevelDeviceModel model)
        {
            // RebuildTree selects the current device's node, and that selection raises
            // SelectedItemChanged, which shows its tabs.
            _manager.Current = model;
            RebuildTree();
        }

        private void RebuildTree()
        {
            PART_deviceTree.Build(_manager.Models, _manager.Current);
        }

        private void SearchDevices()
        {
            WindowSearchDevsInConf window = new WindowSearchDevsInConf(_manager);
            // Nothing changes when the dialog is cancelled or nothing was chosen.
            if (window.ShowDialog() == true && window.SelectedDev != null)
                SelectDevice(_manager.Search(window.SelectedDev.Sn));
        }

        private void SearchKeys()
        {
            WindowSearchKeysInConf window = new WindowSearchKeysInConf(_manager);
            if (window.ShowDialog() == true && window.SelectedKey != null)
            {
                // Вкладка ключей откроется на найденном ключе
                MirevelDeviceModel model = _manager.Search(window.SelectedKey.Serial);
                // KeySelected is set before selection so the keys tab of the device opens on the
                // found key.
                model.KeySelected = window.SelectedKey.Index;
                SelectDevice(model);
            }
        }

        /// <summary>
        /// Distinct device types in model order; for models of types A, B, A the list is A, B, and
        /// with no models it is empty.
        /// </summary>
        private List<MirevelDeviceTyp> GetDeviceTypes()
        {
            List<MirevelDeviceTyp> types = new List<MirevelDeviceTyp>();
            foreach (MirevelDeviceModel model in _manager.Models)
            {
                if (!types.Contains(model.Typ))
                    types.Add(model.Typ);
            }
            return types;
        }

        #endregion

        #region Дерево устройств

        private void PART_deviceTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Build clears the tree before refilling it, which raises this event with no selected
            // node; Current is then left unchanged, so RebuildTree can still select it.
            DeviceTreeItem item = PART_deviceTree.SelectedDeviceItem;
            if (item != null)
                _manager.Current = item.Model;
            ShowTabs();
        }

        /// <summary>
        /// Вкладки выбранного узла дерева (модель устройства, вид узла, адрес модуля)
        /// </summary>
        private void ShowTabs()
        {
            DeviceTreeItem item = PART_deviceTree.SelectedDeviceItem;
            DeviceTreeItemModule module = item as DeviceTreeItemModule;
            // Set by SetView when the help page must be emptied.
            bool isCommentAreaClear = false;
            // Non-module nodes pass address 0; the last argument is true only when the manager
            // holds more than one multi-Sti model.
            PART_tabsControl.SetView(item != null ? item.Model : null, item != null ? item.Typ : DeviceTreeItemTyp.Unknow,
                module != null ? module.Adr : 0, ref isCommentAreaClear, _manager.ModelsMultiSti.Count > 1);
            // The header, status bar and help page follow the view just set.
            OnTabSelectionChanged();
            if (isCommentAreaClear)
                PART_webBrowserHelp.NavigateToString("<html></html>");

            // Новые новости для типа выбранного устройства показываются, если уведомления разрешены
            if (item != null && Program.Config.NewsEnable == PrefWindowConfig.YES && _newsManager.IsNew(item.Model.Typ))
                ShowNews(item.Model.Typ);
        }

        /// <summary>
        /// Заголовок, строка состояния и страница справки выбранной вкладки
        /// </summary>
        private void OnTabSelectionChanged()
        {
            PART_textWorkspacesHeader.Text = PART_tabsControl.StrWorkspacesHeader;
            PART_textStatus.Text = PART_tabsControl.StrStatusBar;
            // The help page is loaded from an application resource only when the browser is
            // visible and the tab names a page; otherwise the previous page stays.
            if (PART_webBrowserHelp.Visibility == Visibility.Visible && PART_tabsControl.UriCommentArea != null)
                PART_webBrowserHelp.NavigateToStream(Application.GetResourceStream(PART_tabsControl.UriCommentArea).Stream);
        }

        /// <summary>
        /// Изменение во вкладках, которое видно в дереве (например задачи): дерево строится заново
        /// </summary>
        private void OnUpdateTreeStructure(MirevelDeviceModel model)
        {
            // The whole tree is rebuilt from the manager, which also restores the current device's
            // node selection.
            RebuildTree();
        }

        /// <summary>
        /// Поле справки скрывается настройкой "Скрывать поле комментариев"
        /// </summary>
        private void UpdateHelpArea()
        {
            bool hidden = Program.Config.HelpAreaDisable == PrefWindowConfig.YES;
            // The splitter follows the browser, and the column width is 0 when hidden and 250 when
            // shown.
            PART_webBrowserHelp.Visibility = hidden ? Visibility.Collapsed : Visibility.Visible;
            PART_splitterHelp.Visibility = PART_webBrowserHelp.Visibility;
            PART_columnHelp.Width = hidden ? new GridLength(0) : new GridLength(250);
        }

        /// <summary>
        /// Правая кнопка: выбрать узел под курсором и открыть меню для него
        /// </summary>
        private void PART_deviceTree_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            // The click usually lands on a part of the header template, so the visual tree is
            // walked up to the enclosing TreeViewItemEx; a click on empty space ends with null.
            while (source != null && !(source is TreeViewItemEx))
                source = VisualTreeHelper.GetParent(source);

            TreeViewItemEx node = source as TreeViewItemEx;
            if (node != null)
                node.IsSelected = true;
            // With no node under the cursor the menu is shown for null; OnTreeMenu then accepts
            // only AddDevice.
            _treeMenu.ShowMenu(node != null ? node.Tag as DeviceTreeItem : null);
            // Marking the preview event handled stops the TreeView from processing the right click
            // itself.
            e.Handled = true;
        }

        /// <summary>
        /// Операция меню для выбранного узла дерева (горячие клавиши)
        /// </summary>
        private void DoTreeOperation(DeviceTreeMenuOperation oper)
        {
            DeviceTreeItem item = PART_deviceTree.SelectedDeviceItem;
            // Without a selected node only AddDevice does anything; F5, F2, F6 and Delete are
            // ignored.
            if (item == null)
            {
                if (oper == DeviceTreeMenuOperation.AddDevice)
                    AddDevice();
                return;
            }
            // ReadTemplate becomes ReadTemplateModule on a module node and ReadTemplateSti on any
            // other node.
            if (oper == DeviceTreeMenuOperation.ReadTemplate)
                oper = item.Typ == DeviceTreeItemTyp.Module ? DeviceTreeMenuOperation.ReadTemplateModule : DeviceTreeMenuOperation.ReadTemplateSti;
            OnTreeMenu(oper, item);
        }

        /// <summary>
        /// Операции контекстного меню дерева
        /// </summary>
        private void OnTreeMenu(DeviceTreeMenuOperation oper, DeviceTreeItem item)
        {
            // AddDevice needs no node, so it is handled before the null check.
            if (oper == DeviceTreeMenuOperation.AddDevice)
            {
                AddDevice();
                return;
            }
            if (item == null)
                return;

            MirevelDeviceModel model = item.Model;
            DeviceTreeItemModule module = item as DeviceTreeItemModule;
            // Only module nodes get a module model, so on other nodes the module template
            // operations do nothing.
            MirevelDeviceModel moduleModel = module != null ? model.GetModelByModule(module.Adr) : null;

            switch (oper)
            {
                case DeviceTreeMenuOperation.RefreshPcnState:
                    // Only sets the flag on the server manager; the refresh itself is left to that
                    // manager.
                    _managerPcn.IsRefreshPcnState = true;
                    break;
                case DeviceTreeMenuOperation.ReadBase:
                case DeviceTreeMenuOperation.WriteBase:
                    // A module node restricts the exchange to that module's address; -1 means the
                    // whole device.
                    WriteReadBase(model, oper == DeviceTreeMenuOperation.ReadBase ? DeviceBaseOperation.Read : DeviceBaseOperation.Write, module != null ? module.Adr : -1);
                    break;
                case DeviceTreeMenuOperation.Command:
                case DeviceTreeMenuOperation.CommandSti:
                case DeviceTreeMenuOperation.CommandModule:
                case DeviceTreeMenuOperation.CommandIfaces:
                    // Окно отмечает блоки команды, выполняет их окно обмена с устройством
                    WindowWriteReadCommand command = new WindowWriteReadCommand(model, item.Typ, module != null ? module.Adr : 0);
                    // The exchange runs only when the dialog is confirmed and at least one block
                    // is checked.
                    if (command.ShowDialog() == true && command.CheckedItems > 0)
                        WriteReadBase(model, DeviceBaseOperation.Command, -1);
                    break;
                case DeviceTreeMenuOperation.ReadTemplate:
                case DeviceTreeMenuOperation.ReadTemplateSti:
                    new WindowTemplates(model, TemplatesBaseOperation.Load, DeviceTreeItemTyp.Sti).ShowDialog();
                    // The device is saved after the load dialog closes, whether or not a template
                    // was loaded.
                    model.Save();
                    break;
                case DeviceTreeMenuOperation.ReadTemplateModule:
                    if (moduleModel != null)
                    {
                        new WindowTemplates(moduleModel, TemplatesBaseOperation.Load, DeviceTreeItemTyp.Module).ShowDialog();
                        // The whole device is saved, not the module model.
                        model.Save();
                    }
                    break;
                case DeviceTreeMenuOperation.WriteTemplate:
                case DeviceTreeMenuOperation.WriteTemplateSti:
                    new WindowTemplates(model, TemplatesBaseOperation.Save, DeviceTreeItemTyp.Sti).ShowDialog();
                    break;
                case DeviceTreeMenuOperation.WriteTemplateModule:
                    if (moduleModel != null)
                        new WindowTemplates(moduleModel, TemplatesBaseOperation.Save, DeviceTreeItemTyp.Module).ShowDialog();
                    break;
                case DeviceTreeMenuOperation.PropView:
                    new WindowParameters(model).ShowDialog();
                    model.Save();
                    break;
                case DeviceTreeMenuOperation.WriteSoft:
                    new WindowWriteSbin(model, 0, "").ShowDialog();
                    break;
                case DeviceTreeMenuOperation.Restart:
                    WriteReadBase(model, DeviceBaseOperation.Restart, -1);
                    break;
                case DeviceTreeMenuOperation.Factory:
                    WriteReadBase(model, DeviceBaseOperation.Factory, -1);
                    break;
                case DeviceTreeMenuOperation.Delete:
                    DeleteDevice(model);
                    // Returns here because DeleteDevice rebuilds the tree itself, and only when
                    // deletion was confirmed.
                    return;
            }
            // Every other operation ends with a rebuild, so names and states changed by the
            // dialogs show in the tree.
            RebuildTree();
        }

        /// <summary>
        /// Обмен с устройством через окно чтения/записи; модуль - только блоки его адреса
        /// </summary>
        private void WriteReadBase(MirevelDeviceModel model, DeviceBaseOperation oper, int moduleAdr)
        {
            WindowWriteReadBase window = new WindowWriteReadBase(oper, model);
            // SmartIO is on only when the setting equals 1.
            window.IsSmartIO = (Program.Config.SmartIO == 1);
            // Only a non-negative address limits the exchange to one module.
            if (moduleAdr >= 0)
                window.RWBasePkp = moduleAdr;
            window.ShowDialog();
            // The device is saved after every exchange dialog, whatever the dialog returned.
            model.Save();
        }

        #endregion

        #region Сервер

        private void ConnectPcn()
        {
            WindowConnectServer window = new WindowConnectServer();
            foreach (PcnConnect item in Program.Config.PcnConnects)
                window.PcnConnectColl.Add(item);
            // The saved selection is clamped to the list: with 3 saved connections and a saved
            // index of 5 the dialog opens on 2, and with no connections on 0.
            window.PcnConnectSel = Math.Min(Program.Config.PcnConnectSel, Math.Max(0, window.PcnConnectColl.Count - 1));
            if (window.ShowDialog() != true)
                return;

            // A null library path is passed as empty, and only a non-empty path sets the flag
            // after it; the call can change dllPath, and the changed value is stored below.
            string dllPath = window.DllPath ?? "";
            if (!_managerPcn.DoPcnConnect(window.Addr, window.Port.ToIntEx(10), window.User, window.Pass, ref dllPath, dllPath != "", 0))
            {
                // On failure nothing is saved and the menu items keep their state.
                WindowMessageBox.ShowError(_managerPcn.ConnectError);
                return;
            }

            // The chosen entry is overwritten with the address, port, user and library path that
            // connected; the password is not copied into it.
            PcnConnect selected = window.PcnConnectColl[window.PcnConnectSel];
            selected.Addr = window.Addr;
            selected.Port = window.Port;
            selected.User = window.User;
            selected.DllPath = dllPath;
            // The settings get their own copy of the dialog's list and are written to disk at
            // once.
            Program.Config.PcnConnects = new List<PcnConnect>(window.PcnConnectColl);
            Program.Config.PcnConnectSel = window.PcnConnectSel;
            Program.SaveConfig();

            // Models learn that the server is connected; the menu then allows only disconnecting.
            _manager.UpdatePcnConnected(true);
            PART_mainMenu.ConnectPcnItem.IsEnabled = false;
            PART_mainMenu.DisconnectPcnItem.IsEnabled = true;
            PART_textStatus.Text = _managerPcn.ConnectOk;
        }

        private void DisconnectPcn()
        {
            // Disconnects, tells the models, and restores the menu and the status text to the
            // unconnected state.
            _managerPcn.DoPcnDisconnect();
            _manager.UpdatePcnConnected(false);
            PART_mainMenu.ConnectPcnItem.IsEnabled = true;
            PART_mainMenu.DisconnectPcnItem.IsEnabled = false;
            PART_textStatus.Text = "";
        }

        /// <summary>
        /// Состояние устройства на сервере: подключение сервера - модели с этим номером, иначе в список ожидающих
        /// </summary>
        private void OnManagerPcn(object sender, MirevelOnline online, object data, uint serial)
        {
            // An offline report carries no connection, whatever the data holds.
            MirevelDeviceConnect connect = online == MirevelOnline.Offline ? null : data as MirevelDeviceConnect;
            MirevelDeviceModel model = _manager.Search(serial);
            if (model != null)
            {
                model.AttachedConnectPcn = connect;
                model.OnlinePcn = online;
            }
            else
            {
                // Any earlier entry for this serial is dropped, so the list keeps at most one
                // entry per serial, and the loop stops right after Remove so enumeration does not
                // go on over the changed collection.
                foreach (MirevelDeviceNotInList waiting in _manager.ConnectNotInListPcn)
                {
                    if (waiting.Serial == serial)
                    {
                        _manager.ConnectNotInListPcn.Remove(waiting);
                        break;
                    }
                }
                // Only online reports are queued: a serial reported online twice keeps one entry
                // with the latest connection, and an offline report leaves it out of the list.
                if (connect != null)
                    _manager.ConnectNotInListPcn.Add(new MirevelDeviceNotInList(connect, serial, online));
            }
            RebuildTree();
        }

        #endregion

        #region USB

        /// <summary>
        /// Устройство на USB: подключение - модели с этим номером, иначе в список ожидающих; отключение - снять
        /// </summary>
        private void OnManagerUsb(object sender, bool isCreate, object data, UsbAuthType authMethod)
        {
            MirevelDeviceConnect connect = data as MirevelDeviceConnect;
            // Reports without a MirevelDeviceConnect are ignored and the tree is not rebuilt.
            if (connect == null)
                return;

            if (isCreate)
            {
                // The serial number comes from the version the connection reports.
                uint serial = connect.Version.Serial;
                MirevelDeviceModel model = _manager.Search(serial);
                if (model != null)
                {
                    model.AttachedConnectUsb = connect;
                    model.OnlineUsb = MirevelOnline.Usb;
                }
                else
                {
                    // An unknown serial waits in the USB not-in-list collection with its
                    // connection.
                    _manager.ConnectNotInListUsb.Add(new MirevelDeviceNotInList(connect, serial, MirevelOnline.Usb));
                }
            }
            else
            {
                // Removal matches by connection object, not by serial, and clears every model
                // holding that connection.
                foreach (MirevelDeviceModel model in _manager.Models)
                {
                    if (model.AttachedConnectUsb == connect)
                    {
                        model.AttachedConnectUsb = null;
                        model.OnlineUsb = MirevelOnline.Offline;
                    }
                }
                // Only the first waiting entry with this connection is removed; the loop stops
                // after Remove so the collection is not enumerated after the change.
                foreach (MirevelDeviceNotInList waiting in _manager.ConnectNotInListUsb)
                {
                    if (waiting.Connect == connect)
                    {
                        _manager.ConnectNotInListUsb.Remove(waiting);
                        break;
                    }
                }
            }
            RebuildTree();
        }

        #endregion

        #region Задачи

        /// <summary>
        /// Начать выполнение задач устройств: пункт запуска запрещается, пункт паузы разрешается
        /// </summary>
        private void TasksRun()
        {
            int controllers = 0, tasks = 0, done = 0, errors = 0;
            // Only the task count is used here; the run does not start when it is zero.
            _manager.DoTasksState(ref controllers, ref tasks, ref done, ref errors);
            if (tasks == 0)
            {
                WindowMessageBox.ShowInformation("Нет задач для выполнения: отметьте задачи на вкладке задач устройства");
                return;
            }
            // The flag and menu items change before the timer starts, and Window_Closing uses the
            // flag to stop a run.
            _manager.IsTasksRunning = true;
            PART_mainMenu.TasksRunItem.IsEnabled = false;
            PART_mainMenu.TasksStopItem.IsEnabled = true;
            _timerTasks.Start();
        }

        /// <summary>
        /// Приостановить выполнение задач (и по окончании всех задач); результаты сохраняются в файлы устройств
        /// </summary>
        private void TasksStop()
        {
            // Also called from inside a tick when nothing is left; stopping the timer first ends
            // the tick loop.
            _timerTasks.Stop();
            _manager.DoTasksStop();
            _manager.IsTasksRunning = false;
            PART_mainMenu.TasksRunItem.IsEnabled = true;
            PART_mainMenu.TasksStopItem.IsEnabled = false;
            foreach (MirevelDeviceModel model in _manager.Models)
            {
                // Devices with any enabled task are saved, whatever the task's TaskError value.
                if (HasTasksLeft(model, false))
                    model.Save();
            }
            RebuildTree();
        }

        /// <summary>
        /// Шаг задач: по завершении чтения конфигурации устройство сохраняется; когда невыполненных задач нет - пауза
        /// </summary>
        private void TimerTasks_Tick(object sender, EventArgs e)
        {
            // A returned model is saved unless it was deleted meanwhile; null means no model to
            // save on this tick.
            MirevelDeviceModel read = _manager.DoTasksTick();
            if (read != null && !read.IsDeviceDeleted)
                read.Save();
            PART_tabsControl.PART_stiTasksControl.Refresh();

            int controllers = 0, tasks = 0, done = 0, errors = 0;
            _manager.DoTasksState(ref controllers, ref tasks, ref done, ref errors);

            // Tasks remain while any model has an enabled task whose TaskError is not 1; for two
            // models, one with only such TaskError 1 tasks and one with none, left stays false and
            // the run stops.
            bool left = false;
            foreach (MirevelDeviceModel model in _manager.Models)
                left |= HasTasksLeft(model, true);
            if (!left)
                TasksStop();
            else if (read != null)
                RebuildTree();
        }

        /// <summary>
        /// У устройства есть отмеченные задачи (только невыполненные, если onlyNotDone)
        /// </summary>
        private static bool HasTasksLeft(MirevelDeviceModel model, bool onlyNotDone)
        {
            // Returns on the first match; a device with no tasks gives false.
            foreach (MirevelDeviceTask task in model.TaskCollOrdered)
            {
                if (task.TaskIsEnabled && (!onlyNotDone || task.TaskError != 1))
                    return true;
            }
            return false;
        }

        #endregion

        #region Новости

        /// <summary>
        /// Новости для типов настроенных устройств пересчитываются при добавлении устройства
        /// </summary>
        private void RebuildNews()
        {
            // The hidden news window holds the old news manager, so its thread is stopped before
            // that manager is saved and replaced.
            StopNewsRefresh();
            _newsManager.SaveAll();
            _newsManager = new MirevelNewsManager(GetDeviceTypes());
            StartNewsRefresh();
        }

        /// <summary>
        /// Если уведомления разрешены, окно новостей (не показанное) читает страницу обновлений в своем
        /// потоке: через минуту после старта, затем раз в сутки
        /// </summary>
        private void StartNewsRefresh()
        {
            List<MirevelDeviceTyp> types = GetDeviceTypes();
            // No background refresh runs when notifications are off or no device is configured.
            if (Program.Config.NewsEnable != PrefWindowConfig.YES || types.Count == 0)
                return;
            // The background window is created for the first configured type only.
            _newsRefresh = new WindowNews(_newsManager, types[0]);
            _newsRefresh.StartThread();
        }

        private void StopNewsRefresh()
        {
            // Returns when no refresh runs, so RebuildNews and Window_Closing can call it even
            // when refresh was never started.
            if (_newsRefresh == null)
                return;
            _newsRefresh.StopThread();
            _newsRefresh.Close();
            // Cleared so a second stop returns early.
            _newsRefresh = null;
        }

        /// <summary>
        /// Окно новостей для типа устройства: страница обновлений читается при открытии окна
        /// </summary>
        private void ShowNews(MirevelDeviceTyp typ)
        {
            WindowNews window = new WindowNews(_newsManager, typ);
            // The thread starts before the modal dialog and stops after the dialog closes; the
            // news state is saved afterwards.
            window.StartThread();
            window.ShowDialog();
            window.StopThread();
            _newsManager.SaveAll();
        }

        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Running tasks are stopped first, so the devices with tasks are saved before the
            // manager itself is saved.
            if (_manager.IsTasksRunning)
                TasksStop();
            _manager.Save();
            // Background work ends after the saves: the USB thread, the server connection and the
            // news refresh, then the news state and the settings are written.
            _managerUsb.StopThread();
            _managerPcn.DoPcnDisconnect();
            StopNewsRefresh();
            _newsManager.SaveAll();
            Program.SaveConfig();
        }
    }
}
