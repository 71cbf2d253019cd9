namespace SharpLib
{
    /// <summary>
    /// Операция окна чтения журнала (WindowReadJournal)
    /// </summary>
    public enum JournalBaseOperation
    {
        /// <summary>Чтение журнала из устройства</summary>
        Read,
        /// <summary>Очистка журнала в устройстве</summary>
        Delete
    }
}
