namespace SharpLib
{
    /// <summary>
    /// Блок EGTS.
    /// Программа не правит его поля: блок хранит байты устройства как есть (DeviceBlockRaw).
    /// </summary>
    public class DeviceBlockEgts : DeviceBlockRaw
    {
        public DeviceBlockEgts()
            : base(DeviceBlockBaseTyp.Egts)
        {
        }
    }
}
