namespace SharpLib
{
    /// <summary>
    /// Команда обмена с устройством; Unknown - операция не поддерживается.
    /// Номер значения - код команды в протоколе обмена с устройством (ProtoMsrv).
    /// </summary>
    public enum DeviceCmd
    {
        Unknown = 0,
        ReadBlock = 1,
        WriteBlock = 2,
        /// <summary>Опрос наличия устройства (без входа)</summary>
        Ping = 3,
        /// <summary>Запрос случайного числа для шифрованного входа (без входа)</summary>
        GetNonce = 4,
        /// <summary>Вход по паролю связи</summary>
        SignIn = 5,
        /// <summary>Завершение сеанса</summary>
        SignOut = 6,
        ReadDiag = 7,
        ReadService = 8,
        SetGuard = 9,
        SetRele = 10,
        SetTime = 11,
        Restart = 12,
        Factory = 13,
        BatteryHoursGet = 14,
        BatteryHoursSet = 15,
        KeysSecretWrite = 16,
        SearchBluetooth = 17,
        SearchTemperatureSensors = 18,
        SibAnalogIn = 19,
        SibAnalogIn2 = 20,
        KtsVibroTest = 21,
        SbinPacket = 22,
        JournalRead = 23,
        JournalClear = 24,
        TelemExDiag = 25
    }
}
