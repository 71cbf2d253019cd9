namespace SharpLib
{
    /// <summary>
    /// Блок сообщений (расширенный).
    /// Программа не правит его поля: блок хранит байты устройства как есть (DeviceBlockRaw).
    /// </summary>
    public class DeviceBlockMiMars : DeviceBlockRaw
    {
        public DeviceBlockMiMars()
            : base(DeviceBlockBaseTyp.MiMars)
        {
        }
    }
}
