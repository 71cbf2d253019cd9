/*
 * Row view model for one sensor slot. It reads the ROM id and the telemetry flag live from the
 * device model's config blocks each time, without caching them. The slot index is fixed at
 * construction; ApplyViewModel attaches a model and raises change notifications so bound rows
 * re-read every property. Setting FlagTelemetry assigns or frees the Ds18 telemetry channel for
 * the slot.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
    public class DsSensorViewModel : ModuleNotifyBase
    {
        #region Private DATA
        private int _index;
        private MirevelDeviceModel _model;
        #endregion Private DATA

        #region Public ACCESSOR
        public int Index
        {
            get { return _index; }
        }
        public string No
        {
            // One-based display number: Index 0 shows "1".
            get { return (_index + 1).ToString(); }
        }
        public UInt64 Id
        {
            get
            {
                // Returns 0 without a model or ROM block, the same value that marks a free slot.
                if (_model == null || _model.Config.BlockDallas == null)
                {
                    return 0;
                }
                return _model.Config.BlockDallas.Roms[_index].Value64;
            }
        }
        public bool FlagTelemetry
        {
            get
            {
                if (_model == null || _model.Config.BlockSibTelem2Channels == null)
                {
                    return false;
                }
                // A negative channel index means no telemetry channel is bound to this slot, so
                // the flag reads false.
                int idx = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Ds18, (byte)_index);
                return idx >= 0;
            }
            set
            {
                if (_model != null && _model.Config.BlockSibTelem2Channels != null)
                {
                    if(value == true)
                    {
                        // A negative result means no channel could be assigned; the config is then
                        // left unmarked.
                        if(_model.Config.BlockSibTelem2Channels.TelemetryChannelIndexSet((byte)BlockSibTelem2.InputGroup.Ds18, (byte)_index) < 0)
                        {
                            WindowMessageBox.ShowError("Контроль телеметрии допускается максимум по 15 параметрам");
                        }
                        else
                        {
                            _model.Config.BlockSibTelem2Channels.IsDirty = true;
                        }
                    }
                    else
                    {
                        // Clearing the flag resets the bound channel and the filter entry at the
                        // same index, as delete does in the sensor control.
                        int idx = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.Ds18, (byte)_index);
                        if (idx >= 0)
                        {
                            _model.Config.BlockSibTelem2Channels.TelemChannels[idx].Factory();
                            _model.Config.BlockSibTelem2Channels.IsDirty = true;
                            if (_model.Config.BlockSibTelem2 != null)
                            {
                                _model.Config.BlockSibTelem2.Filter[idx].Factory();
                                _model.Config.BlockSibTelem2.IsDirty = true;
                            }
                        }
                    }
                }
            }
        }

        #endregion Public ACCESSOR



        #region Construction and Destruction

        public DsSensorViewModel(int idx)
        {
            _index = idx;
        }

        #endregion Construction and Destruction



        #region Public FUNCTION

        /// <summary>Применение настроек после таготания от модели</summary>
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            // The model is stored even when it is null, but change notifications are raised only
            // for a non-null model.
            _model = model;
            if (model != null)
            {
                OnPropertyChanged("Index");
                OnPropertyChanged("No");
                OnPropertyChanged("Id");
                OnPropertyChanged("FlagTelemetry");
            }
        }

        #endregion Public FUNCTION
    }

}
