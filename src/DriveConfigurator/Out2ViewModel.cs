/*
 * Exposes one device output, picked by the index given at construction, to a WPF view. It reads
 * and writes the record Outputs[_index] of the bound model's BlockOutputs and marks that block
 * dirty on each write. The tactic list is fixed at construction, while the regime and reaction
 * lists depend on the current tactic and are rebuilt by CombosRefill, both when ApplyViewModel
 * binds a model and after each tactic change. Besides refilling lists, CombosRefill brings the
 * stored regime and reactions into line with what the tactic allows, then announces the affected
 * properties so the view reselects. The visibility properties hide the reaction tabs and the
 * control button according to the tactic.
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
    /// Выходные команды
    /// </summary>
    public class Out2ViewModel : ModuleNotifyBase
    {
        #region Свойства и методы
        /// <summary>
        /// Null until ApplyViewModel runs; until then getters return fallbacks and setters do
        /// nothing.
        /// </summary>
        MirevelDeviceModel _model;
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
                // Outputs are numbered straight from 1, with none of the group split that
                // In2ViewModel applies.
                return _index + 1;
            }
        }

        /// <summary>
        /// One list per output slot, sized OUTPUTS_COUNT, each holding the same six tactics. Only
        /// the entry at _index is exposed.
        /// </summary>
        private List<string>[] _tacticItems;
        /// <summary>
        /// Доступные для выбора типы
        /// </summary>
        public List<string> TacticItems
        {
            get
            {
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
                if ((_model != null) && (_model.Config.BlockOutputs != null))
                {
                    return SharpLib.Attributes.ToText(_model.Config.BlockOutputs.Outputs[_index].Tactic);
                }
                return "";
            }
            set
            {
                if ((_model == null) || (value == null))
                {
                    return;
                }
                if (_model.Config.BlockOutputs != null)
                {
                    OutputTactic val = OutputTactic.Unknow;
                    // The chosen text is matched back to a tactic by its display text. Anything
                    // else leaves val at Unknow, which the check below rejects.
                    if (value == SharpLib.Attributes.ToText(OutputTactic.SibirSiren)) val = OutputTactic.SibirSiren;
                    else if (value == SharpLib.Attributes.ToText(OutputTactic.SibirIgnition)) val = OutputTactic.SibirIgnition;
                    else if (value == SharpLib.Attributes.ToText(OutputTactic.SibirPump)) val = OutputTactic.SibirPump;
                    else if (value == SharpLib.Attributes.ToText(OutputTactic.SibirDoors)) val = OutputTactic.SibirDoors;
                    else if (value == SharpLib.Attributes.ToText(OutputTactic.SibirMode)) val = OutputTactic.SibirMode;
                    else if (value == SharpLib.Attributes.ToText(OutputTactic.Remote)) val = OutputTactic.Remote;
                    // The record is written only on a real change to a known tactic, so a stray or
                    // repeated selection leaves both the record and the dirty flag alone.
                    if ((_model.Config.BlockOutputs.Outputs[_index].Tactic != val) && (val != OutputTactic.Unknow))
                    {
                        _model.Config.BlockOutputs.Outputs[_index].Tactic = val;
                        _model.Config.BlockOutputs.IsDirty = true;
                        // The refill must come after the store, because CombosRefill reads the new
                        // Tactic to choose the lists and to coerce DelaySec and the reactions.
                        CombosRefill();
                        // The control button depends on the tactic but is not among the properties
                        // CombosRefill announces, so it is announced here.
                        OnPropertyChanged("IsControlBtnVisible");
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt by CombosRefill, which clears it rather than replacing it, so the bound combo
        /// keeps the same collection.
        /// </summary>
        private ObservableCollection<string> _regimeItems;
        /// <summary>
        /// Доступные для выбора длительности
        /// </summary>
        public ObservableCollection<string> RegimeItems
        {
            get
            {
                return _regimeItems;
            }
        }
        /// <summary>
        /// Выбранный тип
        /// </summary>
        public string RegimeItemSelected
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockOutputs != null))
                {
                    // DelaySec is cast to OutputRegime and shown by its text. If that text equals
                    // no defined regime's text, the empty string is returned and the combo shows
                    // no selection.
                    string val = SharpLib.Attributes.ToText((OutputRegime)_model.Config.BlockOutputs.Outputs[_index].DelaySec);
                    bool bFind = false;
                    foreach (OutputRegime i in Enum.GetValues(typeof(OutputRegime)))
                    {
                        if (val == SharpLib.Attributes.ToText(i))
                        {
                            bFind = true;
                            break;
                        }
                    }
                    if (!bFind)
                    {
                        return "";
                    }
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
                if (_model.Config.BlockOutputs != null)
                {
                    // Stores the numeric value of the regime whose text matches. Unmatched text
                    // changes nothing and leaves the block clean.
                    foreach (OutputRegime i in Enum.GetValues(typeof(OutputRegime)))
                    {
                        if (value == SharpLib.Attributes.ToText(i))
                        {
                            _model.Config.BlockOutputs.Outputs[_index].DelaySec = (uint)i;
                            _model.Config.BlockOutputs.IsDirty = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Флаг прямой/инвертированный
        /// </summary>
        public bool FlagInvert
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockOutputs != null))
                    return _model.Config.BlockOutputs.Outputs[_index].Invert != 0;
                else
                    return false;
            }
            set
            {
                if (_model == null)
                {
                    return;
                }
                if (_model.Config.BlockOutputs != null)
                {
                    // Stored as byte 1 or 0, while any non-zero byte reads as inverted.
                    _model.Config.BlockOutputs.Outputs[_index].Invert = value ? (byte)1 : (byte)0;
                    _model.Config.BlockOutputs.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// One list feeds both reaction combos, so the alarm and KTC choices offer the same
        /// options.
        /// </summary>
        private ObservableCollection<string> _reactItems;
        /// <summary>
        /// Доступные для выбора действий
        /// </summary>
        public ObservableCollection<string> ReactItems
        {
            get
            {
                return _reactItems;
            }
        }
        /// <summary>
        /// Выбранный тип
        /// </summary>
        public string ReactAlarmItemSelected
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockOutputs != null))
                {
                    return SharpLib.Attributes.ToText(_model.Config.BlockOutputs.Outputs[_index].ReactionShl);
                }
                return null;
            }
            set
            {
                if ((_model == null) || (value == null))
                {
                    return;
                }
                if (_model.Config.BlockOutputs != null)
                {
                    // The text is matched against the three reaction labels. Text matching none of
                    // them leaves ReactionShl as it was.
                    if (value == SharpLib.Attributes.ToText(OutputReaction.No))
                    {
                        _model.Config.BlockOutputs.Outputs[_index].ReactionShl = OutputReaction.No;
                    }
                    else if (value == SharpLib.Attributes.ToText(OutputReaction.Imitate))
                    {
                        _model.Config.BlockOutputs.Outputs[_index].ReactionShl = OutputReaction.Imitate;
                    }
                    else if (value == SharpLib.Attributes.ToText(OutputReaction.Act))
                    {
                        _model.Config.BlockOutputs.Outputs[_index].ReactionShl = OutputReaction.Act;
                    }
                    _model.Config.BlockOutputs.IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Выбранный тип
        /// </summary>
        public string ReactKTCItemSelected
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockOutputs != null))
                {
                    return SharpLib.Attributes.ToText(_model.Config.BlockOutputs.Outputs[_index].ReactionBtn);
                }
                return null;
            }
            set
            {
                if ((_model == null) || (value == null))
                {
                    return;
                }
                if (_model.Config.BlockOutputs != null)
                {
                    // Uses the same matching as ReactAlarmItemSelected, applied to ReactionBtn.
                    if (value == SharpLib.Attributes.ToText(OutputReaction.No))
                    {
                        _model.Config.BlockOutputs.Outputs[_index].ReactionBtn = OutputReaction.No;
                    }
                    else if (value == SharpLib.Attributes.ToText(OutputReaction.Imitate))
                    {
                        _model.Config.BlockOutputs.Outputs[_index].ReactionBtn = OutputReaction.Imitate;
                    }
                    else if (value == SharpLib.Attributes.ToText(OutputReaction.Act))
                    {
                        _model.Config.BlockOutputs.Outputs[_index].ReactionBtn = OutputReaction.Act;
                    }
                    _model.Config.BlockOutputs.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Видимость вкладки
        /// </summary>
        public System.Windows.Visibility ReactAlarmVisibility
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockOutputs != null))
                {
                    OutputTactic val = _model.Config.BlockOutputs.Outputs[_index].Tactic;
                    // The alarm reaction tab is hidden for SibirMode, Remote and SibirDoors, and
                    // shown when there is no model or block.
                    if ((val == OutputTactic.SibirMode) || (val == OutputTactic.Remote) || (val == OutputTactic.SibirDoors))
                        return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Видимость вкладки
        /// </summary>
        public System.Windows.Visibility ReactKTCVisibility
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockOutputs != null))
                {
                    OutputTactic val = _model.Config.BlockOutputs.Outputs[_index].Tactic;
                    // The KTC tab is hidden only for SibirMode and Remote, so SibirDoors keeps
                    // this tab while losing the alarm tab.
                    if ((val == OutputTactic.SibirMode) || (val == OutputTactic.Remote))
                        return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Видимость кнопки управления
        /// </summary>
        public System.Windows.Visibility IsControlBtnVisible
        {
            get
            {
                if ((_model != null) && (_model.Config.BlockOutputs != null))
                {
                    OutputTactic val = _model.Config.BlockOutputs.Outputs[_index].Tactic;
                    // Only Remote shows the control button. Without a model or block it stays
                    // collapsed, whereas the reaction tabs are shown in that case.
                    if (val != OutputTactic.Remote)
                        return System.Windows.Visibility.Collapsed;
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Создание
        /// </summary>
        public Out2ViewModel(int index)
        {
            _index = index;
            // Tactic lists are complete here and never change afterwards. The regime and reaction
            // lists start empty and stay empty until CombosRefill runs.
            _tacticItems = new List<string>[DeviceBlockOutputs.OUTPUTS_COUNT];
            for (int i = 0; i < DeviceBlockOutputs.OUTPUTS_COUNT; i++)
            {
                _tacticItems[i] = new List<string>();
                _tacticItems[i].Add(SharpLib.Attributes.ToText(OutputTactic.SibirSiren));
                _tacticItems[i].Add(SharpLib.Attributes.ToText(OutputTactic.SibirIgnition));
                _tacticItems[i].Add(SharpLib.Attributes.ToText(OutputTactic.SibirPump));
                _tacticItems[i].Add(SharpLib.Attributes.ToText(OutputTactic.SibirDoors));
                _tacticItems[i].Add(SharpLib.Attributes.ToText(OutputTactic.SibirMode));
                _tacticItems[i].Add(SharpLib.Attributes.ToText(OutputTactic.Remote));
            }
            _regimeItems = new ObservableCollection<string>();
            _reactItems = new ObservableCollection<string>();
        }
        /// <summary>
        /// Обновить комбо-списки
        /// </summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            this._model = model;
            // The refill runs even for a null model, which leaves both dynamic lists empty.
            CombosRefill();
        }

        /// <summary>
        /// Rebuilds the reaction and regime lists from the current tactic, rewrites stored values
        /// that the new lists cannot show, and finally announces the dependent properties.
        /// </summary>
        private void CombosRefill()
        {
            _reactItems.Clear();
            if (_model != null)
            {
                // No and Act are offered whenever a model is bound.
                _reactItems.Add(SharpLib.Attributes.ToText(OutputReaction.No));
                _reactItems.Add(SharpLib.Attributes.ToText(OutputReaction.Act));
                if (_model.Config.BlockOutputs != null)
                {
                    OutputTactic val = _model.Config.BlockOutputs.Outputs[_index].Tactic;
                    // Imitate is offered only for SibirIgnition and SibirPump. For any other
                    // tactic, a stored Imitate in either reaction is reset to No, so neither combo
                    // holds a value missing from the list.
                    if ((val == OutputTactic.SibirIgnition) || (val == OutputTactic.SibirPump))
                    {
                        _reactItems.Add(SharpLib.Attributes.ToText(OutputReaction.Imitate));
                    }
                    else
                    {
                        if (_model.Config.BlockOutputs.Outputs[_index].ReactionShl == OutputReaction.Imitate)
                        {
                            _model.Config.BlockOutputs.Outputs[_index].ReactionShl = OutputReaction.No;
                            _model.Config.BlockOutputs.IsDirty = true;
                        }
                        if (_model.Config.BlockOutputs.Outputs[_index].ReactionBtn == OutputReaction.Imitate)
                        {
                            _model.Config.BlockOutputs.Outputs[_index].ReactionBtn = OutputReaction.No;
                            _model.Config.BlockOutputs.IsDirty = true;
                        }
                    }
                }
            }
            // The regime list is rebuilt separately. For a tactic not handled below, such as
            // Unknow, it stays empty.
            _regimeItems.Clear();
            if ((_model != null) && (_model.Config.BlockOutputs != null))
            {
                OutputTactic val = _model.Config.BlockOutputs.Outputs[_index].Tactic;
                // Siren offers both regimes and keeps the stored DelaySec as it is.
                if (val == OutputTactic.SibirSiren)
                {
                    _regimeItems.Add(SharpLib.Attributes.ToText(OutputRegime.Forever));
                    _regimeItems.Add(SharpLib.Attributes.ToText(OutputRegime.Pulse_05_05));
                }
                else if ((val == OutputTactic.SibirIgnition) || (val == OutputTactic.SibirPump) || (val == OutputTactic.SibirDoors) || (val == OutputTactic.Remote))
                {
                    // These tactics offer only the Forever label and force DelaySec to
                    // uint.MaxValue. The value is written, and the block marked dirty, only when
                    // it differs.
                    _regimeItems.Add(SharpLib.Attributes.ToText(OutputRegime.Forever));
                    if (_model.Config.BlockOutputs.Outputs[_index].DelaySec != uint.MaxValue)
                    {
                        _model.Config.BlockOutputs.Outputs[_index].DelaySec = uint.MaxValue;
                        _model.Config.BlockOutputs.IsDirty = true;
                    }
                }
                else if (val == OutputTactic.SibirMode)
                {
                    // SibirMode offers only the pulse regime and forces DelaySec to that regime's
                    // numeric value.
                    _regimeItems.Add(SharpLib.Attributes.ToText(OutputRegime.Pulse_05_05));
                    if (_model.Config.BlockOutputs.Outputs[_index].DelaySec != (uint)OutputRegime.Pulse_05_05)
                    {
                        _model.Config.BlockOutputs.Outputs[_index].DelaySec = (uint)OutputRegime.Pulse_05_05;
                        _model.Config.BlockOutputs.IsDirty = true;
                    }
                }
            }
            // These are announced after both lists are rebuilt so the combos reselect against the
            // new items. The setters return early on null, so a null selection reported while a
            // list is being cleared does not touch the model.
            OnPropertyChanged("ReactAlarmItemSelected");
            OnPropertyChanged("ReactKTCItemSelected");
            OnPropertyChanged("ReactAlarmVisibility");
            OnPropertyChanged("ReactKTCVisibility");
            OnPropertyChanged("RegimeItemSelected");
        }
        #endregion
    }
}
