/*
 * Shows and edits a device's extra SIM, antenna, access and guard settings as a grouped list of
 * labelled editor controls, plus a two-row collection of network status rows. The constructor
 * builds every control once, each bound by name to a string property of this same instance. Those
 * properties translate between display text and the raw bytes, strings and numbers in the model's
 * config blocks, and mark the touched block dirty. ApplyViewModel must be called with a model
 * before any property returns data. It rebuilds the visible list for that model's device type and
 * raises change notifications so each bound control re-reads its value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace SharpLib
{
  public class StiExtraViewModel : ModuleNotifyBase
  {
    /// <summary>
    /// Null until ApplyViewModel receives a model; while null every getter returns an empty string
    /// and every setter ignores its input.
    /// </summary>
    MirevelDeviceModel _model;
    ObservableCollection<ConfgListItem> _stiExtraViewModelColl;
    ObservableCollection<StiNetsViewModel> _stiNetsViewModelColl;
    /// <summary>
    /// Created once in the constructor and reused for each model. The arguments are (modem index,
    /// net index), so this is the first modem's first net.
    /// </summary>
    StiNetsViewModel _modelNet1_1;
    StiNetsViewModel _modelNet1_2;
    StiNetsViewModel _modelNet2_1;
    ConfgListItem _listItem_textBoxStiExtra_Phone0;
    ConfgListItem _listItem_textBoxStiExtra_Phone1;
    ConfgListItem _listItem_textBoxStiExtra_Pin0;
    ConfgListItem _listItem_textBoxStiExtra_Pin1;
    ConfgListItem _listItem_comboBoxStiExtra_Antenna;
    ConfgListItem _listItem_comboBoxStiExtra_Access;
    /// <summary>
    /// Kept as a field, unlike the other text boxes, because ApplyViewModel switches its IsEnabled
    /// per device type.
    /// </summary>
    TextBox _textBoxStiExtra_Pin0;
    ConfgListItem _listItem_comboBoxStiExtra_DTMasterTactic;
    ConfgListItem _listItem_comboBoxStiExtra_DTIdent;
    ConfgListItem _listItem_textBoxStiExtra_DTTimeOn;
    ConfgListItem _listItem_comboBoxStiExtra_DTTamper;
    ConfgListItem _listItem_comboBoxStiExtra_DTTow;

    public ObservableCollection<ConfgListItem> StiExtraViewModelColl
    {
      get
      {
        return _stiExtraViewModelColl;
      }
    }

    public ObservableCollection<StiNetsViewModel> StiNetsViewModelColl
    {
      get
      {
        return _stiNetsViewModelColl;
      }
    }

    /// <summary>
    /// Reads and writes the Phone string of the first entry of BlockSti.Nets. The setter marks
    /// BlockSti dirty on every non-null write, even when the text is unchanged.
    /// </summary>
    public string Phone0
    {
      get
      {
        if (_model != null)
        {
          return _model.Config.BlockSti.Nets[0].Phone;
        }
        return "";
      }
      set
      {
        if ((value == null) || (_model == null))
        {
          return;
        }
        _model.Config.BlockSti.Nets[0].Phone = value;
        _model.Config.BlockSti.IsDirty = true;
      }
    }

    /// <summary>
    /// Same as Phone0 but for the second entry of BlockSti.Nets.
    /// </summary>
    public string Phone1
    {
      get
      {
        if (_model != null)
        {
          return _model.Config.BlockSti.Nets[1].Phone;
        }
        return "";
      }
      set
      {
        if ((value == null) || (_model == null))
        {
          return;
        }
        _model.Config.BlockSti.Nets[1].Phone = value;
        _model.Config.BlockSti.IsDirty = true;
      }
    }

    /// <summary>
    /// PIN of the first net entry; the bound text box allows four characters.
    /// </summary>
    public string Pin0
    {
      get
      {
        if (_model != null)
        {
          return _model.Config.BlockSti.Nets[0].Pin;
        }
        return "";
      }
      set
      {
        if ((value == null) || (_model == null))
        {
          return;
        }
        _model.Config.BlockSti.Nets[0].Pin = value;
        _model.Config.BlockSti.IsDirty = true;
      }
    }

    public string Pin1
    {
      get
      {
        if (_model != null)
        {
          return _model.Config.BlockSti.Nets[1].Pin;
        }
        return "";
      }
      set
      {
        if ((value == null) || (_model == null))
        {
          return;
        }
        _model.Config.BlockSti.Nets[1].Pin = value;
        _model.Config.BlockSti.IsDirty = true;
      }
    }

    /// <summary>
    /// Byte 1 reads as the first combo item's text, and any other byte reads as the second. The
    /// setter stores 1 only for an exact match of the first item's text and 0 for anything else.
    /// For example, a stored 2 displays as the second item, and re-selecting that item writes 0.
    /// </summary>
    public string Antenna
    {
      get
      {
        if (_model != null)
        {
          if (_model.Config.BlockSti.Antenna == (byte)1)
          {
            return "Внутренняя";
          }
          return "Внешняя";
        }
        return "";
      }
      set
      {
        if ((value == null) || (_model == null))
        {
          return;
        }
        _model.Config.BlockSti.Antenna = value == "Внутренняя" ? (byte)1 : (byte)0;
        _model.Config.BlockSti.IsDirty = true;
      }
    }

    /// <summary>
    /// Byte 1 maps to the password item and any other byte to the phone item. The setter writes 1
    /// only on an exact text match, otherwise 0.
    /// </summary>
    public string Access
    {
      get
      {
        if (_model != null)
        {
          if (_model.Config.BlockSti.Access == (byte)1)
          {
            return "По паролю";
          }
          return "По телефону";
        }
        return "";
      }
      set
      {
        if ((value == null) || (_model == null))
        {
          return;
        }
        _model.Config.BlockSti.Access = value == "По паролю" ? (byte)1 : (byte)0;
        _model.Config.BlockSti.IsDirty = true;
      }
    }

    /// <summary>
    /// Shows SlaveMode by casting the byte to SibirMasterTactic2 and taking its text. Returns an
    /// empty string when BlockRcd is absent, so the combo shows no selection.
    /// </summary>
    public string MasterTacticItemSelected
    {
      get
      {
        MirevelDeviceModel model = _model;
        if ((model != null) && (model.Config.BlockRcd != null))
        {
          return Attributes.ToText((SibirMasterTactic2)model.Config.BlockRcd.SlaveMode);
        }
        return "";
      }
      set
      {
        MirevelDeviceModel model = _model;
        if ((model == null) || (value == null))
        {
          return;
        }
        if (model.Config.BlockRcd != null)
        {
          // Each branch writes only when the byte actually changes, so re-selecting the current
          // item neither marks BlockRcd dirty nor reruns the model check. For example, SlaveMode 0
          // and choosing United stores 1, sets dirty, then calls CheckShlsTimeEntryAndPauseFlag.
          // Text matching neither value changes nothing.
          if (value == Attributes.ToText(SibirMasterTactic2.United))
          {
            if (model.Config.BlockRcd.SlaveMode != (byte)1)
            {
              model.Config.BlockRcd.SlaveMode = (byte)1;
              model.Config.BlockRcd.IsDirty = true;

              model.CheckShlsTimeEntryAndPauseFlag();
            }
          }
          else if (value == Attributes.ToText(SibirMasterTactic2.Independent))
          {
            if (model.Config.BlockRcd.SlaveMode != (byte)0)
            {
              model.Config.BlockRcd.SlaveMode = (byte)0;
              model.Config.BlockRcd.IsDirty = true;

              model.CheckShlsTimeEntryAndPauseFlag();
            }
          }
        }
      }
    }

    public string IdentItemSelected
    {
      get
      {
        MirevelDeviceModel model = _model;
        if ((model != null) && (model.Config.BlockRcd != null))
        {
          return Attributes.ToText(model.Config.BlockRcd.Ident);
        }
        return "";
      }
      set
      {
        MirevelDeviceModel model = _model;
        if ((model == null) || (value == null))
        {
          return;
        }
        if (model.Config.BlockRcd != null)
        {
          if (value == Attributes.ToText(IdentTyp.Touch))
          {
            model.Config.BlockRcd.Ident = IdentTyp.Touch;
          }
          else if (value == Attributes.ToText(IdentTyp.Switcher))
          {
            model.Config.BlockRcd.Ident = IdentTyp.Switcher;
          }
          // IsDirty is set for any non-null text once BlockRcd exists, whether or not the text
          // matched either IdentTyp value.
          model.Config.BlockRcd.IsDirty = true;
        }
      }
    }

    public string TimeOnValue
    {
      get
      {
        MirevelDeviceModel model = _model;
        if ((model != null) && (model.Config.BlockRcd != null))
        {
          return model.Config.BlockRcd.TimeOn.ToString();
        }
        return "";
      }
      set
      {
        MirevelDeviceModel model = _model;
        if ((model == null) || (value == null))
        {
          return;
        }
        if (model.Config.BlockRcd != null)
        {
          // The text is converted with ToUInt16Ex and compared first, so the check method runs
          // only when the number differs from the stored TimeOn.
          if (model.Config.BlockRcd.TimeOn != value.ToUInt16Ex())
          {
            model.Config.BlockRcd.TimeOn = value.ToUInt16Ex();
            model.Config.BlockRcd.IsDirty = true;

            model.CheckShlsTimeEntryAndPauseFlag();
          }
        }
      }
    }

    /// <summary>
    /// Stored on the model itself rather than in a config block, and this setter sets no IsDirty
    /// flag. Any nonzero TamperFlag reads as the yes item.
    /// </summary>
    public string Tamper_Flag
    {
      get
      {
        if (_model != null)
        {
          if (_model.TamperFlag != 0)
          {
            return "Да";
          }
          return "Нет";
        }
        return "";
      }
      set
      {
        if ((value == null) || (_model == null))
        {
          return;
        }
        _model.TamperFlag = value == "Да" ? (byte)1 : (byte)0;
      }
    }

    /// <summary>
    /// Depends on BlockSibTrack2; with that block absent the getter returns an empty string and the
    /// setter does nothing.
    /// </summary>
    public string Tow_Flag
    {
      get
      {
        if ((_model != null) && (_model.Config.BlockSibTrack2 != null))
        {
          if (_model.Config.BlockSibTrack2.Tow != 0)
          {
            return "Да";
          }
          return "Нет";
        }
        return "";
      }
      set
      {
        if ((value == null) || (_model == null) || (_model.Config.BlockSibTrack2 == null))
        {
          return;
        }
        _model.Config.BlockSibTrack2.Tow = value == "Да" ? (byte)1 : (byte)0;
        _model.Config.BlockSibTrack2.IsDirty = true;
      }
    }

    /// <summary>
    /// Every binding sets Source to this instance, so the controls work regardless of the
    /// DataContext they end up in. A combo's SelectedItem binding selects by equality with the
    /// getter's string, so each Items entry must be spelled exactly as the matching getter returns
    /// it, or the combo shows nothing selected.
    /// </summary>
    public StiExtraViewModel()
    {
      _stiExtraViewModelColl = new ObservableCollection<ConfgListItem>();

      TextBox textBox;

      var combo = new ComboBox();
      combo.Items.Add("Внутренняя");
      combo.Items.Add("Внешняя");
      combo.SetBinding(Selector.SelectedItemProperty, new Binding("Antenna") { Source = this });
      _listItem_comboBoxStiExtra_Antenna = new ConfgListItem("Антенна", "Тип", combo, "");

      textBox = new TextBox();
      textBox.SetBinding(TextBox.TextProperty, new Binding("Phone0") { Source = this });
      // Fifteen characters for a phone number.
      textBox.MaxLength = 15;
      _listItem_textBoxStiExtra_Phone0 = new ConfgListItem("Основная сеть", "Номер SIM карты", textBox, "");

      textBox = new TextBox();
      textBox.SetBinding(TextBox.TextProperty, new Binding("Phone1") { Source = this });
      textBox.MaxLength = 15;
      _listItem_textBoxStiExtra_Phone1 = new ConfgListItem("Резервная сеть", "Номер SIM карты", textBox, "");

      _textBoxStiExtra_Pin0 = new TextBox();
      _textBoxStiExtra_Pin0.SetBinding(TextBox.TextProperty, new Binding("Pin0") { Source = this });
      _textBoxStiExtra_Pin0.MaxLength = 4;
      _listItem_textBoxStiExtra_Pin0 = new ConfgListItem("Основная сеть", "PIN-код", _textBoxStiExtra_Pin0, "");

      textBox = new TextBox();
      textBox.SetBinding(TextBox.TextProperty, new Binding("Pin1") { Source = this });
      textBox.MaxLength = 4;
      _listItem_textBoxStiExtra_Pin1 = new ConfgListItem("Резервная сеть", "PIN-код", textBox, "");

      combo = new ComboBox();
      combo.Items.Add("По телефону");
      combo.Items.Add("По паролю");
      combo.SetBinding(Selector.SelectedItemProperty, new Binding("Access") { Source = this });
      _listItem_comboBoxStiExtra_Access = new ConfgListItem("Дополнительно", "Осуществлять доступ к контроллеру", combo, "");

      combo = new ComboBox();
      combo.Items.Add(Attributes.ToText(SibirMasterTactic2.Independent));
      combo.Items.Add(Attributes.ToText(SibirMasterTactic2.United));
      combo.SetBinding(Selector.SelectedItemProperty, new Binding("MasterTacticItemSelected") { Source = this });
      combo.ToolTip = "Параметр определяет взаимодействие терминала со штатной сигнализацией";
      _listItem_comboBoxStiExtra_DTMasterTactic = new ConfgListItem("Параметры охраны", "Режим охраны", combo, "");

      combo = new ComboBox();
      combo.Items.Add(Attributes.ToText(IdentTyp.Touch));
      combo.Items.Add(Attributes.ToText(IdentTyp.Switcher));
      combo.SetBinding(Selector.SelectedItemProperty, new Binding("IdentItemSelected") { Source = this });
      combo.ToolTip = "Параметр определяет способ идентификации пользователя";
      _listItem_comboBoxStiExtra_DTIdent = new ConfgListItem("Параметры охраны", "Идентификация", combo, "");

      textBox = new TextBox();
      textBox.SetBinding(TextBox.TextProperty, new Binding("TimeOnValue") { Source = this });
      // Five characters fit 65535, the largest value a UInt16 can hold.
      textBox.MaxLength = 5;
      _listItem_textBoxStiExtra_DTTimeOn = new ConfgListItem("Параметры охраны", "Время задержки на постановку/снятие, сек.", textBox, "");

      combo = new ComboBox();
      combo.Items.Add("Нет");
      combo.Items.Add("Да");
      combo.SetBinding(Selector.SelectedItemProperty, new Binding("Tamper_Flag") { Source = this });
      _listItem_comboBoxStiExtra_DTTamper = new ConfgListItem("Параметры охраны", "Контроль тампера", combo, "");

      combo = new ComboBox();
      combo.Items.Add("Нет");
      combo.Items.Add("Да");
      combo.SetBinding(Selector.SelectedItemProperty, new Binding("Tow_Flag") { Source = this });
      _listItem_comboBoxStiExtra_DTTow = new ConfgListItem("Параметры охраны", "Контроль буксировки", combo, "");

      // The three row objects below are only added to this collection in ApplyViewModel, two at a
      // time.
      _stiNetsViewModelColl = new ObservableCollection<StiNetsViewModel>();

      _modelNet1_1 = new StiNetsViewModel(0, 0);
      _modelNet1_2 = new StiNetsViewModel(0, 1);
      _modelNet2_1 = new StiNetsViewModel(1, 0);
    }

    public void ApplyViewModel(MirevelDeviceModel model)
    {
      // Both lists are emptied first, so switching models never leaves rows from the previous
      // device. With a null model they stay empty.
      _stiExtraViewModelColl.Clear();
      _stiNetsViewModelColl.Clear();

      _model = model;
      if (model != null)
      {
        // The antenna row appears only for the listed types. One type also needs hardware revision
        // 1 in BlockVersion.
        if ((_model.Typ == MirevelDeviceTyp.Mirag_GE_RX4_01) ||
          (_model.Typ == MirevelDeviceTyp.Mirag_GE_RX4_02) ||
          (_model.Typ == MirevelDeviceTyp.STEMAX_SX810) ||
          (_model.Typ == MirevelDeviceTyp.STEMAX_SX812) ||
          (_model.Typ == MirevelDeviceTyp.STEMAX_TX440) ||
          (_model.Typ == MirevelDeviceTyp.STEMAX_SX820) ||
          (_model.Typ == MirevelDeviceTyp.Mirag_S4) ||
          (_model.Typ == MirevelDeviceTyp.Mirag_T4_03) ||
          (_model.Typ == MirevelDeviceTyp.Mirag_T4_04) ||
          (_model.Typ == MirevelDeviceTyp.Mirag_GE_X8_01) ||
          (_model.Typ == MirevelDeviceTyp.Mirag_GE_iX_01) ||
          (_model.Typ == MirevelDeviceTyp.Mirag_iT_01) ||
          (_model.Typ == MirevelDeviceTyp.STEMAX_RX410) ||
          ((_model.Typ == MirevelDeviceTyp.STEMAX_SX410) && (_model.Config.BlockVersion.HwRev == 1)))
        {
          _stiExtraViewModelColl.Add(_listItem_comboBoxStiExtra_Antenna);
          // Raised after adding so the already-bound combo re-reads the getter against the new
          // model.
          OnPropertyChanged("Antenna");
        }

        // Both branches set the labels and the enabled state on every call because the list items
        // are shared across models. The else branch restores the defaults after a model of this
        // type was shown.
        if (_model.Typ == MirevelDeviceTyp.Mirag_DT_03)
        {
          _listItem_textBoxStiExtra_Pin0.Category = "SIM-чип";
          _listItem_textBoxStiExtra_Pin1.Category = "SIM-карта";
          _textBoxStiExtra_Pin0.IsEnabled = false;
        }
        else
        {
          _listItem_textBoxStiExtra_Pin0.Category = "Основная сеть";
          _listItem_textBoxStiExtra_Pin1.Category = "Резервная сеть";
          _textBoxStiExtra_Pin0.IsEnabled = true;
        }

        if (_model.Typ != MirevelDeviceTyp.Mirag_DT_03)
        {
          _stiExtraViewModelColl.Add(_listItem_textBoxStiExtra_Pin0);
          OnPropertyChanged("Pin0");
        }

        // The second PIN row is left out only for the two types tested here.
        if ((_model.Typ != MirevelDeviceTyp.Mirag_SD_02) && (_model.Typ != MirevelDeviceTyp.LiviSmartHub))
        {
          _stiExtraViewModelColl.Add(_listItem_textBoxStiExtra_Pin1);
          OnPropertyChanged("Pin1");
        }

        if ((_model.Typ == MirevelDeviceTyp.Mirag_AXR_01) ||
          (_model.Typ == MirevelDeviceTyp.Mirag_AX4_01))
        {
          _stiExtraViewModelColl.Add(_listItem_comboBoxStiExtra_Access);
          OnPropertyChanged("Access");
        }

        // The three guard rows share one condition, so they appear together or not at all.
        if ((_model.Typ == MirevelDeviceTyp.Mirag_DT_01) || 
          (_model.Typ == MirevelDeviceTyp.Mirag_DT_02) ||
          (_model.Typ == MirevelDeviceTyp.Mirag_DT_03))
        {
          _stiExtraViewModelColl.Add(_listItem_comboBoxStiExtra_DTMasterTactic);
          OnPropertyChanged("MasterTacticItemSelected");

          _stiExtraViewModelColl.Add(_listItem_comboBoxStiExtra_DTIdent);
          OnPropertyChanged("IdentItemSelected");

          _stiExtraViewModelColl.Add(_listItem_textBoxStiExtra_DTTimeOn);
          OnPropertyChanged("TimeOnValue");
        }

        if ((_model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (_model.Typ == MirevelDeviceTyp.Mirag_DT_03))
        {
          _stiExtraViewModelColl.Add(_listItem_comboBoxStiExtra_DTTamper);
          OnPropertyChanged("Tamper_Flag");
        }

        if ((_model.Typ == MirevelDeviceTyp.Mirag_DT_01) || 
          (_model.Typ == MirevelDeviceTyp.Mirag_DT_02) ||
          (_model.Typ == MirevelDeviceTyp.Mirag_DT_03))
        {
          // The tow row needs the SibTrack2 block to exist and to report tow support.
          if (_model.Config.BlockSibTrack2 != null)
          {
            if (_model.Config.BlockSibTrack2.IsTowSupported == true)
            {
              _stiExtraViewModelColl.Add(_listItem_comboBoxStiExtra_DTTow);
              OnPropertyChanged("Tow_Flag");
            }
          }
        }

        // The main row (modem 0, net 0) is always added first. The second row is either the second
        // modem's first net for one type or the first modem's second net for all others, so the
        // collection always holds exactly two rows.
        _modelNet1_1.ApplyViewModel(_model);
        _stiNetsViewModelColl.Add(_modelNet1_1);

        if (_model.Typ == MirevelDeviceTyp.Mirag_M8_10)
        {
          _modelNet2_1.ApplyViewModel(_model);
          _stiNetsViewModelColl.Add(_modelNet2_1);
        }
        else
        {
          _modelNet1_2.ApplyViewModel(_model);
          _stiNetsViewModelColl.Add(_modelNet1_2);
        }

        // Groups the list by each item's Category, so the relabelling above moves PIN rows between
        // groups. Clearing first keeps repeated calls from stacking duplicate group descriptions.
        ICollectionView view = CollectionViewSource.GetDefaultView(_stiExtraViewModelColl);
        if (view != null)
        {
          view.GroupDescriptions.Clear();
          view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
        }
      }
    }
  }

}
