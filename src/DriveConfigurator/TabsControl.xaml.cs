/*
 * Shows, for the device-tree node the caller selects, the set of configuration tabs that fit that
 * device and remembers which tab was last open for each kind of node. SetView stores the model and
 * node kind, hides every tab and clears every child control's Model, then shows tabs by device
 * type and by which config blocks are present, and picks the saved tab or else the first one
 * shown. Selecting a tab calls ActiveWorkspaceTabSave, which writes the tab name back into the
 * model's TreeStructure, points UriCommentArea at that tab's help page and raises
 * OnTabSelectionChanged. Journal read, clear and export commands from the journal control arrive
 * through OnJournalControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SharpLib;
using System.Collections.ObjectModel;
using System.Text;
using System.IO;


namespace DriveConfigurator
{
    public partial class TabsControl : UserControl
    {
        /// <summary>
        /// Model of the node currently shown, assigned by SetView. Null when nothing is selected;
        /// saving the tab name and picking a help page are then skipped.
        /// </summary>
        private MirevelDeviceModel _model;
        /// <summary>
        /// Kind of the selected node. ActiveWorkspaceTabSave uses it to choose which TreeStructure
        /// field receives the tab name; for Module nodes no field is written.
        /// </summary>
        private DeviceTreeItemTyp _itemType;
        /// <summary>
        /// Address passed to the last SetView call; for Module nodes it is the value given to
        /// GetModelByModule.
        /// </summary>
        private int _adr;

        /// <summary>
        /// Workspace title set by SetView. It stays empty when the model is null or the node kind
        /// matches no branch.
        /// </summary>
        public string StrWorkspacesHeader { get; set; }
        /// <summary>
        /// Status text. SetView resets it to "Готов" and then overwrites it through SetStatusStr
        /// when a branch runs.
        /// </summary>
        public string StrStatusBar { get; set; }
        /// <summary>
        /// Pack URI of the HTML help for the active tab. Every RefreshCommentArea call first resets
        /// it to the help_null page. It is a plain auto-property, so readers pick up a new value
        /// when OnTabSelectionChanged is raised.
        /// </summary>
        public Uri UriCommentArea { get; set; }
        /// <summary>
        /// Raised after the active tab changes, and also when SetView leaves no tab to show.
        /// Listeners can then read UriCommentArea and StrStatusBar.
        /// </summary>
        public event TabSelectionChangedHandler OnTabSelectionChanged;
        /// <summary>
        /// Raised with the current _model when the tasks control reports that tasks changed.
        /// </summary>
        public event UpdateTreeStructureHandler OnUpdateTreeStructure;


        /// <summary>
        /// Sets defaults before InitializeComponent, so the public string and Uri properties
        /// already hold values if anything reads them while the XAML loads.
        /// </summary>
        public TabsControl()
        {
            StrWorkspacesHeader = "";
            StrStatusBar = "";
            UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/help_null.html", UriKind.Absolute);

            InitializeComponent();                       
        }

        /// <summary>
        /// Wiring happens on Loaded, when the PART_ child controls built by InitializeComponent are
        /// available.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Journal buttons in the child control call back into OnJournalControl with an RS-485
            // address, an operation and the journal descriptor.
            PART_stiJournalControl.Init(OnJournalControl);
            // Задачи, скопированные в другие устройства, меняют их строки в дереве.
            PART_stiTasksControl.CallbackTasksChanged = delegate (MirevelDeviceModel model) { RaiseEventUpdateTreeStructure(); };
        }

        /// <summary>
        /// Does nothing when no listener is attached.
        /// </summary>
        private void RaiseEventTabSelectionChanged()
        {
            if (OnTabSelectionChanged != null)
            {
                OnTabSelectionChanged();
            }
        }

        /// <summary>
        /// Sends _model, the model currently shown, not the model the tasks callback reported. Does
        /// nothing when no listener is attached.
        /// </summary>
        private void RaiseEventUpdateTreeStructure()
        {
            if (OnUpdateTreeStructure != null)
            {
                OnUpdateTreeStructure(_model);
            }
        }

        /// <summary>
        /// Handles one journal command. data must be a MirevelDeviceModelConstJournal; otherwise an
        /// error is shown and nothing else happens. Read and Delete run modally in
        /// WindowReadJournal and then reload the journal control. Export writes the rows already on
        /// screen to a text file and does not contact the device. An operation with no case falls
        /// through and does nothing.
        /// </summary>
        private void OnJournalControl(int rs485Adr, JournalCommandControlOperation oper, object data)
        {
            if (data is MirevelDeviceModelConstJournal == false)
            {
                WindowMessageBox.ShowError(@"Журнал не определен");

                return;
            }

            MirevelDeviceModelConstJournal journalDescr = (MirevelDeviceModelConstJournal)data;

            switch (oper)
            {
                case JournalCommandControlOperation.ReadJournal:
                    {
                        // ShowDialog blocks until the read window closes, so the reload below sees
                        // whatever that window stored in the model.
                        WindowReadJournal win = new WindowReadJournal(rs485Adr, JournalBaseOperation.Read, _model, journalDescr);
                        win.ShowDialog();

                        // Assigning null first means the next assignment is a real change of value
                        // even when GetModelByAddr returns the same instance, so the control's
                        // Model setter runs and the journal view reloads.
                        PART_stiJournalControl.Model = null;
                        PART_stiJournalControl.Model = _model.GetModelByAddr(rs485Adr);
                    }
                    break;

                case JournalCommandControlOperation.DeleteJournal:
                    {
                        // Anything other than Yes leaves the journal untouched and skips the
                        // reload.
                        if (WindowMessageBox.ShowQuestion("Очистить '" + journalDescr.Name + "' устройства?") == MessageBoxResult.Yes)
                        {
                            WindowReadJournal win = new WindowReadJournal(rs485Adr, JournalBaseOperation.Delete, _model, journalDescr);
                            win.ShowDialog();

                            PART_stiJournalControl.Model = null;
                            PART_stiJournalControl.Model = _model.GetModelByAddr(rs485Adr);
                        }
                    }
                    break;

                case JournalCommandControlOperation.ExportJournal:
                    {
                        // Export uses the rows already loaded into the journal view model, so the
                        // user must read the journal first.
                        ObservableCollection<JournalLogEvent> logList = PART_stiJournalControl.JournalViewModel.JournalViewModelColl;
                        // An empty collection shows a hint and returns before any file dialog
                        // opens.
                        if (logList.Count == 0)
                        {
                            WindowMessageBox.ShowInformation("Нет записей для экспорта, сначала нажмите 'Прочитать журнал'");
                            return;
                        }

                        Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                        dialog.InitialDirectory = Program.DirName;
                        // Default name is the journal name plus the current time.
                        // DateTime.ToString depends on the culture, so ':' and '/' are replaced
                        // with '.', because Windows file names cannot hold them; a time of
                        // 14:30:05 becomes 14.30.05.
                        dialog.FileName = journalDescr.Name + " " + DateTime.Now.ToString().Replace(':', '.').Replace('/', '.') + ".txt";
                        dialog.Filter = "Текстовые файлы (*.txt)|*.txt|Все файлы (*.*)|*.*";

                        // ShowDialog returns bool?; a cancel (false) or null writes nothing.
                        if (dialog.ShowDialog() == true)
                        {
                            try
                            {
                                // append=false overwrites an existing file. Encoding.Default
                                // writes in the platform's default encoding, not an explicit
                                // UTF-8.
                                TextWriter writer = new StreamWriter(dialog.FileName, false, Encoding.Default);

                                foreach (JournalLogEvent logEvent in logList)
                                {
                                    // Each line is "time - text". The GPS part is added after ";
                                    // " only when Gps is not the empty string, and every line ends
                                    // in CRLF.
                                    string str = logEvent.Time + " - " + logEvent.Text;
                                    if (logEvent.Gps != "")
                                    {
                                        str += ";  " + logEvent.Gps;
                                    }
                                    str += "\r\n";

                                    // The counter is placed in front of the line, one space before
                                    // the time.
                                    if (logEvent.PrependCounter)
                                    {
                                        writer.Write(logEvent.Counter + " " + str);
                                    }
                                    else
                                    {
                                        writer.Write(str);
                                    }
                                }

                                // Close flushes the buffered text to disk. An error while opening
                                // or writing jumps to the catch and shows its message.
                                writer.Close();
                            }
                            catch (Exception ex)
                            {
                                WindowMessageBox.ShowError("Ошибка экспорта журнала: " + ex.Message);
                            }
                        }
                    }
                    break;
            }
        }


        // Запомнить активную вкладку рабочего пространства.
        private void PART_tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selection changes in nested lists or combo
            // boxes inside a tab bubble up here as well. Only a single added item that is a
            // TabItem is handled; any other item makes the 'as' cast return null and the event is
            // ignored. The handler also runs when ActiveWorkspaceTabActivate selects a tab in
            // code, so restoring a tab saves it again.
            if (e.AddedItems.Count == 1)
            {
                TabItem addedItem = e.AddedItems[0] as TabItem;
                if (addedItem != null)
                {
                    ActiveWorkspaceTabSave(addedItem.Name);
                }
            }
        }

        // Запомнить активную вкладку рабочего пространства.
        private void ActiveWorkspaceTabSave(string tabName)
        {
            // With no model nothing is stored, but the help page and the event below still update.
            // Module nodes match no branch here, so their tab choice is not persisted.
            if (_model != null)
            {
                if (_itemType == DeviceTreeItemTyp.Sti)
                {
                    // These names are what SetView later reads back as iniTabName, which lets the
                    // last tab reopen when the same kind of node is selected again.
                    _model.TreeStructure.StiTabName = tabName;
                }
                else if (_itemType == DeviceTreeItemTyp.Ifaces)
                {
                    _model.TreeStructure.IfacesTabName = tabName;
                }
                else if (_itemType == DeviceTreeItemTyp.Diagnostics)
                {
                    _model.TreeStructure.DiagnosticsTabName = tabName;
                }
            }

            // Refreshed before the event is raised so listeners read the new UriCommentArea.
            RefreshCommentArea(tabName);

            // Изменение закладки рабочего пространства.
            RaiseEventTabSelectionChanged();
        }

        // Установить активную вкладку.
        private void ActiveWorkspaceTabActivate(string tabName)
        {
            // Every tab is deselected first, so exactly one is selected when tabName matches a
            // tab's x:Name. If tabName matches none, for example an empty string, none is selected
            // explicitly here.
            PART_tabStiNotify.IsSelected = false;
            PART_tabStiExtra.IsSelected = false;
            PART_tabMonitor.IsSelected = false;
            PART_tabStiJournal.IsSelected = false;
            PART_tabStiTasks.IsSelected = false;
            PART_tabSibTactic.IsSelected = false;
            PART_tabSibTactic2.IsSelected = false;
            PART_tabSibGuard.IsSelected = false;
            PART_tabRazdelKeys.IsSelected = false;
            PART_tabSibTelem.IsSelected = false;
            PART_tabPowerTelem.IsSelected = false;
            PART_tabSibCalib.IsSelected = false;
            PART_tabSibCalib2.IsSelected = false;
            PART_tabTrack.IsSelected = false;
            PART_tabSibSensors.IsSelected = false;
            PART_tabBluetooth.IsSelected = false;
            PART_tabVoiceLink.IsSelected = false;
            PART_tabDataLink.IsSelected = false;

            // Compares against the x:Name values that ActiveWorkspaceTabSave stores, so names
            // saved earlier map back to the same TabItem.
            if (tabName == PART_tabStiNotify.Name)
            {
                PART_tabStiNotify.IsSelected = true;
            }
            else if (tabName == PART_tabStiExtra.Name)
            {
                PART_tabStiExtra.IsSelected = true;
            }
            else if (tabName == PART_tabMonitor.Name)
            {
                PART_tabMonitor.IsSelected = true;
            }
            else if (tabName == PART_tabStiJournal.Name)
            {
                PART_tabStiJournal.IsSelected = true;
            }
            else if (tabName == PART_tabStiTasks.Name)
            {
                PART_tabStiTasks.IsSelected = true;
            }
            else if (tabName == PART_tabRazdelKeys.Name)
            {
                PART_tabRazdelKeys.IsSelected = true;
            }
            else if (tabName == PART_tabSibTactic.Name)
            {
                PART_tabSibTactic.IsSelected = true;
            }
            else if (tabName == PART_tabSibTactic2.Name)
            {
                PART_tabSibTactic2.IsSelected = true;
            }
            else if (tabName == PART_tabSibGuard.Name)
            {
                PART_tabSibGuard.IsSelected = true;
            }
            else if (tabName == PART_tabSibTelem.Name)
            {
                PART_tabSibTelem.IsSelected = true;
            }
            else if (tabName == PART_tabPowerTelem.Name)
            {
                PART_tabPowerTelem.IsSelected = true;
            }
            else if (tabName == PART_tabSibCalib.Name)
            {
                PART_tabSibCalib.IsSelected = true;
            }
            else if (tabName == PART_tabSibCalib2.Name)
            {
                PART_tabSibCalib2.IsSelected = true;
            }
            else if (tabName == PART_tabTrack.Name)
            {
                PART_tabTrack.IsSelected = true;
            }
            else if (tabName == PART_tabSibSensors.Name)
            {
                PART_tabSibSensors.IsSelected = true;
            }
            else if (tabName == PART_tabBluetooth.Name)
            {
                PART_tabBluetooth.IsSelected = true;
            }
            else if (tabName == PART_tabVoiceLink.Name)
            {
                PART_tabVoiceLink.IsSelected = true;
            }
            else if (tabName == PART_tabDataLink.Name)
            {
                PART_tabDataLink.IsSelected = true;
            }
        }

        // Пояснение по параметрам.
        private void RefreshCommentArea(string strKind)
        {
            // Starts from the empty help page, so a null kind, a null model or a name with no
            // branch all end on help_null.
            UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/help_null.html", UriKind.Absolute);

            if (strKind != null && _model != null)
            {
                if (strKind == PART_tabStiNotify.Name)
                {
                    // The three DT types (Mirag_DT_01/02/03) get a separate notification help
                    // page; every other type gets the general one.
                    if (_model.Typ == MirevelDeviceTyp.Mirag_DT_01 ||
                        _model.Typ == MirevelDeviceTyp.Mirag_DT_02 ||
                        _model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabStiNotifyDT.html", UriKind.Absolute);
                    }
                    else
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabStiNotify.html", UriKind.Absolute);
                    }
                }
                else if (strKind == PART_tabStiExtra.Name)
                {
                    // DT_01 has its own page, while DT_02 and DT_03 both use the DT02 page; any
                    // other type falls back to helpTabStiExtra.
                    if (_model.Typ == MirevelDeviceTyp.Mirag_DT_01)
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabStiExtraDT01.html", UriKind.Absolute);
                    }
                    else if (_model.Typ == MirevelDeviceTyp.Mirag_DT_02)
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabStiExtraDT02.html", UriKind.Absolute);
                    }
                    else if (_model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabStiExtraDT02.html", UriKind.Absolute);
                    }
                    else
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabStiExtra.html", UriKind.Absolute);
                    }
                }
                else if (strKind == PART_tabMonitor.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabMonitor.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabStiJournal.Name)
                {
                    if (_model.Typ == MirevelDeviceTyp.Mirag_DT_01 ||
                        _model.Typ == MirevelDeviceTyp.Mirag_DT_02 ||
                        _model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabStiJournalDT.html", UriKind.Absolute);
                    }
                    else
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabStiJournal.html", UriKind.Absolute);
                    }
                }
                else if (strKind == PART_tabStiTasks.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabStiTasks.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabRazdelKeys.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabRazdelKeys.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabSibTactic.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabTactic.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabSibTactic2.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabTactic2.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabSibGuard.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabGuard.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabSibTelem.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabTelem.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabPowerTelem.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabPowerTelem.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabSibCalib.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabCalib.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabSibCalib2.Name)
                {
                    // The second calibration tab, shown under the interfaces node, always uses the
                    // DT calibration page.
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabCalibDT.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabTrack.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabTrack.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabSibSensors.Name)
                {
                    // DT_02 and DT_03 share the DT02 sensors page; all other types use the general
                    // one.
                    if (_model.Typ == MirevelDeviceTyp.Mirag_DT_02)
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabSensorsDT02.html", UriKind.Absolute);
                    }
                    else if (_model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabSensorsDT02.html", UriKind.Absolute);
                    }
                    else
                    {
                        UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabSensors.html", UriKind.Absolute);
                    }
                }
                else if (strKind == PART_tabBluetooth.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabBluetooth.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabVoiceLink.Name)
                {
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabVoiceLink.html", UriKind.Absolute);
                }
                else if (strKind == PART_tabDataLink.Name)
                {
                    // The data-link tab maps to helpTabData.
                    UriCommentArea = new Uri(@"pack://application:,,,/Source/Html/helpTabData.html", UriKind.Absolute);
                }
            }
        }

        // Установить строку статуса.
        private void SetStatusStr(DeviceBlockVersion dbVer, string strTreeSelDevice, bool isAppendVer)
        {
            // Every call in this class passes true, so the version part is always appended here.
            if (isAppendVer)
            {
                // A version whose four fields are all zero counts as not yet read, so "x.x.x" is
                // shown instead of the numbers and no serial is shown. A version such as Hi=1,
                // Lo=0, Lit=0, Base=0 is shown through DeviceBlockVersion.ToString together with
                // its Serial.
                if (dbVer.Hi == 0 && dbVer.Lo == 0 && dbVer.Lit == 0 && dbVer.Base == 0)
                {
                    StrStatusBar = strTreeSelDevice + ", версия ПО x.x.x (не прочитана с устройства)";
                }
                else
                {
                    StrStatusBar = strTreeSelDevice + ", версия ПО " + dbVer.ToString() + ", серийный номер " + dbVer.Serial.ToString();
                }
            }
            else
            {
                StrStatusBar = strTreeSelDevice;
            }
        }

        // Установить view для выделенного узла дерева.
        public void SetView(MirevelDeviceModel model, DeviceTreeItemTyp itemType, int adr, ref bool isCommentAreaClear, bool isMultipleSel)
        {
            _model = model;
            _itemType = itemType;
            _adr = adr;

            // defTabName becomes the first tab made visible, so the order of the blocks below sets
            // the fallback priority. iniTabName is the name saved in TreeStructure and wins when
            // it is not empty.
            string defTabName = "";
            string iniTabName = "";

            // Диспетчер закладок рабочего пространства.
            PART_tabStiNotify.Visibility = Visibility.Collapsed;
            PART_tabStiExtra.Visibility = Visibility.Collapsed;
            PART_tabMonitor.Visibility = Visibility.Collapsed;
            PART_tabStiJournal.Visibility = Visibility.Collapsed;
            PART_tabStiTasks.Visibility = Visibility.Collapsed;
            PART_tabSibTactic.Visibility = Visibility.Collapsed;
            PART_tabSibTactic2.Visibility = Visibility.Collapsed;
            PART_tabSibGuard.Visibility = Visibility.Collapsed;
            PART_tabRazdelKeys.Visibility = Visibility.Collapsed;
            PART_tabSibTelem.Visibility = Visibility.Collapsed;
            PART_tabPowerTelem.Visibility = Visibility.Collapsed;
            PART_tabSibCalib.Visibility = Visibility.Collapsed;
            PART_tabSibCalib2.Visibility = Visibility.Collapsed;
            PART_tabTrack.Visibility = Visibility.Collapsed;
            PART_tabSibSensors.Visibility = Visibility.Collapsed;
            PART_tabBluetooth.Visibility = Visibility.Collapsed;
            PART_tabVoiceLink.Visibility = Visibility.Collapsed;
            PART_tabDataLink.Visibility = Visibility.Collapsed;

            // Every child Model is cleared, not just hidden, so a control on a hidden tab keeps no
            // reference to the previous device. Each branch below sets the Model only on the
            // controls it shows.
            PART_stiNotifyControl.Model = null;
            PART_stiExtraControl.Model = null;
            PART_monitorControl.Model = null;
            PART_stiJournalControl.Model = null;
            PART_stiTasksControl.Model = null;
            PART_sibTacticControl.Model = null;
            PART_sibTactic2Control.Model = null;
            PART_sibGuardControl.Model = null;
            PART_razdelKeysControl.Model = null;
            PART_sibTelemControl.Model = null;
            PART_powerTelemControl.Model = null;
            PART_sibCalibControl.Model = null;
            PART_sibCalib2Control.Model = null;
            PART_trackControl.Model = null;
            PART_sibSensorsControl.Model = null;
            PART_bluetoothControl.Model = null;
            PART_voiceLinkControl.Model = null;
            PART_dataLinkControl.Model = null;

            // With a null model or an unmatched node kind these values remain, no tab becomes
            // visible and the "no parameters" label is shown below.
            StrWorkspacesHeader = "";
            StrStatusBar = "Готов";

            if (_model != null)
            {
                // Обработка состояния, когда выбран корневой элемент дерева.
                if (_itemType == DeviceTreeItemTyp.Sti)
                {
                    StrWorkspacesHeader = "Конфигурация терминала";

                    MirevelDeviceModel stiModel = _model;

                    // Every block follows the same pattern: if its condition holds, it claims
                    // defTabName when still empty, gives the control the model and shows the tab.
                    // For a single-selected DT_01 the notification tab is visible first, so it
                    // becomes the default; for a non-DT type it is skipped and the Extra tab is
                    // next in line.
                    if (isMultipleSel == false)
                    {
                        // Оповещения.
                        if (stiModel.Typ == MirevelDeviceTyp.Mirag_DT_01 ||
                            stiModel.Typ == MirevelDeviceTyp.Mirag_DT_02 ||
                            stiModel.Typ == MirevelDeviceTyp.Mirag_DT_03)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabStiNotify.Name;
                            }
                            // NotifyTyp is set before Model, here and in the Module branch, so the
                            // control knows whether it edits device or module notifications.
                            PART_stiNotifyControl.NotifyTyp = NotifyTyp.Device;
                            PART_stiNotifyControl.Model = stiModel;
                            PART_tabStiNotify.Visibility = Visibility.Visible;
                        }
                    }

                    // Дополнительные параметры.
                    if (isMultipleSel == false)
                    {
                        if (stiModel.Config.BlockSti != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabStiExtra.Name;
                            }
                            PART_stiExtraControl.Model = stiModel;
                            PART_tabStiExtra.Visibility = Visibility.Visible;
                        }
                    }

                    // СИБ (такт-основной).
                    if (isMultipleSel == false)
                    {
                        if (stiModel.Config.BlockSibTactic != null)
                        {
                            // Needs both a BlockSibTactic block and a type other than DT_01/02/03.
                            // The DT types get the second tactic tab under the interfaces node
                            // instead.
                            if (stiModel.Typ != MirevelDeviceTyp.Mirag_DT_01 &&
                                stiModel.Typ != MirevelDeviceTyp.Mirag_DT_02 &&
                                stiModel.Typ != MirevelDeviceTyp.Mirag_DT_03)
                            {
                                if (defTabName == "")
                                {
                                    defTabName = PART_tabSibTactic.Name;
                                }
                                PART_sibTacticControl.Model = stiModel;
                                PART_tabSibTactic.Visibility = Visibility.Visible;
                            }
                        }
                    }

                    // СИБ (такт-охрана).
                    if (isMultipleSel == false)
                    {
                        // Unlike the tab above, the guard tab has no type check and is shown for
                        // DT types too whenever BlockSibTactic exists.
                        if (stiModel.Config.BlockSibTactic != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabSibGuard.Name;
                            }
                            PART_sibGuardControl.Model = stiModel;
                            PART_tabSibGuard.Visibility = Visibility.Visible;
                        }
                    }

                    // СИБ (шифратор).
                    if (isMultipleSel == false)
                    {
                        // This node uses BlockKeysMars; the interfaces node shows the same tab and
                        // control for BlockKeys.
                        if (stiModel.Config.BlockKeysMars != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabRazdelKeys.Name;
                            }
                            PART_razdelKeysControl.Model = stiModel;
                            PART_tabRazdelKeys.Visibility = Visibility.Visible;
                        }
                    }

                    // СИБ (телеметрия).
                    if (isMultipleSel == false)
                    {
                        if (stiModel.Config.BlockSibTelem != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabSibTelem.Name;
                            }
                            PART_sibTelemControl.Model = stiModel;
                            PART_tabSibTelem.Visibility = Visibility.Visible;
                        }
                    }

                    // СИБ (калибровка).
                    if (isMultipleSel == false)
                    {
                        if (stiModel.Config.BlockSibCalib_0_0 != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabSibCalib.Name;
                            }
                            PART_sibCalibControl.Model = stiModel;
                            PART_tabSibCalib.Visibility = Visibility.Visible;
                        }
                    }

                    // СИБ (трекер).
                    if (isMultipleSel == false)
                    {
                        // Either of the two track blocks is enough to show the track tab.
                        if (stiModel.Config.BlockSibTrack != null || stiModel.Config.BlockSibTrack2 != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabTrack.Name;
                            }
                            PART_trackControl.Model = stiModel;
                            PART_tabTrack.Visibility = Visibility.Visible;
                        }
                    }

                    // CИБ (ГС устройства для терминала сб-01).
                    if (isMultipleSel == false)
                    {
                        // Only DT_02 gets the voice-link tab, with no block check.
                        if (stiModel.Typ == MirevelDeviceTyp.Mirag_DT_02)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabVoiceLink.Name;
                            }
                            PART_voiceLinkControl.Model = stiModel;
                            PART_tabVoiceLink.Visibility = Visibility.Visible;
                        }
                    }

                    // СЛД (линия передачи данных).
                    if (isMultipleSel == false)
                    {
                        // Data link is shown for DT_01 and DT_02 only, by type alone.
                        if(stiModel.Typ == MirevelDeviceTyp.Mirag_DT_01 ||
                            stiModel.Typ == MirevelDeviceTyp.Mirag_DT_02)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabDataLink.Name;
                            }
                            PART_dataLinkControl.Model = stiModel;
                            PART_tabDataLink.Visibility = Visibility.Visible;
                        }
                    }

                    // Журнал СТИ.
                    if (isMultipleSel == false)
                    {
                        // Under this node the journal appears only for types other than
                        // DT_01/02/03; the diagnostics node shows it for every type.
                        if (stiModel.Typ != MirevelDeviceTyp.Mirag_DT_01 &&
                            stiModel.Typ != MirevelDeviceTyp.Mirag_DT_02 &&
                            stiModel.Typ != MirevelDeviceTyp.Mirag_DT_03)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabStiJournal.Name;
                            }
                            PART_stiJournalControl.Model = stiModel;
                            PART_tabStiJournal.Visibility = Visibility.Visible;
                        }
                    }

                    // Задачи СТИ.
                    {
                        // Has no isMultipleSel check and no condition, so this node always shows
                        // at least the Tasks tab and defTabName is never left empty here. With a
                        // multiple selection Tasks is the only tab.
                        if (defTabName == "")
                        {
                            defTabName = PART_tabStiTasks.Name;
                        }
                        PART_stiTasksControl.Model = stiModel;
                        PART_tabStiTasks.Visibility = Visibility.Visible;
                    }

                    // Начальная установка вкладки рабочего пространства.
                    iniTabName = _model.TreeStructure.StiTabName;

                    // В блоках модификации были параметры, которые в блоках серии PRO переехали в ветку интерфейсов.
                    if (stiModel.Typ == MirevelDeviceTyp.Mirag_DT_01 ||
                        stiModel.Typ == MirevelDeviceTyp.Mirag_DT_02 ||
                        stiModel.Typ == MirevelDeviceTyp.Mirag_DT_03)
                    {
                        // For the DT types these tabs do not appear under this node, so a saved
                        // name that points to one of them is cleared and the default tab is used.
                        // For example, a DT_02 with a saved "PART_tabRazdelKeys" opens defTabName.
                        // The last two names are compared only as string literals.
                        if (iniTabName == PART_tabSibTactic2.Name ||
                            iniTabName == PART_tabRazdelKeys.Name ||
                            iniTabName == PART_tabPowerTelem.Name ||
                            iniTabName == PART_tabSibSensors.Name ||
                            iniTabName == PART_tabSibCalib2.Name ||
                            iniTabName == PART_tabBluetooth.Name ||
                            iniTabName == PART_tabStiJournal.Name ||
                            iniTabName == "PART_tabSibLls" ||
                            iniTabName == "PART_tabSibDs")
                        {
                            iniTabName = "";
                        }
                    }

                    // Установка строки статуса.
                    SetStatusStr(_model.Config.BlockVersion, "[" + stiModel.Serial.ToString() + "] - " + MirevelDevices.GetDesc(stiModel.Typ), true);
                }

                // Обработка состояния, когда выбран подчиненный элемент дерева.
                else if (_itemType == DeviceTreeItemTyp.Module)
                {
                    // The module model is looked up by adr on the parent model; the status text
                    // below then reads its Addr, Typ and Config.
                    MirevelDeviceModel module = _model.GetModelByModule(adr);

                    // Only 129 and 130 have a numbered title; any other address gets the
                    // unknown-module title.
                    if (adr == 129)
                    {
                        StrWorkspacesHeader = "Конфигурация модуля 1";
                    }
                    else if (adr == 130)
                    {
                        StrWorkspacesHeader = "Конфигурация модуля 2";
                    }
                    else
                    {
                        StrWorkspacesHeader = "Конфигурация неизвестного модуля";
                    }

                    // The module number shown is Addr - 129 + 1, so Addr 129 shows "Модуль 1" and
                    // 130 shows "Модуль 2".
                    SetStatusStr(module.Config.BlockVersion, "Модуль " + (module.Addr - 129 + 1) + " - " + MirevelDevices.GetDesc(module.Typ), true);

                    // This module type shows no tabs: defTabName stays empty, so the no-parameters
                    // label appears, and the caller is told to clear its comment area.
                    if (module.Typ == MirevelDeviceTyp.Sibir_Term_Glonas)
                    {
                        isCommentAreaClear = true;
                        iniTabName = "";
                    }
                    else
                    {
                        // Оповещения.
                        if (defTabName == "")
                        {
                            defTabName = PART_tabStiNotify.Name;
                        }
                        PART_stiNotifyControl.NotifyTyp = NotifyTyp.Module;
                        PART_stiNotifyControl.Model = module;
                        PART_tabStiNotify.Visibility = Visibility.Visible;

                        // Module nodes do not restore a saved tab; they always open the
                        // notification tab by its literal x:Name.
                        iniTabName = "PART_tabStiNotify";
                    }
                }

                // Обработка состояния, когда выбран корневой элемент интерфейсов.
                else if (_itemType == DeviceTreeItemTyp.Ifaces)
                {
                    StrWorkspacesHeader = "Конфигурация интерфейсов";

                    MirevelDeviceModel ifacesModel = _model;

                    // СИБ (такт-основной).
                    if (isMultipleSel == false)
                    {
                        // The second tactic tab is shown only for DT types, by type alone with no
                        // block check.
                        if (ifacesModel.Typ == MirevelDeviceTyp.Mirag_DT_01 ||
                            ifacesModel.Typ == MirevelDeviceTyp.Mirag_DT_02 ||
                            ifacesModel.Typ == MirevelDeviceTyp.Mirag_DT_03)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabSibTactic2.Name;
                            }
                            PART_sibTactic2Control.Model = ifacesModel;
                            PART_tabSibTactic2.Visibility = Visibility.Visible;
                        }
                    }

                    // Раздел ключей.
                    if (isMultipleSel == false)
                    {
                        if (ifacesModel.Config.BlockKeys != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabRazdelKeys.Name;
                            }
                            // The same razdel-keys control and tab as on the terminal node are
                            // used; only one branch runs per call, so there is no conflict.
                            PART_razdelKeysControl.Model = ifacesModel;
                            PART_tabRazdelKeys.Visibility = Visibility.Visible;
                       }
                    }

                    // Питание.
                    if (isMultipleSel == false)
                    {
                        if (ifacesModel.Config.BlockSibTelem2 != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabPowerTelem.Name;
                            }
                            PART_powerTelemControl.Model = ifacesModel;
                            PART_tabPowerTelem.Visibility = Visibility.Visible;
                        }
                    }

                    // Датчики.
                    if (isMultipleSel == false)
                    {
                        // Either the LLS block or the Dallas block is enough to show the sensors
                        // tab.
                        if (ifacesModel.Config.BlockSibLls != null ||
                            ifacesModel.Config.BlockDallas != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabSibSensors.Name;
                            }
                            PART_sibSensorsControl.Model = ifacesModel;
                            PART_tabSibSensors.Visibility = Visibility.Visible;
                        }
                    }

                    // СИБ (калибровка).
                    if (isMultipleSel == false)
                    {
                        // The second calibration tab depends on BlockSibCalib2_0, while the
                        // terminal node's calibration tab checks BlockSibCalib_0_0.
                        if (ifacesModel.Config.BlockSibCalib2_0 != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabSibCalib2.Name;
                            }
                            PART_sibCalib2Control.Model = ifacesModel;
                            PART_tabSibCalib2.Visibility = Visibility.Visible;
                        }
                    }

                    // Последовательный интерфейс №4 (Bluetooth).
                    if (isMultipleSel == false)
                    {
                        if (ifacesModel.Config.BlockBluetooth != null)
                        {
                            if (defTabName == "")
                            {
                                defTabName = PART_tabBluetooth.Name;
                            }
                            PART_bluetoothControl.Model = ifacesModel;
                            PART_tabBluetooth.Visibility = Visibility.Visible;
                        }
                    }

                    // Установка строки статуса.
                    SetStatusStr(ifacesModel.Config.BlockVersion, "[" + ifacesModel.Serial.ToString() + "] - " + MirevelDevices.GetDesc(ifacesModel.Typ), true);

                    // Начальная установка вкладки рабочего пространства.
                    iniTabName = _model.TreeStructure.IfacesTabName;
                }

                // Обработка состояния, когда выбран корневой элемент диагностики.
                else if (_itemType == DeviceTreeItemTyp.Diagnostics)
                {
                    StrWorkspacesHeader = "Диагностика";

                    MirevelDeviceModel diagModel = _model;

                    // Монитор.
                    if (isMultipleSel == false)
                    {
                        // Monitor comes first, so it is the default tab for this node. With a
                        // multiple selection neither tab here is shown and the no-parameters label
                        // appears.
                        if (defTabName == "")
                        {
                            defTabName = PART_tabMonitor.Name;
                        }
                        PART_monitorControl.Model = diagModel;
                        PART_tabMonitor.Visibility = Visibility.Visible;
                    }

                    // Журнал СТИ.
                    if (isMultipleSel == false)
                    {
                        // The journal is shown here for every device type, including the DT types
                        // whose terminal node omits it.
                        if (defTabName == "")
                        {
                            defTabName = PART_tabStiJournal.Name;
                        }
                        PART_stiJournalControl.Model = diagModel;
                        PART_tabStiJournal.Visibility = Visibility.Visible;
                    }

                    // Установка строки статуса.
                    SetStatusStr(diagModel.Config.BlockVersion, "[" + diagModel.Serial.ToString() + "] - " + MirevelDevices.GetDesc(diagModel.Typ), true);

                    // Начальная установка вкладки рабочего пространства.
                    iniTabName = _model.TreeStructure.DiagnosticsTabName;
                }
            }

            // Установка активной вкладки.
            ActiveWorkspaceTabActivate(iniTabName == "" ? defTabName : iniTabName);

            // An empty defTabName means no tab was made visible. No selection change will then run
            // ActiveWorkspaceTabSave, so the help page is reset and listeners are notified here
            // directly. When tabs exist, those updates come from the SelectionChanged path started
            // by ActiveWorkspaceTabActivate.
            if (defTabName != "")
            {
                PART_tabControl.Visibility = Visibility.Visible;
                PART_labelNoParametersToDisplay.Visibility = Visibility.Collapsed;
            }
            else
            {
                PART_tabControl.Visibility = Visibility.Collapsed;
                PART_labelNoParametersToDisplay.Visibility = Visibility.Visible;

                // Пояснение по параметрам.
                RefreshCommentArea(null);

                // Изменение закладки рабочего пространства.
                RaiseEventTabSelectionChanged();
            }
        }
    }
}
