namespace SharpLib
{
    /// <summary>
    /// Для какой вкладки идет фоновый опрос устройства (MirevelBkgndIo)
    /// </summary>
    public enum BkgndIoMode
    {
        // Вкладка "Монитор"
        MonitorTab
    }
}
