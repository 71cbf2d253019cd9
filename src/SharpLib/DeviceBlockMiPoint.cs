namespace SharpLib
{
    /// <summary>
    /// Адрес пульта наблюдения блока сообщений; 255.255.255.255 - адрес задан именем в блоке
    /// серверов (DeviceBlockDns)
    /// </summary>
    public class DeviceBlockMiPoint
    {
        private IpAddr _ip;

        public IpAddr Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }

        public DeviceBlockMiPoint()
        {
            _ip = new IpAddr();
        }
    }
}
