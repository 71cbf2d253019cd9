namespace SharpLib
{
    /// <summary>
    /// Обработчик команд вкладки журнала: адрес модуля на RS-485, команда и описание журнала
    /// (MirevelDeviceModelConstJournal)
    /// </summary>
    public delegate void JournalCommandControlHandler(int rs485Adr, JournalCommandControlOperation oper, object data);
}
