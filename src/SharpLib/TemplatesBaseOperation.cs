namespace SharpLib
{
    /// <summary>
    /// Операция окна шаблонов (WindowTemplates)
    /// </summary>
    public enum TemplatesBaseOperation
    {
        // Загрузить шаблон в устройство
        Load,
        // Сохранить настройки устройства как шаблон
        Save
    }
}
