using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Нумерация источников каналов телеметрии второго типа (DeviceBlockSibTelem2Channels,
    /// фильтры в DeviceBlockSibTelem2). Канал телеметрии занимается парой (группа, канал в группе):
    /// MirevelTelemChannel.IndexGroup - значение InputGroup, IndexChannel - номер источника в
    /// группе; пара (0, 0) - свободный канал. Имена пар дает Telem2InputIndexer.GetNameByIndexes.
    /// </summary>
    public static class BlockSibTelem2
    {
        /// <summary>
        /// Группа источника; значение - байт IndexGroup канала телеметрии
        /// </summary>
        public enum InputGroup : byte
        {
            /// <summary>
            /// Основной источник питания (MirevelDiagBlockPower.Bp): канал
            /// TelemetryChannelIndex.Power4; напряжение в вольтах, без таблицы калибровки
            /// </summary>
            [Description("Основное питание")]
            Power = 1,
            /// <summary>
            /// Резервный источник питания, аккумулятор (MirevelDiagBlockPower.Bat): канал
            /// TelemetryChannelIndex.Power5; напряжение в вольтах, без таблицы калибровки
            /// </summary>
            [Description("Резервное питание")]
            PowerReserve = 2,
            /// <summary>
            /// Термодатчики: канал - место ROM кода в DeviceBlockDallas.Roms (0..3)
            /// </summary>
            [Description("Термодатчик")]
            Ds18 = 30,
            /// <summary>
            /// Входы второй части списка (с аналоговой тактикой): канал - номер входа в
            /// DeviceBlockIns.Ins (с 0), у Mirag_DT_02 и Mirag_DT_03 - больше 2, у остальных - больше 4
            /// </summary>
            [Description("Вход")]
            Ins2 = 101,
            /// <summary>
            /// Входы первой части списка: канал - номер входа в DeviceBlockIns.Ins (с 0)
            /// </summary>
            [Description("Вход")]
            Ins1 = 102,
            /// <summary>
            /// CAN-шина: канал - номер параметра MirevelCanData (0..16)
            /// </summary>
            [Description("CAN")]
            TmCan = 103,
            /// <summary>
            /// Адаптер CAN-LOG: канал - номер параметра MirevelCanlogData (0..12)
            /// </summary>
            [Description("CAN-LOG")]
            Canlog = 105,
            /// <summary>
            /// Датчики уровня топлива: канал 2 * n - уровень топлива датчика n (с 0),
            /// 2 * n + 1 - его температура
            /// </summary>
            [Description("ДУТ")]
            Lls = 106
        }
    }
}
