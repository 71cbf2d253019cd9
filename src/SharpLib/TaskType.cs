/*
 * Lists the device tasks, each with its display text in a Description attribute and an explicit
 * value.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Тип задачи устройства; значение - номер ячейки задачи в модели (0..7)
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// Values run from 0 to 7 with no gaps, one for each cell, so renumbering a member moves
        /// its task to another cell.
        /// </summary>
        [Description("Запись ПО")]
        FirmwareUpdate = 0,
        [Description("Очистка журнала рабочих записей")]
        ClearJWork = 1,
        [Description("Очистка журнала сервисных записей")]
        ClearJService = 2,
        [Description("Запись конфигурации")]
        BaseAllWrite = 3,
        [Description("Чтение конфигурации")]
        BaseAllRead = 4,
        [Description("Чтение версии")]
        BaseVerRead = 5,
        [Description("Очистка журнала телеметрии")]
        ClearJTelem = 6,
        [Description("Очистка журнала координат")]
        ClearJCoord = 7
    }
}
