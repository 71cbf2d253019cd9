/*
 * Wraps one device task of a fixed TaskType for a task list: it exposes the task's enabled flag,
 * status, timestamp and first parameter for binding, and builds the property-grid rows shown for
 * it. The constructor creates the row controls once, each bound to this object. ApplyViewModel
 * must then be called to attach a device model, look up the matching device task and refill
 * TaskPropViewModelColl with those rows, grouped by category. Until a model is attached, the
 * accessors fall back to empty or false values. Enabling or disabling the task reports the model
 * back through the owning TasksControl's CallbackTasksChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Data;
using System.Collections.ObjectModel;

namespace SharpLib
{
    /// <summary>Доменная модель устройства - VMD - задача</summary>
    public class TaskViewModel : ModuleNotifyBase
    {
        #region Fields

        /// <summary>
        /// Owner control; its CallbackTasksChanged is invoked whenever TaskFlag actually changes
        /// value.
        /// </summary>
        TasksControl _master;

        /// <summary>
        /// Device task matching _taskType in the current model, or null when no model is attached;
        /// every Common_* accessor and TaskFlag read and write through it.
        /// </summary>
        MirevelDeviceTask _deviceTask;
        MirevelDeviceModel _model;
        /// <summary>
        /// Zero-based position set by ApplyViewModel; TaskName shows it one-based.
        /// </summary>
        int _taskIndex;
        TaskType _taskType;
        bool _isSelected;
        /// <summary>
        /// Rows shown for this task, rebuilt by ApplyViewModel from the controls created in the
        /// constructor.
        /// </summary>
        ObservableCollection<ConfgListItem> _taskPropViewModelColl;

        /// <summary>
        /// Row controls are created once per view model and re-added on each ApplyViewModel, so
        /// their bindings stay attached to this object across model changes. The firmware path row,
        /// text box and button exist only for TaskType.FirmwareUpdate and stay null otherwise.
        /// </summary>
        ConfgListItem _listItem_textBoxTaskStatus;
        ConfgListItem _listItem_textBoxTaskTimestamp;
        TextBox _textBoxFirmwareUpd_Path;
        Button _buttonFirmwareUpd_Path;
        ConfgListItem _listItem_gridFirmwareUpd_Path;

        #endregion // Fields

        #region Properties

        public ObservableCollection<ConfgListItem> TaskPropViewModelColl
        {
            get { return _taskPropViewModelColl; }
        }

        public int TaskIndex
        {
            get { return _taskIndex; }
        }

        public string TaskName
        {
            // The index is shown one-based: index 2 gives "3. " followed by the text
            // Attributes.ToText returns for the task type.
            get { return (_taskIndex + 1).ToString() + ". " + Attributes.ToText(_taskType); }
        }

        public bool TaskFlag
        {
            get { return _deviceTask == null ? false : _deviceTask.TaskIsEnabled; }
            set
            {
                // Without an attached device task the flag reads false and writes are ignored.
                if (_deviceTask == null) { return; }

                // Only a real change proceeds, so setting the same value again neither clears
                // state nor fires the owner's callback.
                if (_deviceTask.TaskIsEnabled != value)
                {
                    _deviceTask.TaskIsEnabled = value;

                    // Disabling clears the task's error code; enabling clears the previous status
                    // and timestamp and re-announces both so the read-only boxes empty out.
                    if (!value)
                    {
                        _deviceTask.TaskError = 0;
                    }
                    else
                    {
                        _deviceTask.TaskStatus = "";
                        _deviceTask.TaskTimestamp = "";
                        OnPropertyChanged("Common_Timestamp");
                        OnPropertyChanged("Common_TaskStatus");
                    }

                    // Hands the model whose task set changed to the owner, if a callback is
                    // assigned.
                    if (_master.CallbackTasksChanged != null)
                    {
                        _master.CallbackTasksChanged(_model);
                    }
                }
            }
        }

        public Visibility TaskVisibility
        {
            get { return Visibility.Visible; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Selection is ignored until ApplyViewModel supplies a model; selecting records
                // this task's type in TreeStructure.TaskTypeSaved, while deselecting leaves the
                // saved type untouched.
                if (_model == null) { return; }

                _isSelected = value;
                if (value)
                {
                    _model.TreeStructure.TaskTypeSaved = _taskType;
                }
            }
        }

        public string Common_TaskStatus
        {
            get { return _deviceTask != null ? _deviceTask.TaskStatus : ""; }
            set
            {
                // Null values and writes without a device task are dropped; unlike
                // Common_TaskParam1, this setter raises no change notification itself.
                if (value == null || _deviceTask == null) { return; }

                if (_deviceTask.TaskStatus != value)
                {
                    _deviceTask.TaskStatus = value;
                }
            }
        }

        public string Common_TaskStatusTooltip
        {
            get
            {
                // Falls back to a fixed hint text when the status is the empty string, otherwise
                // shows the status itself as the tooltip.
                string s = this.Common_TaskStatus;
                if (s == "")
                {
                    return "Информация о выполнении задачи";
                }
                else
                {
                    return s;
                }
            }
        }

        public string Common_Timestamp
        {
            get { return _deviceTask != null ? _deviceTask.TaskTimestamp : ""; }
            set
            {
                if (value == null || _deviceTask == null) { return; }

                if (_deviceTask.TaskTimestamp != value)
                {
                    _deviceTask.TaskTimestamp = value;
                }
            }
        }

        public string Common_TaskParam1
        {
            get { return _deviceTask != null ? _deviceTask.TaskParam1 : ""; }
            set
            {
                // Null values and writes without a device task are dropped.
                if (value == null || _deviceTask == null) { return; }

                if (_deviceTask.TaskParam1 != value)
                {
                    // Both the value and its tooltip are announced, because the tooltip switches
                    // between the hint text and the path.
                    _deviceTask.TaskParam1 = value;
                    OnPropertyChanged("Common_TaskParam1");
                    OnPropertyChanged("Common_TaskParam1Tooltip");
                }
            }
        }

        public string Common_TaskParam1Tooltip
        {
            get
            {
                string s = this.Common_TaskParam1;
                if (s == "")
                {
                    return "Введите путь или выберите файл ПО (*.sbin)";
                }
                else
                {
                    return s;
                }
            }
        }

        #endregion // Properties

        #region Constructors and destructor

        /// <summary>
        /// Builds the status and timestamp rows as read-only text boxes bound to this object, plus
        /// the path row for firmware updates only; index, model and selection stay empty until
        /// ApplyViewModel runs.
        /// </summary>
        public TaskViewModel(TaskType taskType, TasksControl master)
        {
            _taskIndex = 0;
            _taskType = taskType;
            _master = master;

            _model = null;
            _isSelected = false;

            _taskPropViewModelColl = new ObservableCollection<ConfgListItem>();

            TextBox textBox1 = new TextBox();
            // MaxLength caps typed input at 512 characters; because the box is read-only, its text
            // arrives only through the binding.
            textBox1.MaxLength = 512;
            textBox1.IsReadOnly = true;
            textBox1.SetBinding(TextBox.TextProperty, new Binding("Common_TaskStatus") { Source = this });
            textBox1.SetBinding(TextBox.ToolTipProperty, new Binding("Common_TaskStatusTooltip") { Source = this });
            // Arrow, Enter and Tab keys move focus between the read-only rows through
            // OnTextBox_PreviewKeyDown.
            textBox1.PreviewKeyDown += OnTextBox_PreviewKeyDown;
            _listItem_textBoxTaskStatus = new ConfgListItem("Состояние",
                                                            "Результат выполнения",
                                                            textBox1,
                                                            "");

            textBox1 = new TextBox();
            textBox1.MaxLength = 512;
            textBox1.IsReadOnly = true;
            textBox1.SetBinding(TextBox.TextProperty, new Binding("Common_Timestamp") { Source = this });
            textBox1.PreviewKeyDown += OnTextBox_PreviewKeyDown;
            _listItem_textBoxTaskTimestamp = new ConfgListItem("Состояние",
                                                               "Дата/время результата",
                                                               textBox1,
                                                               "");

            if (taskType == TaskType.FirmwareUpdate)
            {
                Grid grid1 = new Grid();
                grid1.ColumnDefinitions.Add(new ColumnDefinition());
                grid1.ColumnDefinitions.Add(new ColumnDefinition());
                // The path box takes all remaining width (star column), and the browse button gets
                // a fixed 30-unit column.
                grid1.ColumnDefinitions[0].Width = new GridLength(10, GridUnitType.Star);
                grid1.ColumnDefinitions[1].Width = new GridLength(30);

                _textBoxFirmwareUpd_Path = new TextBox();
                _textBoxFirmwareUpd_Path.SetValue(Grid.ColumnProperty, 0);
                _textBoxFirmwareUpd_Path.Margin = new Thickness(0, 0, 4, 0);
                _textBoxFirmwareUpd_Path.MaxLength = 512;
                // The PropertyChanged trigger writes every keystroke straight into the device
                // task's TaskParam1 instead of waiting for focus loss.
                _textBoxFirmwareUpd_Path.SetBinding(TextBox.TextProperty, new Binding("Common_TaskParam1") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                _textBoxFirmwareUpd_Path.SetBinding(TextBox.ToolTipProperty, new Binding("Common_TaskParam1Tooltip") { Source = this });
                grid1.Children.Add(_textBoxFirmwareUpd_Path);

                _buttonFirmwareUpd_Path = new Button();
                _buttonFirmwareUpd_Path.Content = "...";
                _buttonFirmwareUpd_Path.ToolTip = "Выбрать *.sbin файл";
                _buttonFirmwareUpd_Path.SetValue(Grid.ColumnProperty, 1);
                _buttonFirmwareUpd_Path.Click += ButtonFirmwareUpd_Path_Click;
                grid1.Children.Add(_buttonFirmwareUpd_Path);

                _listItem_gridFirmwareUpd_Path = new ConfgListItem("Настройки",
                                                                   "Путь файла ПО (*.sbin)",
                                                                   grid1,
                                                                   "");
            }//if (taskType == TaskType.FirmwareUpdate)
        }

        #endregion // Constructors

        #region Methods public

        public void ApplyViewModel(int taskIndex, MirevelDeviceModel model, bool isSelected)
        {
            _taskIndex = taskIndex;
            // Rows are cleared first, so repeated calls with a new model or index do not duplicate
            // entries.
            _taskPropViewModelColl.Clear();

            _model = model;
            _isSelected = isSelected;
            if (_model != null)
            {
                // GetTaskOrderedByType picks the model's task for this view model's type.
                _deviceTask = _model.GetTaskOrderedByType(_taskType);
            }
            else
            {
                _deviceTask = null;
            }

            // Rows are added in a fixed order: status, timestamp, then path.
            // OnTextBox_PreviewKeyDown walks this order for focus movement. Each add is followed
            // by notifications, so the bound boxes re-read values from the new device task.
            _taskPropViewModelColl.Add(_listItem_textBoxTaskStatus);
            OnPropertyChanged("Common_TaskStatus");
            OnPropertyChanged("Common_TaskStatusTooltip");

            _taskPropViewModelColl.Add(_listItem_textBoxTaskTimestamp);
            OnPropertyChanged("Common_Timestamp");

            if (_taskType == TaskType.FirmwareUpdate)
            {
                _taskPropViewModelColl.Add(_listItem_gridFirmwareUpd_Path);
                OnPropertyChanged("Common_TaskParam1");
                OnPropertyChanged("Common_TaskParam1Tooltip");
            }//if (_taskType == TaskType.FirmwareUpdate)

            // The collection's default view is grouped by the rows' Category property; clearing
            // first keeps repeated calls from stacking group descriptions.
            ICollectionView view = CollectionViewSource.GetDefaultView(_taskPropViewModelColl);
            if (view != null)
            {
                view.GroupDescriptions.Clear();
                view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            }
        }

        public void Refresh()
        {
            // Re-announces status, tooltip and timestamp so bindings pick up values the device
            // task gained elsewhere; TaskParam1 is not re-announced here.
            OnPropertyChanged("Common_TaskStatus");
            OnPropertyChanged("Common_TaskStatusTooltip");
            OnPropertyChanged("Common_Timestamp");
        }

        #endregion // Methods

        #region Methods private

        void ButtonFirmwareUpd_Path_Click(object sender, RoutedEventArgs e)
        {
            // Browsing works only while a model is attached; a cancelled dialog leaves the path
            // unchanged.
            if (_model != null)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "ПО контроллера (*.sbin;*.sbinx)|*.sbin;*.sbinx";
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    // Assigning through Common_TaskParam1 stores the file in the device task. The
                    // explicit notifications also cover picking the same file again, where the
                    // setter raises nothing.
                    Common_TaskParam1 = dlg.FileName;
                    OnPropertyChanged("Common_TaskParam1");
                    OnPropertyChanged("Common_TaskParam1Tooltip");
                    return;
                }
            }
        }

        void OnTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox tb = (TextBox)sender;

                TextBox tbPrev = null;
                TextBox tbFound = null;
                TextBox tbNext = null;

                TextBox tbFirst = null;
                TextBox tbLast = null;
                // Scans rows in collection order and considers only rows whose content is a
                // TextBox, so the firmware row holding a Grid is skipped. The scan finds the
                // first, last, previous and next boxes relative to the sender.
                foreach (ConfgListItem item in _taskPropViewModelColl)
                {
                    if (item.Content is TextBox)
                    {
                        if (tbFirst == null) { tbFirst = (TextBox)item.Content; }
                        tbLast = (TextBox)item.Content;

                        if (item.Content == tb)
                        {
                            tbFound = (TextBox)item.Content;
                            continue;
                        }
                        else
                        {
                            // tbPrev is overwritten until the sender is found, so it ends as the
                            // box just before it; tbNext takes only the first box after it.
                            if (tbFound == null) { tbPrev = (TextBox)item.Content; }
                            else if (tbNext == null) { tbNext = (TextBox)item.Content; }
                        }
                    }
                }//foreach

                TextBox focus = null;
                // Up moves back and wraps to the last box; Down, Enter and Tab move forward and
                // wrap to the first. For example, with the status and timestamp boxes, Down on
                // timestamp finds no next box and goes to status.
                if (e.Key == Key.Up) { focus = tbPrev ?? tbLast; }
                else if (e.Key == Key.Down || e.Key == Key.Return || e.Key == Key.Tab) { focus = tbNext ?? tbFirst; }
                // When the target is the sender itself (a single box) or the key is not one of
                // these, the event is left unhandled so normal key processing continues.
                if (focus != null && focus != tb)
                {
                    focus.SelectAll();
                    focus.Focus();
                    e.Handled = true;
                }
            }//TextBox

        }

        #endregion // Methods
    }//class TaskViewModel

}//SharpLib
