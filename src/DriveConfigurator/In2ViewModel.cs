/*
 * Exposes one device input, picked by the index given at construction, to a WPF view. Each
 * property reads or writes the record Ins[_index] in the bound model's BlockIns, the telemetry
 * channel given to that input in BlockSibTelem2Channels, or the auto-retake flag in
 * BlockShls.Shls[_index], and every write marks the touched block dirty. ApplyViewModel must be
 * called to bind the model and fill the tactic lists; until then getters return fallback values
 * and setters do nothing. Inputs are split into two groups by device type, and the group decides
 * the displayed number, the telemetry group and whether analog options appear. Changing the tactic
 * raises change notifications so the view re-reads the dependent flags and values, and two of
 * those getters reset state the new tactic does not allow.
 */
using SharpLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
namespace DriveConfigurator
{
    /// <summary>
    /// C#
    /// ViewModel для модуля
    /// Входные команды
    /// </summary>
    public class In2ViewModel : ModuleNotifyBase
    {
        #region Свойства и методы
        /// <summary>
        /// Stays null until ApplyViewModel is called, and every getter and setter checks it before
        /// touching the configuration.
        /// </summary>
        MirevelDeviceModel _model; // Ссылка на модель для которой работает VM
        /// <summary>
        /// Fixed at construction. It is the position used in Ins, Shls and the tactic list array,
        /// and the input number passed to the telemetry lookups.
        /// </summary>
        int _index; // Номер в массиве
        /// <summary>
        /// Номер в массиве
        /// </summary>
        public int Index { get { return _index; } }
        /// <summary>
        /// Порядковый номер для вывода на экран
        /// </summary>
        public int Number
        {
            get
            {
                // Without a bound model the displayed number falls back to 1.
                if (_model == null)
                    return 1;
                // The first group holds 3 inputs on Mirag_DT_02 and Mirag_DT_03 and 5 on other
                // types, and numbering restarts at 1 in the second group. On DT_02, index 2 shows
                // 3, index 3 shows 3+1-3 = 1 and index 4 shows 2. On another type, index 5 shows
                // 1.
                int korp = (_model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (_model.Typ == MirevelDeviceTyp.Mirag_DT_03) ? 3 : 5; // Разделить входные
                if (_index + 1 <= korp)
                    return _index + 1;
                else
                    return _index + 1 - korp;
            }
        }
        /// <summary>
        /// Название извещателя. Аппаратно не заложено
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// One list per input slot, sized INS_COUNT, of which only the entry at _index is exposed.
        /// ApplyViewModel refills each entry in place, so a view bound to the collection sees the
        /// new items.
        /// </summary>
        private ObservableCollection<string>[] _tacticItems;
        /// <summary>
        /// Доступные для выбора типы
        /// </summary>
        public ObservableCollection<string> TacticItems
        {
            get
            {
                // Before ApplyViewModel has run, the returned collection is empty.
                return _tacticItems[_index];
            }
        }

        /// <summary>
        /// Выбранный тип
        /// </summary>
        public string TacticItemSelected
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    // The stored enum value is shown through its text attribute, so these strings
                    // must match the ones ApplyViewModel puts into TacticItems.
                    return SharpLib.Attributes.ToText(_model.Config.BlockIns.Ins[_index].InTactic);
                }
                return "";
            }
            set
            {
                if ((_model == null) || (value == null))
                {
                    return;
                }
                if (_model.Config.BlockIns != null)
                {
                    InputTactic val = InputTactic.None;
                    // The chosen text is matched back to a tactic by comparing it with each
                    // tactic's display text. Text that matches none of the listed tactics leaves
                    // val at None.
                    if (value == SharpLib.Attributes.ToText(InputTactic.Ignition)) val = InputTactic.Ignition;
                    else if (value == SharpLib.Attributes.ToText(InputTactic.Guard)) val = InputTactic.Guard;
                    else if (value == SharpLib.Attributes.ToText(InputTactic.PressButton)) val = InputTactic.PressButton;
                    else if (value == SharpLib.Attributes.ToText(InputTactic.StaffMode)) val = InputTactic.StaffMode;
                    else if (value == SharpLib.Attributes.ToText(InputTactic.Digital)) val = InputTactic.Digital;
                    else if (value == SharpLib.Attributes.ToText(InputTactic.Pulse)) val = InputTactic.Pulse;
                    else if (value == SharpLib.Attributes.ToText(InputTactic.Freq)) val = InputTactic.Freq;
                    else if (value == SharpLib.Attributes.ToText(InputTactic.Switcher)) val = InputTactic.Switcher;
                    else if (value == SharpLib.Attributes.ToText(InputTactic.Analog)) val = InputTactic.Analog;
                    // Nothing is written or announced when the tactic is unchanged, so reselecting
                    // the same item leaves the block clean.
                    if (_model.Config.BlockIns.Ins[_index].InTactic != val)
                    {
                        _model.Config.BlockIns.Ins[_index].InTactic = val;
                        _model.Config.BlockIns.IsDirty = true;
                        // The model's check runs, and for Ignition SetTacticIgnition(_index) is
                        // called, only after the new tactic has been stored in Ins[_index].
                        _model.CheckShlsTimeEntryAndPauseFlag();
                        if (val == InputTactic.Ignition)
                        {
                            _model.Config.BlockIns.SetTacticIgnition(_index);
                        }
                        // Every dependent property is announced again. When a bound view re-reads
                        // FlagTelemetryIsEnabled and FlagAutoRetakeIsEnabled, those getters clear
                        // the telemetry channel and the auto-retake flag that the new tactic no
                        // longer allows.
                        OnPropertyChanged("DurationItemSelected");
                        OnPropertyChanged("DurationIsEnabled");
                        OnPropertyChanged("FlagInvert");
                        OnPropertyChanged("FlagInvertIsEnabled");
                        OnPropertyChanged("FlagTelemetryIsEnabled");
                        OnPropertyChanged("FlagTelemetry");
                        OnPropertyChanged("FlagAutoRetakeIsEnabled");
                        OnPropertyChanged("FlagAutoRetake");
                        OnPropertyChanged("Coeff");
                        OnPropertyChanged("CoeffIsEnabled");
                        OnPropertyChanged("Level0");
                        OnPropertyChanged("Level1");
                        OnPropertyChanged("LevelIsEnabled");
                        OnPropertyChanged("RangeItemSelected");
                        OnPropertyChanged("RangeIsEnabled");
                        OnPropertyChanged("AnalogVisibility");
                    }
                }
            }
        }


        /// <summary>
        /// Each instance builds its own copy in the constructor, taking every InputDuration2 value
        /// in declaration order.
        /// </summary>
        private List<string> _durationItems;
        /// <summary>
        /// Доступные для выбора длительности фильтрации
        /// </summary>
        public List<string> DurationItems
        {
            get
            {
                return _durationItems;
            }
        }
        /// <summary>
        /// Выбранная длительность
        /// </summary>
        public string DurationItemSelected
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    // InTime holds the numeric value of an InputDuration2 member, so it is cast
                    // back to that enum to show its text.
                    return SharpLib.Attributes.ToText((InputDuration2)_model.Config.BlockIns.Ins[_index].InTime);
                }
                return null;
            }
            set
            {
                if ((_model == null) || (value == null))
                {
                    return;
                }
                if (_model.Config.BlockIns != null)
                {
                    // Scans every defined duration for one whose text equals the chosen item. When
                    // nothing matches, InTime and the dirty flag are left untouched.
                    foreach (InputDuration2 i in Enum.GetValues(typeof(InputDuration2)))
                    {
                        if (value == SharpLib.Attributes.ToText(i))
                        {
                            _model.Config.BlockIns.Ins[_index].InTime = (ushort)i;
                            _model.Config.BlockIns.IsDirty = true;
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Включен ли выбор длительности
        /// </summary>
        public bool DurationIsEnabled
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    InputTactic val = _model.Config.BlockIns.Ins[_index].InTactic;
                    // Analog, None and Freq disable the duration choice. Every other tactic
                    // enables it, and so does a missing model or block.
                    if ((val == InputTactic.Analog) || (val == InputTactic.None) || (val == InputTactic.Freq))
                        return false;
                    else
                        return true;
                }
                return true;
            }
        }

        /// <summary>
        /// Флаг прямой/инвертированный
        /// </summary>
        public bool FlagInvert
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                    return _model.Config.BlockIns.Ins[_index].InInvert != 0;
                else
                    return false;
            }
            set
            {
                if (_model == null)
                {
                    return;
                }
                if (_model.Config.BlockIns != null)
                {
                    // Stored as byte 1 or 0, while the getter treats any non-zero byte as
                    // inverted.
                    _model.Config.BlockIns.Ins[_index].InInvert = value ? (byte)1 : (byte)0;
                    _model.Config.BlockIns.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Доступен ли флаг прямой/инверсный
        /// </summary>
        public bool FlagInvertIsEnabled
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    InputTactic val = _model.Config.BlockIns.Ins[_index].InTactic;
                    // None, Analog, Freq and Pulse disable the invert flag. Pulse is excluded here
                    // even though DurationIsEnabled allows it.
                    if ((val == InputTactic.None) || (val == InputTactic.Analog) || (val == InputTactic.Freq) || (val == InputTactic.Pulse))
                        return false;
                    else
                        return true;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Признак включения телеметрии
        /// </summary>
        public bool FlagTelemetry
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockSibTelem2Channels != null))
                {
                    // Inputs with _index above kor are looked up in group Ins2 and the rest in
                    // Ins1. With kor = 2 on DT_02/DT_03, index 3 is the first Ins2 input, matching
                    // the split used by Number. The raw _index is passed in both cases.
                    int kor = (_model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (_model.Typ == MirevelDeviceTyp.Mirag_DT_03) ? 2 : 4;
                    int index;
                    if (_index > kor)
                        index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Ins2, (byte)_index);
                    else
                        index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Ins1, (byte)_index);
                    // A non-negative result is the slot of the telemetry channel given to this
                    // input, so the flag reads as set exactly when such a slot exists.
                    return index >= 0;
                }
                else
                    return false;

            }
            // The setter raises no change notification itself.
            set
            {
                if ((_model != null) && (_model.Config.BlockSibTelem2Channels != null))
                {
                    int index;
                    // Enabling asks the channel block to allot a slot for this input and group. A
                    // negative result means no slot was free, so the error message is shown and
                    // nothing is marked dirty.
                    if (value)
                    {
                        int kor = (_model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (_model.Typ == MirevelDeviceTyp.Mirag_DT_03) ? 2 : 4;
                        if (_index > kor)
                            index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexSet((byte)BlockSibTelem2.InputGroup.Ins2, (byte)_index);
                        else
                            index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexSet((byte)BlockSibTelem2.InputGroup.Ins1, (byte)_index);
                        if (index < 0)
                        {
                            WindowMessageBox.ShowError("Контроль телеметрии допускается максимум по 15 параметрам");
                            return;
                        }
                        _model.Config.BlockSibTelem2Channels.IsDirty = true;
                    }
                    else
                    {
                        // Disabling looks up the existing slot with the same group split. If the
                        // input has no slot, nothing changes.
                        int kor = (_model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (_model.Typ == MirevelDeviceTyp.Mirag_DT_03) ? 2 : 4;
                        if (_index > kor)
                            index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Ins2, (byte)_index);
                        else
                            index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Ins1, (byte)_index);
                        if (index >= 0)
                        {
                            // The same slot index addresses the channel, its filter in
                            // BlockSibTelem2 and its event filter in BlockSibTelemEvents, so all
                            // three return to factory values together. The last two are reset only
                            // when their blocks exist.
                            _model.Config.BlockSibTelem2Channels.TelemChannels[index].Factory();
                            _model.Config.BlockSibTelem2Channels.IsDirty = true;
                            if (_model.Config.BlockSibTelem2 != null)
                            {
                                _model.Config.BlockSibTelem2.Filter[index].Factory();
                                _model.Config.BlockSibTelem2.IsDirty = true;
                            }
                            if (_model.Config.BlockSibTelemEvents != null)
                            {
                                _model.Config.BlockSibTelemEvents.FilterEvents[index].Factory();
                                _model.Config.BlockSibTelemEvents.IsDirty = true;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Признак доступности телеметрии
        /// </summary>
        public bool FlagTelemetryIsEnabled
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    InputTactic val = _model.Config.BlockIns.Ins[_index].InTactic;
                    // Telemetry can be chosen only for Digital, Analog, Freq and Pulse, and for
                    // these tactics the getter has no side effects.
                    if ((val == InputTactic.Digital) || (val == InputTactic.Analog) || (val == InputTactic.Freq) || (val == InputTactic.Pulse))
                    {
                        return true;
                    }
                    else
                    {
                        // For any other tactic this getter resets the input's telemetry channel
                        // and filter to factory values and marks both blocks changed.
                        if (_model.Config.BlockSibTelem2Channels != null)
                        {
                            int kor = (_model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (_model.Typ == MirevelDeviceTyp.Mirag_DT_03) ? 2 : 4;
                            int index;
                            if (_index > kor)
                                index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Ins2, (byte)_index);
                            else
                                index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Ins1, (byte)_index);
                            if (index >= 0)
                            {
                                _model.Config.BlockSibTelem2Channels.TelemChannels[index].Factory();
                                _model.Config.BlockSibTelem2Channels.IsDirty = true;
                                if (_model.Config.BlockSibTelem2 != null)
                                {
                                    _model.Config.BlockSibTelem2.Filter[index].Factory();
                                    _model.Config.BlockSibTelem2.IsDirty = true;
                                }
                            }
                        }
                    }
                }
                // Reached both for a disallowed tactic and when the model or block is missing. So
                // a missing model disables this check box, whereas DurationIsEnabled returns true
                // in that case.
                return false;
            }
        }

        /// <summary>
        /// Признак автоперевзятия
        /// </summary>
        public bool FlagAutoRetake
        {
            get
            {
                // Auto-retake is stored per input in BlockShls, at the same index as the input
                // record.
                if ((_model != null) && (_model.Config.BlockShls != null))
                    return _model.Config.BlockShls.Shls[_index].Auto;
                else
                    return false;
            }
            set
            {
                if ((_model != null) && (_model.Config.BlockShls != null))
                {
                    // The value is compared first so that an unchanged value does not mark
                    // BlockShls dirty.
                    if (value != _model.Config.BlockShls.Shls[_index].Auto)
                    {
                        _model.Config.BlockShls.Shls[_index].Auto = value;
                        _model.Config.BlockShls.IsDirty = true;
                    }
                }
            }
        }
        /// <summary>
        /// Признак доступности автовзятия
        /// </summary>
        public bool FlagAutoRetakeIsEnabled
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    // Only Guard allows auto-retake.
                    if (_model.Config.BlockIns.Ins[_index].InTactic == InputTactic.Guard)
                        return true;
                    else
                    {
                        if ((_model.Config.BlockShls != null) && _model.Config.BlockShls.Shls[_index].Auto)
                        {
                            // For any other tactic the getter clears Auto and marks the block changed.
                            _model.Config.BlockShls.Shls[_index].Auto = false;
                            _model.Config.BlockShls.IsDirty = true;
                        }
                    }
                }
                // Every other path, including a missing model, reports disabled.
                return false;
            }
        }

        /// <summary>
        /// Коэффициент для датчика
        /// </summary>
        public string Coeff
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    return _model.Config.BlockIns.Ins[_index].InFactor.ToString();
                }
                return "";
            }
            set
            {
                if (_model == null)
                {
                    return;
                }
                if ((_model.Config.BlockIns != null) && (value != null))
                {
                    // The text is converted with the SharpLib extension, and a result below 1 is
                    // raised to 1, so the stored factor is never under 1. For example, text that
                    // converts to 0 stores 1, and text that converts to 25 stores 25.
                    uint val = value.ToUInt32Ex(10);
                    if (val < 1)
                        val = 1;
                    _model.Config.BlockIns.Ins[_index].InFactor = val;
                    _model.Config.BlockIns.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Доступен ли вод коэффициента
        /// </summary>
        public bool CoeffIsEnabled
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    InputTactic val = _model.Config.BlockIns.Ins[_index].InTactic;
                    // Only Analog, Freq and Pulse use a coefficient. Without a model or block the
                    // field is disabled.
                    if ((val == InputTactic.Analog) || (val == InputTactic.Freq) || (val == InputTactic.Pulse))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Уровень срабатывания 0
        /// </summary>
        public string Level0
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    return _model.Config.BlockIns.Ins[_index].InValue_0.ToString();
                }
                return "";
            }
            set
            {
                if (_model == null)
                {
                    return;
                }
                if ((_model.Config.BlockIns != null) && (value != null))
                {
                    // The text is converted with the SharpLib extension and stored as it comes,
                    // with no range check.
                    float val = value.ToFloatEx();
                    _model.Config.BlockIns.Ins[_index].InValue_0 = val;
                    _model.Config.BlockIns.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Уровень срабатывания 1
        /// </summary>
        public string Level1
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    return _model.Config.BlockIns.Ins[_index].InValue_1.ToString();
                }
                return "";
            }
            set
            {
                if (_model == null)
                {
                    return;
                }
                if ((_model.Config.BlockIns != null) && (value != null))
                {
                    // Uses the same conversion as Level0 but writes to InValue_1.
                    float val = value.ToFloatEx(); ;
                    _model.Config.BlockIns.Ins[_index].InValue_1 = val;
                    _model.Config.BlockIns.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Доступен ли выбор уровней
        /// </summary>
        public bool LevelIsEnabled
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    InputTactic val = _model.Config.BlockIns.Ins[_index].InTactic;
                    // Levels apply to Digital, Guard and Ignition, and only on second-group
                    // inputs, the same ones for which AnalogVisibility is Visible. On DT_02 (kor =
                    // 2), a Digital input at index 3 enables levels, while the same tactic at
                    // index 2 does not.
                    int kor = (_model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (_model.Typ == MirevelDeviceTyp.Mirag_DT_03) ? 2 : 4;
                    if ((val == InputTactic.Digital) || (val == InputTactic.Guard) || (val == InputTactic.Ignition))
                    {
                        if (_index > kor)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Built in the constructor with the two range labels. The getter and setter of
        /// RangeItemSelected compare against these exact strings.
        /// </summary>
        private List<string> _rangeItems;
        /// <summary>
        /// Доступные для выбора диапазоны
        /// </summary>
        public List<string> RangeItems
        {
            get
            {
                return _rangeItems;
            }
        }
        /// <summary>
        /// Выбранный диапазон
        /// </summary>
        public string RangeItemSelected
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    string val = "5 B";
                    // Any non-zero InRange reads as the second label.
                    if (_model.Config.BlockIns.Ins[_index].InRange != 0)
                        val = "28 В";
                    return val;
                }
                return null;
            }
            set
            {
                if ((_model == null) || (value == null))
                {
                    return;
                }
                if (_model.Config.BlockIns != null)
                {
                    // Only an exact match with the first label stores 0; any other non-null text
                    // stores 1.
                    if (value == "5 B")
                        _model.Config.BlockIns.Ins[_index].InRange = 0;
                    else
                        _model.Config.BlockIns.Ins[_index].InRange = 1;
                    _model.Config.BlockIns.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Доступен ли выбор диапазона
        /// </summary>
        public bool RangeIsEnabled
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockIns != null))
                {
                    // The range choice applies only to the Analog tactic.
                    if (_model.Config.BlockIns.Ins[_index].InTactic == InputTactic.Analog)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Видимость аналогового входа
        /// </summary>
        public System.Windows.Visibility AnalogVisibility
        {
            get
            {
                if (_model != null)
                {
                    int kor = (_model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (_model.Typ == MirevelDeviceTyp.Mirag_DT_03) ? 2 : 4;
                    // Visibility depends on the input group alone, not on the tactic. With kor = 4
                    // on other device types, indices 5 and up are visible.
                    if (_index > kor)
                        return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Создание
        /// </summary>
        public In2ViewModel(int index)
        {
            _index = index;
            // All INS_COUNT lists are created empty here and stay empty until ApplyViewModel runs,
            // and only the one at index is ever exposed.
            _tacticItems = new ObservableCollection<string>[DeviceBlockIns.INS_COUNT];
            for (int i = 0; i < DeviceBlockIns.INS_COUNT; i++)
            {
                _tacticItems[i] = new ObservableCollection<string>();
            }
            _durationItems = new List<string>();
            // Duration labels come from every InputDuration2 value in declaration order.
            foreach (InputDuration2 i in Enum.GetValues(typeof(InputDuration2)))
            {
                _durationItems.Add(SharpLib.Attributes.ToText(i));
            }
            _rangeItems = new List<string>();
            _rangeItems.Add("5 B");
            _rangeItems.Add("28 В");
        }
        /// <summary>
        /// Обновить комбо-списки
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            // The model is stored even when null, which turns every getter back to its fallback
            // value. In that case the tactic lists keep their old items.
            this._model = model;
            if (model != null)
            {
                for (int i = 0; i < DeviceBlockIns.INS_COUNT; i++)
                {
                    // Lists are cleared and refilled in place rather than replaced, so a view
                    // already bound to TacticItems sees the new items.
                    _tacticItems[i].Clear();
                    // The slot at index 1 offers only None and Freq.
                    if (i == 1)
                    {
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.None));
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.Freq));
                    }
                    else
                    {
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.None));
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.Ignition));
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.Guard));
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.PressButton));
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.StaffMode));
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.Digital));
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.Pulse));
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.Freq));
                        _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.Switcher));
                        // Analog is offered only to second-group inputs, using the same kor split
                        // as the other properties.
                        int kor = (model.Typ == MirevelDeviceTyp.Mirag_DT_02) || (model.Typ == MirevelDeviceTyp.Mirag_DT_03) ? 2 : 4; // Разделить входные
                        if (i > kor)
                            _tacticItems[i].Add(SharpLib.Attributes.ToText(InputTactic.Analog));
                    }
                }
            }

        }

        #endregion
    }
}
