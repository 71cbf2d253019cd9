/*
 * Shows the guard settings of a device config's BlockSibTactic block as a list of labelled combo
 * boxes, and writes the user's text selections back into that block. The constructor builds one
 * ConfgListItem per setting, each holding a ComboBox whose SelectedItem is bound to a string
 * property of this class. ApplyViewModel takes a model's config, fills the observable collection
 * with those items, and raises change notifications so each combo rereads its value. Getters turn
 * stored numbers, flags and modes into combo text, and setters parse that text back and mark the
 * block dirty. Every accessor does nothing while _conf is null, so edits reach a config only after
 * ApplyViewModel has set it.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using SharpLib;

namespace DriveConfigurator
{
/// <summary>
/// SibGuardViewModel
/// </summary>
public class SibGuardViewModel : ModuleNotifyBase
{
  #region Поля

  /// <summary>
  /// _model is stored by ApplyViewModel. _conf is the config that every property reads and writes,
  /// and it stays null until a model that has a config is applied.
  /// </summary>
  MirevelDeviceModel _model = null;
  MirevelDeviceConfig _conf = null;

  /// <summary>
  /// The same collection instance is kept for the object's lifetime, so a view bound to
  /// SibGuardViewModelColl sees the clears and adds made by ApplyViewModel.
  /// </summary>
  ObservableCollection<ConfgListItem> _sibGuardViewModelColl =
    new ObservableCollection<ConfgListItem>();
  public ObservableCollection<ConfgListItem> SibGuardViewModelColl
  {
    get { return _sibGuardViewModelColl; }
  }

  /// <summary>
  /// These items are created once in the constructor and reused on every ApplyViewModel call. Only
  /// whether they are in the collection changes.
  /// </summary>
  ConfgListItem _listItem_comboBoxGuard_TimeOn;
  ConfgListItem _listItem_comboBoxGuard_TimeOff;
  ConfgListItem _listItem_comboBoxGuard_Tow;
  ConfgListItem _listItem_comboBoxGuard_ControlFuel;
  ConfgListItem _listItem_comboBoxGuard_ControlBat;

  ConfgListItem _listItem_comboBoxGuard_ReactionShl;
  ConfgListItem _listItem_comboBoxGuard_ReactionKts;

  /// <summary>
  /// Guard_TimeOn
  /// </summary>
  public string Guard_TimeOn
  {
    get
    {
      // The returned text must equal one of the combo items for a selection to show. For example,
      // TimeOn 5 gives "5", which matches item five of the 1..100 list. The empty string matches
      // no item, so the combo shows nothing while no config is loaded.
      if (_conf != null && _conf.BlockSibTactic != null)
        return _conf.BlockSibTactic.TimeOn.ToString();
      return "";
    }
    set
    {
      if (value == null || _conf == null || _conf.BlockSibTactic == null)
        return;
      // The selected item text is converted with ToUInt16Ex, and every accepted write also sets
      // IsDirty on the block.
      _conf.BlockSibTactic.TimeOn = value.ToUInt16Ex();
      _conf.BlockSibTactic.IsDirty = true;
    }
  }

  /// <summary>
  /// Guard_TimeOff
  /// </summary>
  public string Guard_TimeOff
  {
    get
    {
      if (_conf != null && _conf.BlockSibTactic != null)
        return _conf.BlockSibTactic.TimeOff.ToString();
      return "";
    }
    set
    {
      if (value == null || _conf == null || _conf.BlockSibTactic == null)
        return;
      _conf.BlockSibTactic.TimeOff = value.ToUInt16Ex();
      _conf.BlockSibTactic.IsDirty = true;
    }
  }

  /// <summary>
  /// Guard_Tow
  /// </summary>
  public string Guard_Tow
  {
    get
    {
      if (_conf != null && _conf.BlockSibTactic != null)
      {
        if (_conf.BlockSibTactic.Tow == true)
          return "Да";
        else
          return "Нет";
      }
      return "";
    }
    set
    {
      if (value == null || _conf == null || _conf.BlockSibTactic == null)
        return;
      // Only the exact text "Да" sets Tow. "Нет" or any other string clears it.
      _conf.BlockSibTactic.Tow = (value == "Да");
      _conf.BlockSibTactic.IsDirty = true;
    }
  }

  /// <summary>
  /// Guard_ControlFuel
  /// </summary>
  public string Guard_ControlFuel
  {
    get
    {
      if (_conf != null && _conf.BlockSibTactic != null)
      {
        // Флаг NotControlFuel: инверсная логика. Если 'разрешить', то данный флаг false
        // и значит будет контролироваться уровень топлива. Поэтому на инфоэкране показываем 'да'
        if (_conf.BlockSibTactic.NotControlFuel == false)
          return "Да";
        else
          return "Нет";
      }
      return "";
    }
    set
    {
      if (value == null || _conf == null || _conf.BlockSibTactic == null)
        return;
      // The flag is stored inverted. Selecting "Нет" sets NotControlFuel to true, while "Да" or
      // any other text sets it to false, which means fuel control is on.
      _conf.BlockSibTactic.NotControlFuel = (value == "Нет");
      _conf.BlockSibTactic.IsDirty = true;
    }
  }

  /// <summary>
  /// Guard_ControlBat
  /// </summary>
  public string Guard_ControlBat
  {
    get
    {
      if (_conf != null && _conf.BlockSibTactic != null)
      {
        if (_conf.BlockSibTactic.ControlBat == true)
          return "Да";
        else
          return "Нет";
      }
      return "";
    }
    set
    {
      if (value == null || _conf == null || _conf.BlockSibTactic == null)
        return;
      _conf.BlockSibTactic.ControlBat = (value == "Да");
      _conf.BlockSibTactic.IsDirty = true;
    }
  }
  
  /// <summary>
  /// Режим блокировки по тревоге в охранном ШС
  /// </summary>
  public string Guard_ReactionShl
  {
    get
    {
      if (_conf != null && _conf.BlockSibTactic != null)
        return _conf.BlockSibTactic.ReactionShl.ToText();
      return "";
    }
    set
    {
      if (value == null || _conf == null || _conf.BlockSibTactic == null)
        return;
      // The text is compared in turn with ToText of each of the three modes, the same texts the
      // constructor put into the combo. Text that matches none of them leaves ReactionShl as it
      // was.
      if (value == SibirReactionMode.WithInterrupt.ToText())
        _conf.BlockSibTactic.ReactionShl = SibirReactionMode.WithInterrupt;
      else if (value == SibirReactionMode.Continious.ToText())
        _conf.BlockSibTactic.ReactionShl = SibirReactionMode.Continious;
      else if (value == SibirReactionMode.NotUse.ToText())
        _conf.BlockSibTactic.ReactionShl = SibirReactionMode.NotUse;
      _conf.BlockSibTactic.IsDirty = true;
    }
  }


  /// <summary>
  /// Режим блокировки по тревоге КТС
  /// </summary>
  public string Guard_ReactionKts
  {
    get
    {
      if (_conf != null && _conf.BlockSibTactic != null)
        return _conf.BlockSibTactic.ReactionKts.ToText();
      return "";
    }
    set
    {
      if (value == null || _conf == null || _conf.BlockSibTactic == null)
        return;
      // This uses the same matching as Guard_ReactionShl, applied to ReactionKts.
      if (value == SibirReactionMode.WithInterrupt.ToText())
        _conf.BlockSibTactic.ReactionKts = SibirReactionMode.WithInterrupt;
      else if (value == SibirReactionMode.Continious.ToText())
        _conf.BlockSibTactic.ReactionKts = SibirReactionMode.Continious;
      else if (value == SibirReactionMode.NotUse.ToText())
        _conf.BlockSibTactic.ReactionKts = SibirReactionMode.NotUse;
      _conf.BlockSibTactic.IsDirty = true;
    }
  }

  #endregion Поля


  #region Конструктор

  /// <summary>
  /// SibGuardViewModel
  /// </summary>
  public SibGuardViewModel()
  {
    // 1 - TimeOn
    {
      // Each setting is built in its own block so the local name comboBox can be reused. The
      // binding uses this object as Source, so it works without any DataContext.
      ComboBox comboBox = new ComboBox();
      // Items are the strings "1" to "100" so they compare equal to the getter's ToString text. A
      // stored value outside 1..100 produces text not in the list, and the combo shows no
      // selection.
      for (int i = 1; i <= 100; i++)
        comboBox.Items.Add(i.ToString());
      // Binding
      comboBox.SetBinding(ComboBox.SelectedItemProperty,
        new Binding("Guard_TimeOn") { Source = this });
      _listItem_comboBoxGuard_TimeOn = new ConfgListItem("", "Время задержки при постановке на охрану, сек",
        comboBox, "");
    }

    // 2 - TimeOff
    {
      ComboBox comboBox = new ComboBox();
      for (int i = 1; i <= 100; i++)
        comboBox.Items.Add(i.ToString());
      // Binding
      comboBox.SetBinding(ComboBox.SelectedItemProperty,
        new Binding("Guard_TimeOff") { Source = this });
      _listItem_comboBoxGuard_TimeOff = new ConfgListItem("", "Время задержки при снятии с охраны, сек",
        comboBox, "");
    }

    // 3 - Tow
    {
      ComboBox comboBox = new ComboBox();
      // The item order "Нет", "Да" only sets the display order. Selection works by text equality
      // with the getter's "Да"/"Нет".
      comboBox.Items.Add("Нет");
      comboBox.Items.Add("Да");
      // Binding
      comboBox.SetBinding(ComboBox.SelectedItemProperty,
        new Binding("Guard_Tow") { Source = this });
      _listItem_comboBoxGuard_Tow = new ConfgListItem("", "Контроль буксировки",
        comboBox, "");
    }

    // 4 - ControlFuel
    {
      ComboBox comboBox = new ComboBox();
      comboBox.Items.Add("Нет");
      comboBox.Items.Add("Да");
      // Binding
      comboBox.SetBinding(ComboBox.SelectedItemProperty,
        new Binding("Guard_ControlFuel") { Source = this });
      _listItem_comboBoxGuard_ControlFuel = new ConfgListItem("", "Контроль уровня топлива при выключенном зажигании",
        comboBox, "");
    }

    // 5 - ControlBat
    {
      ComboBox comboBox = new ComboBox();
      comboBox.Items.Add("Нет");
      comboBox.Items.Add("Да");
      // Binding
      comboBox.SetBinding(ComboBox.SelectedItemProperty,
        new Binding("Guard_ControlBat") { Source = this });
      _listItem_comboBoxGuard_ControlBat = new ConfgListItem("", "Контроль АКБ при выключенном зажигании",
        comboBox, "");
    }

    // 6
    {
      ComboBox comboBox = new ComboBox();
      // The getter and setter use the same ToText calls, so the items, the displayed value and the
      // parsing all stay in step.
      comboBox.Items.Add(SibirReactionMode.WithInterrupt.ToText());
      comboBox.Items.Add(SibirReactionMode.Continious.ToText());
      comboBox.Items.Add(SibirReactionMode.NotUse.ToText());
      // Binding
      comboBox.SetBinding(ComboBox.SelectedItemProperty,
        new Binding("Guard_ReactionShl") { Source = this });
      _listItem_comboBoxGuard_ReactionShl = new ConfgListItem("", "Режим блокировки по тревоге в охранном ШС",
        comboBox, "");
    }

    // 7
    {
      ComboBox comboBox = new ComboBox();
      comboBox.Items.Add(SibirReactionMode.WithInterrupt.ToText());
      comboBox.Items.Add(SibirReactionMode.Continious.ToText());
      comboBox.Items.Add(SibirReactionMode.NotUse.ToText());
      // Binding
      comboBox.SetBinding(ComboBox.SelectedItemProperty,
        new Binding("Guard_ReactionKts") { Source = this });
      _listItem_comboBoxGuard_ReactionKts = new ConfgListItem("", "Режим блокировки по тревоге КТС",
        comboBox, "");
    }
  }

  #endregion Конструктор


  #region Методы

  /// <summary>
  /// Присвоить свойства
  /// </summary>
  public void ApplyViewModel(MirevelDeviceModel model)
  {
    // The collection is cleared first so a repeated call never duplicates items, and so a null
    // model or a model without a config leaves the list empty.
    _sibGuardViewModelColl.Clear();

    _model = model;
    if(model != null)
    {
      _conf = _model.Config;
      if(_conf == null)
        return;

      _sibGuardViewModelColl.Add(_listItem_comboBoxGuard_TimeOn);
      // The bindings were created in the constructor, when the getters could only return "". Each
      // item is therefore followed by a change notification that makes its combo reread the value
      // from the new config.
      OnPropertyChanged("Guard_TimeOn");

      _sibGuardViewModelColl.Add(_listItem_comboBoxGuard_TimeOff);
      OnPropertyChanged("Guard_TimeOff");

      _sibGuardViewModelColl.Add(_listItem_comboBoxGuard_Tow);
      OnPropertyChanged("Guard_Tow");

      _sibGuardViewModelColl.Add(_listItem_comboBoxGuard_ControlFuel);
      OnPropertyChanged("Guard_ControlFuel");

      _sibGuardViewModelColl.Add(_listItem_comboBoxGuard_ControlBat);
      OnPropertyChanged("Guard_ControlBat");

      // Обрыв ШС и обрыв КТС
      if (model.Config.BlockSibTactic.IsReactionShlKtsSupported == true)
      {
        // The two reaction-mode rows are added only when the block reports support for them.
        // Otherwise their items stay out of the list, although their properties still read and
        // write the config.
        _sibGuardViewModelColl.Add(_listItem_comboBoxGuard_ReactionShl);
        OnPropertyChanged("Guard_ReactionShl");

        _sibGuardViewModelColl.Add(_listItem_comboBoxGuard_ReactionKts);
        OnPropertyChanged("Guard_ReactionKts");
      }
    }
  }
  #endregion Методы

} // class
} // namespace
