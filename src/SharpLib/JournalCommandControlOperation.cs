namespace SharpLib
{
    /// <summary>
    /// Команда кнопки вкладки журнала (JournalControl)
    /// </summary>
    public enum JournalCommandControlOperation
    {
        ReadJournal,
        DeleteJournal,
        ExportJournal
    }
}
