namespace SharpLib
{
    /// <summary>
    /// Блок SMS.
    /// Программа не правит его поля: блок хранит байты устройства как есть (DeviceBlockRaw).
    /// </summary>
    public class DeviceBlockSms : DeviceBlockRaw
    {
        public DeviceBlockSms()
            : base(DeviceBlockBaseTyp.Sms)
        {
        }
    }
}
