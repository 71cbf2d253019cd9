/*
 * A WPF user control that shows a device's journal records and offers read, delete, export and
 * service-log actions. Setting Model rebuilds the JournalViewModel, shows or hides the GPS column
 * depending on the device type and the selected journal, and makes the view model the DataContext.
 * The three journal buttons share one click handler. It reads the operation from the button's Tag
 * and passes the device address, the operation and the chosen journal to the callback set through
 * Init; nothing is sent before Init is called. The list scrolls to its last row whenever its items
 * change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Windows.Threading;

namespace SharpLib
{
    /// <summary>
    /// Логика взаимодействия для JournalControl.xaml
    /// </summary>
    public partial class JournalControl : UserControl
    {
        #region Private DATA
        /// <summary>
        /// Set by Init; while it is null the journal buttons do nothing.
        /// </summary>
        private JournalCommandControlHandler _callback;


        /// <summary>
        /// Holds the GPS column while it is removed from the grid; null means the column is shown.
        /// </summary>
        private GridViewColumn _gvcHiddenGps;
        private int _gvcIndexGps;

        #endregion Private DATA

        #region Public PROPERTY
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public JournalViewModel JournalViewModel { get; set; }


        #endregion Public PROPERTY

        #region Public Dependency PROPERTY

        public static DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(JournalControl),
            new PropertyMetadata(OnModelPropertyChanged));

        #endregion Public Dependency PROPERTY		
        #region Construction and Destruction

        /// <summary>Конструктор объекта</summary>
        public JournalControl()
        {
            InitializeComponent();
            PART_buttonRead.Click += new RoutedEventHandler(PART_button_Click);
            // The Tag carries the operation that PART_button_Click casts back.
            PART_buttonRead.Tag = JournalCommandControlOperation.ReadJournal;
            PART_buttonDelete.Click += new RoutedEventHandler(PART_button_Click);
            PART_buttonDelete.Tag = JournalCommandControlOperation.DeleteJournal;
            PART_buttonExport.Click += new RoutedEventHandler(PART_button_Click);
            PART_buttonExport.Tag = JournalCommandControlOperation.ExportJournal;
            JournalViewModel = new JournalViewModel();


            _gvcHiddenGps = null;
            // The column position used both to remove the GPS column and to reinsert it, so the
            // grid must have more than three columns when the column is first hidden.
            _gvcIndexGps = 3; // default MiragDt GPS place
        }
        #endregion Construction and Destruction


        #region Dependency PROPERTY

        /// <summary>Событие изменения свойства - сигнал привязки - Dependency</summary>
        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as JournalControl).SetModel(model);
        }

        #endregion

        #region Private TOOL

        private void SetModel(MirevelDeviceModel model)
        {
            // For a null model the DataContext stays null, and the GPS column keeps its current
            // state.
            DataContext = null;
            if (model != null)
            {
                bool showGps = false;
                if(model.Typ == MirevelDeviceTyp.Mirag_DT_01 || model.Typ == MirevelDeviceTyp.Mirag_DT_02 || model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                {
                    if(model.JournalTyp != null)
                    {
                        // GPS is shown only for the three DT device types, and only when the
                        // selected journal's name equals one of two fixed names.
                        if (model.JournalTyp.Name == "Рабочие записи" || model.JournalTyp.Name == "Телеметрия")
                        {
                            showGps = true;
                        }
                    }
                }

                // Each branch acts only when the state changes, so repeated SetModel calls never
                // insert or remove the column twice. Example: a first call with another journal
                // hides column 3, and a later call with a GPS journal reinserts it at 3.
                if (showGps == true)
                {
                    if (_gvcHiddenGps != null) // if already shown - skip
                    {
                        PART_gridViewJournal.Columns.Insert(_gvcIndexGps, _gvcHiddenGps);
                        _gvcHiddenGps = null;
                    }
                }
                else
                {
                    if (_gvcHiddenGps == null) // if are hidden - skip
                    {
                        _gvcHiddenGps = PART_gridViewJournal.Columns[_gvcIndexGps];
                        PART_gridViewJournal.Columns.Remove(_gvcHiddenGps);
                    }
                }

                JournalViewModel.ApplyViewModel(model);
                DataContext = JournalViewModel;
            }            
        }

        private void journalControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((System.Collections.Specialized.INotifyCollectionChanged)PART_listView.Items).CollectionChanged += ListBox_CollectionChanged;
        }


        private void ListBox_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // we wait until all Databinding is done (Loaded)
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(delegate
            {
                // scroll to end
                if (PART_listView.Items.Count > 0)
                {
                    PART_listView.ScrollIntoView(PART_listView.Items[PART_listView.Items.Count - 1]);
                }
            }));
        }
        public void Init(JournalCommandControlHandler callback)
        {
            _callback = callback;
        }

        private void PART_button_Click(object sender, RoutedEventArgs e)
        {
            if (_callback != null)
            {
                JournalCommandControlOperation oper = (JournalCommandControlOperation)((Control)sender).Tag;
                MirevelDeviceModel model = this.Model;
                if (model != null)
                {
                    // The journals supported by the device type; null or empty means journals are
                    // not supported.
                    List<MirevelDeviceModelConstJournal> coll = MirevelDeviceModelConst.GetJournals(model.Typ);
                    if(coll == null || coll.Count < 1)
                    {
                        WindowMessageBox.ShowError("Устройство не поддерживает работу с журналами");
                    }
                    else
                    {
                        if(oper == JournalCommandControlOperation.ReadJournal || oper == JournalCommandControlOperation.DeleteJournal)
                        {
                            // Defaults to the first journal, so the prompt has a value to
                            // preselect and a single-journal device has a journal to send.
                            if (model.JournalTyp == null)
                            {
                                model.JournalTyp = coll[0];
                            }
                            if(coll.Count > 1)
                            {
                                WindowPromt window;
                                if(oper == JournalCommandControlOperation.ReadJournal)
                                {
                                    window = new WindowPromt("Выбор журнала для чтения", true, false);
                                }
                                else
                                {
                                    window = new WindowPromt("Выбор журнала для очистки", true, false);
                                }
                                for (int i = 0; i < coll.Count; i++)
                                {
                                    window.PART_comboBox.Items.Add(coll[i].Name);
                                }
                                window.PART_comboBox.SelectedValue = model.JournalTyp.Name;
                                if (window.ShowDialog() == true)
                                {
                                    // Maps the combo text back to a journal by name; if no name
                                    // matches, the previous JournalTyp is kept. A cancelled prompt
                                    // sends nothing.
                                    foreach (var item in coll)
                                    {
                                        if (window.PART_comboBox.Text == item.Name)
                                        {
                                            model.JournalTyp = item;
                                            break;
                                        }
                                    }
                                    _callback(model.Addr, oper, model.JournalTyp);
                                }
                            }
                            else
                            {   //устройство поддерживает только 1 тип журнала
                                _callback(model.Addr, oper, model.JournalTyp);
                            }
                        }
                        else if(oper == JournalCommandControlOperation.ExportJournal)
                        {
                            // Export uses the current journal without prompting, and falls back to
                            // the first journal.
                            if (model.JournalTyp == null)
                            {
                                model.JournalTyp = coll[0];
                            }
                            _callback(model.Addr, oper, model.JournalTyp);
                        }
                        else
                        {
                            WindowMessageBox.ShowError("Неизвестная операция с журналом");
                        }
                    }
                }
            }
        }

        private void PART_buttonServiceLog_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceModel model = this.Model;
            if (model != null)
            {
                // The dialog's BlockLog is copied into the model only after the user confirms, and
                // it is then written to the device. A failed write only shows a warning, and the
                // copied config stays in the model.
                WindowServiceLogs window = new WindowServiceLogs(model);
                if(window.ShowDialog() == true)
                {
                    if(WindowMessageBox.ShowQuestion("Внимание, не меняйте конфигурацию сервисных записей без особой необходимости.\r\nЗаписать конфигурацию сервисных записей в устройство?") == MessageBoxResult.Yes) 
                    {
                        model.Config.BlockLog.CopyConfig(window.BlockLog);
                        WindowWriteReadBase winWriteRead = new WindowWriteReadBase(DeviceBaseOperation.WriteLogConfig, model);
                        winWriteRead.ShowDialog();
                        if(winWriteRead.AllComplete == false)
                        {
                            WindowMessageBox.ShowWarning("Конфигурация сервисных логов не была изменена");
                        }
                    }
                }
            }
        }
        #endregion Private TOOL
    }
}
