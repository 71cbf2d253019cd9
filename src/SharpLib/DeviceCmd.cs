namespace SharpLib
{
    /// <summary>
    /// Команда обмена с устройством; Unknown - операция не поддерживается
    /// </summary>
    public enum DeviceCmd
    {
        Unknown = 0,
        ReadBlock = 1,
        WriteBlock = 2
    }
}
