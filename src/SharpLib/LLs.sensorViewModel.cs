/*
 * A row view model for one LLS sensor slot. It reads and writes LlsSensors[_index] and the
 * telemetry channel table straight on the model, and holds no copies of their values. Each slot
 * owns two LLS telemetry inputs: _index*2 for fuel level and _index*2+1 for temperature.
 * TelemItemSelected shows and sets which of the two, if any, holds a telemetry channel. Properties
 * return defaults until ApplyViewModel supplies a model, and that call raises change notifications
 * so a bound row reads the values again.
 */
using System;
using System.Collections.Generic;

namespace SharpLib
{
    public class LlsSensorViewModel : ModuleNotifyBase
    {
        #region Члены

        /// <summary>
        /// A 0-based slot index that is fixed at construction.
        /// </summary>
        int _index;

        MirevelDeviceModel _model;

        List<string> _telemItems;

        #endregion

        #region Свойства

        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// The 1-based number shown to the user, so slot 0 is shown as "1".
        /// </summary>
        public string No
        {
            get 
            {
                return(_index + 1).ToString();
            }
        }

        public string LlsAddr
        {
            get
            {
                if (_model == null || _model.Config.BlockSibLls == null) return "";
                return _model.Config.BlockSibLls.LlsSensors[_index].LlsAddr.ToString();
            }
            // The text is parsed as a decimal byte. The value is written and the block marked
            // dirty only when it differs from the stored address.
            set
            {
                if (value == null || _model == null || _model.Config.BlockSibLls == null) return;
                if (_model.Config.BlockSibLls.LlsSensors[_index].LlsAddr != value.ToByteEx(10))
                {
                    _model.Config.BlockSibLls.LlsSensors[_index].LlsAddr = value.ToByteEx(10);
                    _model.Config.BlockSibLls.IsDirty = true;
                }
            }
        }

        public List<string> TelemItems
        {
            get { return _telemItems; }
        }

        public string TelemItemSelected
        {
            // Fuel level wins when the even input has a channel. Otherwise the getter returns
            // temperature when the odd input has one, and otherwise None. For example, slot 2
            // checks inputs 4 and then 5.
            get
            {
                if (_model != null && _model.Config.BlockSibTelem2Channels != null)
                {
                    int index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Lls, (byte)(_index * 2));
                    if (index >= 0)
                        return TelemLlsType.FuelLevel.ToText();
                    index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Lls, (byte)(_index * 2 + 1));
                    if (index >= 0)
                        return TelemLlsType.Temperature.ToText();
                }
                return TelemLlsType.None.ToText();
            }
            set
            {
                // Both inputs of the slot are freed first, each channel and the filter at the same
                // index reset with Factory. After that at most one of the two holds a channel, and
                // choosing None simply leaves both free.
                if (value != null && _model != null && _model.Config.BlockSibTelem2Channels != null)
                {
                    int iChan = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Lls, (byte)(_index * 2));
                    if (iChan >= 0)
                    {
                        _model.Config.BlockSibTelem2Channels.TelemChannels[iChan].Factory();
                        _model.Config.BlockSibTelem2Channels.IsDirty = true;
                        if (_model.Config.BlockSibTelem2 != null)
                        {
                            _model.Config.BlockSibTelem2.Filter[iChan].Factory();
                            _model.Config.BlockSibTelem2.IsDirty = true;
                        }
                    }
                    iChan = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Lls, (byte)(_index * 2 + 1));
                    if (iChan >= 0)
                    {
                        _model.Config.BlockSibTelem2Channels.TelemChannels[iChan].Factory();
                        _model.Config.BlockSibTelem2Channels.IsDirty = true;
                        if (_model.Config.BlockSibTelem2 != null)
                        {
                            _model.Config.BlockSibTelem2.Filter[iChan].Factory();
                            _model.Config.BlockSibTelem2.IsDirty = true;
                        }
                    }

                    if (value == TelemLlsType.FuelLevel.ToText())
                    {
                        // A negative result from TelemetryChannelIndexSet means no channel could
                        // be assigned. The error is shown and the sensor is left with no telemetry
                        // channel, since both inputs were freed above.
                        iChan = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexSet((byte)BlockSibTelem2.InputGroup.Lls, (byte)(_index * 2));
                        if (iChan < 0)
                        {
                           WindowMessageBox.ShowError("Контроль телеметрии допускается максимум по 15 параметрам");
                           return;
                        }
                        _model.Config.BlockSibTelem2Channels.IsDirty = true;
                    }
                    else
                    if (value == TelemLlsType.Temperature.ToText())
                    {
                        iChan = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexSet((byte)BlockSibTelem2.InputGroup.Lls, (byte)(_index * 2 + 1));
                        if (iChan < 0)
                        {
                            WindowMessageBox.ShowError("Контроль телеметрии допускается максимум по 15 параметрам");
                            return;
                        }
                        _model.Config.BlockSibTelem2Channels.IsDirty = true;
                    }
                        
                }
            }
        }

        #endregion

        #region Конструкторы

        public LlsSensorViewModel(int idx)
        {
            // TelemItems holds the text of each TelemLlsType value, in the order Enum.GetValues
            // returns them.
            _telemItems = new List<string>();
            _index = idx;
            foreach (TelemLlsType value in Enum.GetValues(typeof(TelemLlsType)))
            {
                _telemItems.Add(value.ToText());
            }
        }

        #endregion

        #region Методы

        public void ApplyViewModel(MirevelDeviceModel model)
        {
            // With a null model the model is cleared but no notification is raised. A bound row
            // keeps its old values until the next non-null call.
            _model = model;
            if (model != null)
            {
                OnPropertyChanged("No");
                OnPropertyChanged("LlsAddr");
                OnPropertyChanged("TelemItems");
                OnPropertyChanged("TelemItemSelected");
            }
        }
        #endregion
    }
}
