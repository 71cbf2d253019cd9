using System;

namespace SharpLib
{
    /// <summary>
    /// Канал телеметрии второго типа: источник значения (группа и канал в группе), таблица
    /// калибровки (Calib2Type) и усреднение (AveLevelType). Свободный канал - группа 0 и канал 0.
    /// Байты канала собирает DeviceBlockSibTelem2Channels.
    /// </summary>
    public class MirevelTelemChannel
    {
        private Byte _indexGroup;
        private Byte _indexChannel;
        private Byte _indexTransformTable;
        private Byte _avg;

        /// <summary>
        /// Группа источника: 101, 102 - входы, 30 - термодатчики, 0x6A - датчики LLS и т.д.
        /// </summary>
        public Byte IndexGroup
        {
            get { return _indexGroup; }
            set { _indexGroup = value; }
        }

        /// <summary>
        /// Номер источника в группе
        /// </summary>
        public Byte IndexChannel
        {
            get { return _indexChannel; }
            set { _indexChannel = value; }
        }

        /// <summary>
        /// Таблица калибровки: значение Calib2Type, 0 - без таблицы
        /// </summary>
        public Byte IndexTransformTable
        {
            get { return _indexTransformTable; }
            set { _indexTransformTable = value; }
        }

        /// <summary>
        /// Усреднение: значение AveLevelType
        /// </summary>
        public Byte Avg
        {
            get { return _avg; }
            set { _avg = value; }
        }

        public MirevelTelemChannel()
        {
        }

        /// <summary>
        /// Освобождает канал
        /// </summary>
        public void Factory()
        {
            IndexGroup = 0;
            IndexChannel = 0;
            IndexTransformTable = 0;
            Avg = 0;
        }
    }
}
