/*
 * Lists a device's tasks in a WPF user control and copies task settings across several selected
 * devices. Setting the Model dependency property runs SetModel, which rebuilds the bound
 * collection from the model's ordered tasks. It reuses one TaskViewModel per task type from an
 * eight-slot cache. The save button copies enabled state and first parameter from Model into every
 * other device selected in DeviceMgr, then saves each one and reports it through
 * CallbackTasksChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SharpLib
{
  public delegate void TasksCommandControlHandler(MirevelDeviceModel model);

  public partial class TasksControl : UserControl
  {
    public static DependencyProperty ModelProperty;
    ObservableCollection<TaskViewModel> _taskViewModelColl;
    /// <summary>
    /// Indexed by the integer value of TaskTyp, so only task types 0–7 fit. Instances persist
    /// across model changes and are re-applied rather than recreated.
    /// </summary>
    TaskViewModel[] _taskViewModelAll;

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

    public ObservableCollection<TaskViewModel> TaskViewModelColl
    {
      get
      {
        return _taskViewModelColl;
      }
    }

    public MirevelDeviceManager DeviceMgr { get; set; }

    public TasksCommandControlHandler CallbackTasksChanged { get; set; }

    static TasksControl()
    {
      ModelProperty =
        DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(TasksControl),
        new PropertyMetadata(new PropertyChangedCallback(OnModelPropertyChanged)));
    }

    public TasksControl()
    {
      InitializeComponent();

      _taskViewModelColl = new ObservableCollection<TaskViewModel>();
      _taskViewModelAll = new TaskViewModel[8];
      // Must be set by the owner; the save button does nothing while it is null.
      DeviceMgr = null;
    }

    private static void OnModelPropertyChanged(
      DependencyObject sender,
      DependencyPropertyChangedEventArgs e)
    {
      var model = (MirevelDeviceModel)e.NewValue;
      (sender as TasksControl).SetModel(model);
    }

    private void SetModel(MirevelDeviceModel model)
    {
      // Cleared first because the same collection object is assigned again at the end. Setting
      // DataContext to an unchanged value would not register as a change.
      this.DataContext = null;
      _taskViewModelColl.Clear();

      if (model != null)
      {
        var taskTypeSaved = model.TreeStructure.TaskTypeSaved;
        foreach (var devTask in model.TaskCollOrdered)
        {
          if (_taskViewModelAll[(int)devTask.TaskTyp] == null)
          {
            _taskViewModelAll[(int)devTask.TaskTyp] = new TaskViewModel(devTask.TaskTyp, this);
          }
          // The final argument is true only for the task whose type equals the type saved in the
          // model's tree structure.
          _taskViewModelAll[(int)devTask.TaskTyp].ApplyViewModel(devTask.TaskIndex, model, devTask.TaskTyp == taskTypeSaved);
          _taskViewModelColl.Add(_taskViewModelAll[(int)devTask.TaskTyp]);
        }
        this.DataContext = TaskViewModelColl;
      }
    }

    public void Refresh()
    {
      foreach (var taskViewModel in _taskViewModelColl)
      {
        taskViewModel.Refresh();
      }
    }

    private void PART_buttonSave_Click(object sender, RoutedEventArgs e)
    {
      var firstModel = Model;
      if ((firstModel == null) || (DeviceMgr == null))
      {
        return;
      }

      // Copying needs more than one selected device; with one or none, the user is only told how
      // to select several.
      if (DeviceMgr.ModelsMultiSti.Count > 1)
      {
        var result = WindowMessageBox.ShowQuestion(
          "Общие настройки задач S/N " + firstModel.Serial.ToString() +
          " будут скопированы в каждое выбранное устройство, сейчас выбрано: " +
          DeviceMgr.ModelsMultiSti.Count.ToString() + ". Продолжить?");
        if (result == MessageBoxResult.Yes)
        {
          foreach (var model in DeviceMgr.ModelsMultiSti)
          {
            if (model != firstModel)
            {
              foreach (var devTask1 in model.TaskCollOrdered)
              {
                // Tasks whose type has no counterpart in the source model are left untouched.
                var devTask2 = firstModel.GetTaskOrderedByType(devTask1.TaskTyp);
                if (devTask2 != null)
                {
                  // Each matched task has its error reset. Status and timestamp are cleared only
                  // when the task changes from disabled to enabled.
                  devTask1.TaskError = 0;
                  if (devTask1.TaskIsEnabled != devTask2.TaskIsEnabled)
                  {
                    devTask1.TaskIsEnabled = devTask2.TaskIsEnabled;
                    if (devTask1.TaskIsEnabled == true)
                    {
                      devTask1.TaskStatus = "";
                      devTask1.TaskTimestamp = "";
                    }
                  }
                  devTask1.TaskParam1 = devTask2.TaskParam1;
                }
              }
              // Every other selected model is saved and reported, even when no value actually
              // changed.
              model.Save();
              if (CallbackTasksChanged != null)
              {
                CallbackTasksChanged(model);
              }
            }
          }
        }
      }
      else
      {
        WindowMessageBox.ShowInformation(
          "Сначала выделите несколько устройств в дереве слева, при нажатии клавиш Ctrl или Shift");
      }
    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
      CheckBox checkBox = sender as CheckBox;
      if (checkBox != null)
      {
        // The row index comes from the check box's Tag, parsed with ToUInt32Ex.
        int idx = (int)checkBox.Tag.ToUInt32Ex();

        var view = CollectionViewSource.GetDefaultView(_taskViewModelColl);
        if (view != null)
        {
          // Current position is reset before the move. An index past the end is clamped to the
          // last row, so Tag 10 with three rows moves to position 2.
          view.MoveCurrentToPosition(-1);
          if (idx >= _taskViewModelColl.Count)
          {
            idx = _taskViewModelColl.Count > 0 ? _taskViewModelColl.Count - 1 : 0;
          }
          view.MoveCurrentToPosition(idx);
        }
      }
    }
  }
}
