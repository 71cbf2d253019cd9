namespace DriveConfigurator
{
    /// <summary>
    /// Операции главного меню (Tag пунктов MainMenuControl)
    /// </summary>
    public enum MainMenuOperation
    {
        AddNew,
        ConnectPcn,
        DisconnectPcn,
        TasksRun,
        TasksStop,
        SearchDev,
        SearchKey,
        Config,
        About,
        Exit
    }

    /// <summary>
    /// Обработчик операций главного меню
    /// </summary>
    public delegate void MainMenuHandler(MainMenuOperation operation);
}
