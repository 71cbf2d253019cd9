using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SharpLib;

namespace DriveConfigurator
{

  /// <summary>
  /// Контрол редактирования тактики конфигурации сибирских модулей
  /// </summary>
  public partial class SibTacticControl : UserControl
  {
    #region Поля

    /// <summary>
    /// ДинЗависимые Свойства
    /// </summary>
    public static DependencyProperty ModelProperty;

    /// <summary>
    /// Манипулируемые элементы входов
    /// </summary>
    InViewModel[] _inViewModelAll = new InViewModel[DeviceBlockSibTactic.IN_COUNT];

    /// <summary>
    /// Коллекция входов - источник данных для листвью
    /// </summary>
    ObservableCollection<InViewModel> _inViewModelColl = 
      new ObservableCollection<InViewModel>();

    /// <summary>
    /// Манипулируемые элементы выходов
    /// </summary>
    OutViewModel[] _outViewModelAll = new OutViewModel[DeviceBlockSibTactic.OUT_COUNT];

    /// <summary>
    /// Коллекция выходов - источник данных для листвью
    /// </summary>
    ObservableCollection<OutViewModel> _outViewModelColl =
      new ObservableCollection<OutViewModel>();
    #endregion Поля


    #region cvойства

    /// <summary>
    /// ДинСвойство: Модуль
    /// </summary>
    public MirevelDeviceModel Model
    {
      // Backed by ModelProperty. Setting it runs OnModelPropertyChanged, which rebuilds every list
      // on this control.
      get { return (MirevelDeviceModel)GetValue(ModelProperty); }
      set { SetValue(ModelProperty, value); }
    }

    public List<string> MasterTacticItems
    {
      get;
      set;
    }

    /// <summary>
    /// Гомогенный режим
    /// </summary>
    public string MasterTacticItemSelected
    {
      get
      {
        MirevelDeviceModel model = this.Model;
        // Model.Config is assumed non-null here; only BlockSibTactic is checked.
        if (model != null && model.Config.BlockSibTactic != null)
          return model.Config.BlockSibTactic.MasterTactic.ToText();
        return "";
      }
      set
      {
        MirevelDeviceModel model = this.Model;
        if (model == null || value == null)
          return;
        if(model.Config.BlockSibTactic != null)
        {
          // Defaults are written only when the mode actually changes. Picking the current mode
          // again leaves the user's input and output settings alone.
          if(value == SibirMasterTactic.StuffOnly.ToText())
          {
            // Если меняем чужой режим на свой
            if (model.Config.BlockSibTactic.MasterTactic != SibirMasterTactic.StuffOnly)
            {
              // Заполняем конфигурацию настройками по умолчанию
              model.Config.BlockSibTactic.MasterTactic = SibirMasterTactic.StuffOnly;

              // Общая информация
              model.Config.BlockSibTactic.Ident = IdentTyp.None;

              // Conf.BlockSibTactic.In
              model.Config.BlockSibTactic.In[0].Tactic = InputTactic.StaffMode; // Режим обслуживания
              model.Config.BlockSibTactic.In[0].Invert = false;
              // The In and Out arrays are assumed to hold at least 4 and 3 entries, matching the
              // view model counts that SetModel creates.
              model.Config.BlockSibTactic.In[0].Time = 100;

              model.Config.BlockSibTactic.In[1].Tactic = InputTactic.Guard; // Тревога: 1 - Touch
              model.Config.BlockSibTactic.In[1].Invert = false;
              model.Config.BlockSibTactic.In[1].Time = 500;

              model.Config.BlockSibTactic.In[2].Tactic = InputTactic.PressButton; // Нажатие на кнопку
              model.Config.BlockSibTactic.In[2].Invert = false;
              model.Config.BlockSibTactic.In[2].Time = 10;

              model.Config.BlockSibTactic.In[3].Tactic = InputTactic.Ignition; // Зажигание
              model.Config.BlockSibTactic.In[3].Invert = false;
              model.Config.BlockSibTactic.In[3].Time = 100;

              // Conf.BlockSibTactic.Out
              model.Config.BlockSibTactic.Out[0].Tactic = OutputTactic.SibirIgnition; // Зажигание
              model.Config.BlockSibTactic.Out[0].Invert = false;
              model.Config.BlockSibTactic.Out[0].Time = 10;

              model.Config.BlockSibTactic.Out[1].Tactic = OutputTactic.SibirPump; // БОН
              model.Config.BlockSibTactic.Out[1].Invert = false;
              model.Config.BlockSibTactic.Out[1].Time = 10;

              model.Config.BlockSibTactic.Out[2].Tactic = OutputTactic.SibirMode; // Тревога
              model.Config.BlockSibTactic.Out[2].Invert = false;
              model.Config.BlockSibTactic.Out[2].Time = 10;

              // Флаг редактирования
              model.Config.BlockSibTactic.IsDirty = true;

              // Чтобы отобразить, что кромеТач не выбрать
              this.RefillAvailableIdents();

              // Перезагружаем данные в листвью
              this.PART_listViewIn.DataContext = null;
              // Setting DataContext to null and back to the same collection makes the list views
              // re-read the rows after their underlying settings were overwritten.
              this.PART_listViewIn.DataContext = _inViewModelColl;
              // Перезагружаем данные в листвью
              this.PART_listViewOut.DataContext = null;
              this.PART_listViewOut.DataContext = _outViewModelColl;
            }
          }
          else if(value == SibirMasterTactic.SibirOnly.ToText())
          {
            // Если меняем чужой режим на свой
            if(model.Config.BlockSibTactic.MasterTactic != SibirMasterTactic.SibirOnly)
            {
              // Заполняем конфигурацию настройками по умолчанию
              model.Config.BlockSibTactic.MasterTactic = SibirMasterTactic.SibirOnly;

              // Общая информация
              model.Config.BlockSibTactic.Ident = IdentTyp.Touch;

              // Conf.BlockSibTactic.In
              model.Config.BlockSibTactic.In[0].Tactic = InputTactic.Guard; // Тревога: 1 - Touch
              model.Config.BlockSibTactic.In[0].Invert = false;
              model.Config.BlockSibTactic.In[0].Time = 30;

              model.Config.BlockSibTactic.In[1].Tactic = InputTactic.Guard; // Тревога: 2 - Driving
              model.Config.BlockSibTactic.In[1].Invert = false;
              model.Config.BlockSibTactic.In[1].Time = 30;

              model.Config.BlockSibTactic.In[2].Tactic = InputTactic.PressButton; // Нажатие на кнопку
              model.Config.BlockSibTactic.In[2].Invert = false;
              model.Config.BlockSibTactic.In[2].Time = 30;

              model.Config.BlockSibTactic.In[3].Tactic = InputTactic.Ignition; // Зажигание
              model.Config.BlockSibTactic.In[3].Invert = false;
              model.Config.BlockSibTactic.In[3].Time = 100;

              // Conf.BlockSibTactic.Out
              model.Config.BlockSibTactic.Out[0].Tactic = OutputTactic.SibirIgnition; // Зажигание
              model.Config.BlockSibTactic.Out[0].Invert = false;
              model.Config.BlockSibTactic.Out[0].Time = 10;

              model.Config.BlockSibTactic.Out[1].Tactic = OutputTactic.SibirPump; // БОН
              model.Config.BlockSibTactic.Out[1].Invert = false;
              model.Config.BlockSibTactic.Out[1].Time = 10;

              model.Config.BlockSibTactic.Out[2].Tactic = OutputTactic.SibirMode; // Тревога
              model.Config.BlockSibTactic.Out[2].Invert = false;
              model.Config.BlockSibTactic.Out[2].Time = 10;

              // Флаг редактирования
              model.Config.BlockSibTactic.IsDirty = true;

              // Чтобы выровнялся КромеТач, если был задизаблен от предыдущего режима
              this.RefillAvailableIdents();

              // Перезагружаем данные в листвью
              this.PART_listViewIn.DataContext = null;
              this.PART_listViewIn.DataContext = _inViewModelColl;
              // Перезагружаем данные в листвью
              this.PART_listViewOut.DataContext = null;
              this.PART_listViewOut.DataContext = _outViewModelColl;
            }
          }
        }
      }
    }
    #endregion Свойства


    #region Доп. Идентификация

    public List<string> IdentItems
    {
      get;
      set;
    }

    /// <summary>
    /// Выбранное из списка доп. идентификация
    /// </summary>
    public string IdentItemSelected
    {
      get
      {
        MirevelDeviceModel model = this.Model;
        if (model != null && model.Config.BlockSibTactic != null)
          return model.Config.BlockSibTactic.Ident.ToText();
        return "";
      }
      set
      {
        MirevelDeviceModel model = this.Model;
        if (model == null || value == null)
          return;
        if (model.Config.BlockSibTactic != null)
        {
          if (value == IdentTyp.None.ToText())
          {
            model.Config.BlockSibTactic.Ident = IdentTyp.None;
          }
          else if (value == IdentTyp.Touch.ToText())
          {
            model.Config.BlockSibTactic.Ident = IdentTyp.Touch;
          }
          else if (value == IdentTyp.Switcher.ToText())
          {
            // Проверить, установлен ли определённый тип аналогового входа (если он есть)
            if(model.IsSibAnalogInTypeInternal == false)
            {
              // Switcher is refused while the analog input type is external. The stored Ident
              // stays as it was and IsDirty is not set.
              MessageBox.Show("Установлен параметр на закладке 'Телеметрия' -> 'Аналоговый вход' -> 'Тип' -> 'Внешний', поэтому выбор дополнительной идентификации 'Скрытый выключатель' не возможен.",
                "Отмена операции", MessageBoxButton.OK, MessageBoxImage.Exclamation);
              // Комбобокс сам обновит свой выбор (никак узнать не удалось), поэтому через диспатчер откладываем
              Application.Current.Dispatcher.BeginInvoke((Action)(() =>
              {
                // The combo box commits the rejected item after this setter returns. Rebuilding
                // the list at ContextIdle lets the selection go back to the stored value
                // afterwards.
                this.RefillAvailableIdents();
              }), System.Windows.Threading.DispatcherPriority.ContextIdle);
              return;
            }
            model.Config.BlockSibTactic.Ident = IdentTyp.Switcher;
          }
          // Reached for every matched or unmatched value except the rejected Switcher case, so
          // even text that matches no type marks the block dirty.
          model.Config.BlockSibTactic.IsDirty = true;
        }
      }
    }
    #endregion Доп. Идентификация


    #region Конструктор

    /// <summary>
    /// static SibTacticControl
    /// </summary>
    static SibTacticControl()
    {
      // Registered once per type. The metadata callback routes every Model assignment to SetModel
      // on the instance.
      SibTacticControl.ModelProperty = DependencyProperty.Register("Model",
        typeof(MirevelDeviceModel), typeof(SibTacticControl),
        new PropertyMetadata(OnModelPropertyChanged));
    }

    /// <summary>
    /// SibTacticControl
    /// </summary>
    public SibTacticControl()
    {
      // Заполняемые списки
      this.MasterTacticItems = new List<string> {
        SibirMasterTactic.StuffOnly.ToText(),
        SibirMasterTactic.SibirOnly.ToText() };

      // Инициализация компонентов
      InitializeComponent();
    }

    /// <summary>
    /// OnModelPropertyChanged 
    /// </summary>
    static void OnModelPropertyChanged(DependencyObject sender,
      DependencyPropertyChangedEventArgs e)
    {
      // The cast allows null. SetModel treats a null model as a request to clear the display.
      MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
      (sender as SibTacticControl).SetModel(model);
    }
    #endregion Конструктор


    #region Приватные методы

    /// <summary>
    /// Присвоить свойства
    /// </summary>
    void SetModel(MirevelDeviceModel model)
    {
      // Очистить
      _inViewModelColl.Clear();
      // Both collections are emptied before refilling, so their counts always stay at 4 and 3 and
      // rows never pile up.
      _outViewModelColl.Clear();

      // The view model objects are created once and reused. On a model change only their contents
      // are reapplied through ApplyViewModel.
      if (model != null)
      {
        // Создаём и заполняем мапулируемые элементы для входов
        for (int i = 0; i < DeviceBlockSibTactic.IN_COUNT; i++)
        {
          // Пересоздаём (если пока не было)
          if (_inViewModelAll[i] == null)
            _inViewModelAll[i] = new InViewModel(i);

          // Присвоить свойства
          _inViewModelAll[i].ApplyViewModel(model);

          // Заполняем коллекцию входов
          _inViewModelColl.Add(_inViewModelAll[i]);
        }

        // Создаём и заполняем мапулируемые элементы для выходов
        for (int i = 0; i < DeviceBlockSibTactic.OUT_COUNT; i++)
        {
          // Пересоздаём (если пока не было)
          if (_outViewModelAll[i] == null)
            _outViewModelAll[i] = new OutViewModel(i);

          // Присвоить свойства
          _outViewModelAll[i].ApplyViewModel(model);

          // Заполняем коллекцию выходов
          _outViewModelColl.Add(_outViewModelAll[i]);
        }

        // Данные в комбобоксы
        this.PART_comboBoxMasterTactic.DataContext = this;
        // Runs after PART_comboBoxMasterTactic gets its context, because the ident list depends on
        // the selected mode.
        this.RefillAvailableIdents();

        // Данные в листвью
        this.PART_listViewIn.DataContext = _inViewModelColl;
        // Данные в листвью
        this.PART_listViewOut.DataContext = _outViewModelColl;
      }
      else
      {
        // Данные в комбобоксы
        this.PART_comboBoxMasterTactic.DataContext = null;
        // On a null model PART_listViewOut keeps its old DataContext, but the collection it shows
        // was already cleared above.
        this.PART_comboBoxIdent.DataContext = null;

        // Данные в листвью
        this.PART_listViewIn.DataContext = null;
      }
    }
    #endregion Приватные методы


    #region Обработчики событий

    /// <summary>
    /// PART_buttonActivate_Click
    /// </summary>
    void PART_buttonActivate_Click(object sender, RoutedEventArgs e)
    {
      RelayAction(DeviceBaseOperation.RelayActivate, (Button)sender);
    }

    /// <summary>
    /// PART_buttonDeactivate_Click
    /// </summary>
    void PART_buttonDeactivate_Click(object sender, RoutedEventArgs e)
    {
      RelayAction(DeviceBaseOperation.RelayDeactivate, (Button)sender);
    }

    /// <summary>
    /// PART_buttonPulse_Click
    /// </summary>
    void PART_buttonPulse_Click(object sender, RoutedEventArgs e)
    {
      RelayAction(DeviceBaseOperation.RelayPulse, (Button)sender);
    }

    /// <summary>
    /// RelayAction
    /// </summary>
    void RelayAction(DeviceBaseOperation relayOperation, Button button)
    {
      // The Tag holds each output row's Index, bound in XAML. A null or non-numeric Tag makes this
      // throw before the model is checked.
      int globRelayIndex = int.Parse(button.Tag.ToString());

      MirevelDeviceModel model = this.Model;
      if (model == null)
      {
        WindowMessageBox.ShowError("Не выбрано устройство");
        return;
      }

      // Создать окно задач модуля
      WindowWriteReadBase window = new WindowWriteReadBase(relayOperation, model) {
        RelayIndexGlobal = globRelayIndex };

      // Отобразить
      window.ShowDialog();
    }
    #endregion Обработчики событий


    #region Вспомогат. функции

    /// <summary>
    /// Заполнить список доступных идентификаций
    /// </summary>
    void RefillAvailableIdents()
    {
      // Создать список
      if (this.MasterTacticItemSelected == SibirMasterTactic.StuffOnly.ToText())
      {
        // Только свой режим
        this.IdentItems = new List<string> {
        IdentTyp.None.ToText(),
        IdentTyp.Touch.ToText(),
        IdentTyp.Switcher.ToText()
      };
      }
      else
      {
        // Чужой режим
        this.IdentItems = new List<string> {
        IdentTyp.Touch.ToText(),
        IdentTyp.Switcher.ToText()
      };
      }

      // Данные в комбобоксы
      this.PART_comboBoxIdent.DataContext = null;
      // IdentItems raises no change notification. Swapping DataContext through null forces the
      // combo box to re-read both the list and its selection.
      this.PART_comboBoxIdent.DataContext = this;
    }
    #endregion Вспомогат. функции

  } // class
} // namespace
