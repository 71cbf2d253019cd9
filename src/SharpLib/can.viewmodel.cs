/*
 * Represents one CAN channel row: its index, its display name and whether the channel is in the
 * device's telemetry channel list. FlagTelemetry reads and edits that list directly in the model.
 * ApplyViewModel attaches a model and refreshes the bound properties.
 */
using System;

namespace SharpLib
{
    public class CanViewModel : ModuleNotifyBase
    {
        private int _index;
        private MirevelDeviceModel _model;

        public int Index { get { return _index; } }
        public String Name
        {
            get
            {
                // An index outside 0 to CAN_COUNT-1 gets an empty name instead of a lookup.
                if ((_index < 0) || (_index >= MirevelDiagBlockCan.CAN_COUNT))
                    return "";

                return Telem2InputIndexer.GetNameByIndexes((byte)BlockSibTelem2.InputGroup.TmCan, (byte)_index);
            }
        }
        public bool FlagTelemetry
        {
            get
            {
                if (_model == null)
                    return false;

                if (_model.Config.BlockSibTelem2Channels == null)
                    return false;

                var index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.TmCan, (byte)_index);
                // A non-negative index means the channel holds a telemetry slot.
                return (index >= 0);
            }
            set
            {
                if (_model != null)
                {
                    if (_model.Config.BlockSibTelem2Channels != null)
                    {
                        if (value)
                        {
                            // When adding, a negative result from TelemetryChannelIndexSet shows
                            // an error and returns, and nothing is marked dirty.
                            if (_model.Config.BlockSibTelem2Channels.TelemetryChannelIndexSet((byte)BlockSibTelem2.InputGroup.TmCan, (byte)_index) < 0)
                            {
                                WindowMessageBox.ShowError("Контроль телеметрии допускается максимум по 15 параметрам");
                                return;
                            }
                            _model.Config.BlockSibTelem2Channels.IsDirty = true;
                        }
                        else
                        {
                            // When removing, Factory resets both the channel's slot and the filter
                            // at the same index, so the two lists stay aligned by index.
                            var index = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((byte)BlockSibTelem2.InputGroup.TmCan, (byte)_index);
                            if (index >= 0)
                            {
                                //Удаляем сигнал из списка телеметрии
                                _model.Config.BlockSibTelem2Channels.TelemChannels[index].Factory();
                                _model.Config.BlockSibTelem2Channels.IsDirty = true;

                                //Удаляем параметры фильтрации из списка телеметрии
                                if (_model.Config.BlockSibTelem2 != null)
                                {
                                    _model.Config.BlockSibTelem2.Filter[index].Factory();
                                    _model.Config.BlockSibTelem2.IsDirty = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool FlagTelemetryIsEnabled
        {
            // Index 16 is the only index that reports false.
            get { return !(Index == 16); }
        }

        public CanViewModel(int idx)
        {
            _index = idx;
        }

        public void ApplyViewModel(MirevelDeviceModel model)
        {
            // With a null model no notification is raised, so the bound values are not read again.
            _model = model;

            if (model != null)
            {
                OnPropertyChanged("Index");
                OnPropertyChanged("Name");
                OnPropertyChanged("FlagTelemetry");
            }
        }
    }
}
