namespace SharpLib
{
    /// <summary>
    /// Операция окна обмена с устройством (WindowWriteReadBase) и фонового опроса
    /// </summary>
    public enum DeviceBaseOperation
    {
        /// <summary>
        /// Values have no explicit numbers. Inserting a member renumbers every member after it, so
        /// add new members at the end if numeric values are stored or compared anywhere.
        /// </summary>
        Unknow,
        // Конфигурация
        Read,
        Write,
        WriteLinkPass,
        WriteSn,
        WriteRs485,
        WriteRele,
        WriteLogConfig,
        Command,
        // Управление
        Restart,
        Factory,
        SyncTime,
        GuardOn,
        GuardOff,
        RelayActivate,
        RelayDeactivate,
        RelayPulse,
        KeysSecretWriteStart,
        KeysSecretWriteFinalize,
        KtsVibroTest,
        AkbHoursGet,
        AkbHoursSet,
        // Чтение значений
        ReadSibAnalogIn,
        ReadSibAnalogIn2,
        ReadTelemExDiag,
        // Диагностика
        RefreshSensors,
        RefreshNets,
        RefreshBalance,
        RefreshStiSrv,
        RefreshNavi,
        RefreshRcd,
        RefreshTamper,
        RefreshShl,
        RefreshPower,
        RefreshTemp,
        RefreshExDs18,
        RefreshIns,
        RefreshOuts,
        RefreshLls,
        RefreshBluetooth,
        RefreshCan,
        RefreshCanlog
    }
}
