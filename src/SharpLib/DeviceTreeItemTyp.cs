namespace SharpLib
{
    /// <summary>
    /// Тип узла дерева устройств
    /// </summary>
    public enum DeviceTreeItemTyp
    {
        Unknow = 0,
        // Устройство (корневой узел)
        Sti = 1,
        // Модуль в слоте терминала (адреса 129, 130)
        Module = 2,
        // Раздел на шине RS-485
        Razdel = 3,
        // Прибор (ПКП) на шине RS-485
        Rcd = 4,
        // Модуль расширения контроллера
        Slot = 5,
        // Группа реле
        GroupRele = 6,
        // Интерфейсы терминала
        Ifaces = 7,
        // Диагностика
        Diagnostics = 8
    }
}
