namespace SharpLib
{
    /// <summary>
    /// Имя сервера блока серверов; "" - имя не задано
    /// </summary>
    public class DeviceBlockDnsItem
    {
        private string _dnsName;

        /// <summary>
        /// Доменное имя, до 63 символов
        /// </summary>
        public string DnsName
        {
            get { return _dnsName; }
            set { _dnsName = value; }
        }

        public DeviceBlockDnsItem()
        {
            _dnsName = "";
        }
    }
}
