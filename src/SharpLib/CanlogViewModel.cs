/*
 * Wraps one CAN-LOG input, identified by a fixed index, as a row of the CAN-LOG list. Its name
 * comes from the telemetry indexer for that index. FlagTelemetry reads and edits whether the input
 * holds a slot in the model's telemetry channel table. ApplyViewModel must be called to attach a
 * model; until then FlagTelemetry reads false and setting it does nothing.
 */
using System;

namespace SharpLib
{
    // Данные для редактирования элемента из CanlogControl

    public class CanlogViewModel : ModuleNotifyBase
    {
        // Параметр в "аппарате" (0-12)
        private int _index;

        // Модель, к которой относится интерфейс
        private MirevelDeviceModel _model;

        // Номер параметра (уникальный)
        public int Index
        {
            get
            {
                return _index;
            }
        }

        // Имя параметра
        public string Name
        {
            get
            {
                // An index outside the CAN-LOG range gives an empty name instead of querying the
                // indexer.
                if ((_index >= 0) && (_index < (int)Telem2InputIndex.TELEM2_INPUT_INDEX_COUNT_CAN_LOG))
                {
                    return Telem2InputIndexer.GetNameByIndexes((int)SibTelemetryType.TELEMETRY_TYPE_CAN_LOG, (byte)_index);
                }
                return "";
            }
        }

        // Контролировать параметр
        public bool FlagTelemetry
        {
            get
            {
                // A nonnegative table index means the input already occupies a telemetry slot.
                return ((_model == null) || (_model.Config.BlockSibTelem2Channels == null)) ? false : (_model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((int)SibTelemetryType.TELEMETRY_TYPE_CAN_LOG, (byte)_index) >= 0);
            }
            set
            {
                if ((_model != null) && (_model.Config.BlockSibTelem2Channels != null))
                {
                    if (value == true)
                    {
                        // A negative result means the input could not be added; the error is shown
                        // and the table is not marked dirty.
                        int res = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexSet((int)SibTelemetryType.TELEMETRY_TYPE_CAN_LOG, (byte)_index);
                        if (res < 0)
                        {
                            WindowMessageBox.ShowError("Контроль телеметрии допускается максимум по 15 параметрам");
                            return;
                        }
                        _model.Config.BlockSibTelem2Channels.IsDirty = true;
                    }
                    else
                    {
                        // Удаляем запись в таблице телеметрии
                        int tableIndex = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet((int)SibTelemetryType.TELEMETRY_TYPE_CAN_LOG, (byte)_index);
                        // Clearing resets both the channel slot and the filter at the same table
                        // index, which keeps slot and filter aligned by position.
                        if (tableIndex >= 0)
                        {
                            // Заодно снимаем выбор состояния параметра
                            _model.Config.BlockSibTelem2Channels.TelemChannels[tableIndex].Factory();
                            _model.Config.BlockSibTelem2Channels.IsDirty = true;

                            // Заодно снимаем состояние фильтра
                            if (_model.Config.BlockSibTelem2 != null)
                            {
                                _model.Config.BlockSibTelem2.Filter[tableIndex].Factory();
                                _model.Config.BlockSibTelem2.IsDirty = true;
                            }
                        }
                    }
                }
            }
        }

        // Отображать состояние параметра
        public bool FlagTelemetryIsEnabled
        {
            // Only index 12 returns false; every other index, including out-of-range ones, returns
            // true.
            get
            {
                // кроме GPS Z-axis
                return _index == 12 ? false : true;
            }
        }

        // Создание модели для отдельного сигнала (задание начальных значений)
        public CanlogViewModel(int idx)
        {
            _index = idx;
        }

        // Подготовка объекта для рендеринга в пользовательский интерфейс
        public void ApplyViewModel(MirevelDeviceModel model)
        {
            _model = model;

            // A null model raises no notifications, so bound rows keep their previous display.
            if (model != null)
            {
                // Надо обновить все поля, которые из model заполнялись в конструкторе
                OnPropertyChanged("Index");
                OnPropertyChanged("Name");
                OnPropertyChanged("FlagTelemetry");
            }
        }
    }
}
