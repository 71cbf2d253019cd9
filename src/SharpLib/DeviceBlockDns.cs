namespace SharpLib
{
    /// <summary>
    /// Блок имен серверов основного блока. ПО устройства ниже VER_* имен серверов не знает: блок
    /// не читается и не пишется, а адреса задаются только числами.
    /// </summary>
    public class DeviceBlockDns : DeviceBlockDnsBase
    {
        public const int VER_MAJOR = 1;
        public const int VER_MINOR = 8;
        public const int VER_BUILD = 0;

        public DeviceBlockDns()
            : base(DeviceBlockBaseTyp.Dns)
        {
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = !IsVerBelow(VER_MAJOR, VER_MINOR, VER_BUILD);
        }
    }
}
