namespace SharpLib
{
    /// <summary>
    /// База электронных ключей терминалов Сибирь (блок KeysMars): та же раскладка, что у
    /// DeviceBlockKeys, под своим кодом блока.
    /// </summary>
    public class DeviceBlockKeysMars : DeviceBlockKeys
    {
        public DeviceBlockKeysMars()
            : base(DeviceBlockBaseTyp.KeysMars)
        {
        }
    }
}
