using System;

namespace SharpLib
{
    /// <summary>
    /// Блок имен серверов. Адрес, для которого задано имя, хранится в своем блоке как
    /// 255.255.255.255, а имя - здесь под тем же номером. Номера 4 и 5 повторяют 2 и 3 для
    /// второго оператора. Раскладка (TOTAL_SIZE байт): DNS_COUNT имен по DNS_NAME_SIZE байт.
    /// </summary>
    public abstract class DeviceBlockDnsBase : DeviceBlockBase
    {
        public const int DNS_COUNT = 6;
        /// <summary>
        /// 63 символа имени и завершающий ноль
        /// </summary>
        public const int DNS_NAME_SIZE = 64;
        public const int TOTAL_SIZE = DNS_COUNT * DNS_NAME_SIZE;

        private DeviceBlockDnsItem[] _dns;

        public DeviceBlockDnsItem[] Dns
        {
            get { return _dns; }
            set { _dns = value; }
        }

        protected DeviceBlockDnsBase(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            Dns = new DeviceBlockDnsItem[DNS_COUNT];
            for (int i = 0; i < Dns.Length; i++)
                Dns[i] = new DeviceBlockDnsItem();
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Dns.Length; i++)
                Dns[i].DnsName = "";
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < DNS_COUNT; i++)
                DeviceBlockText.AddString(list, Dns[i].DnsName, DNS_NAME_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < DNS_COUNT; i++)
                Dns[i].DnsName = DeviceBlockText.GetString(list, DNS_NAME_SIZE);
            return true;
        }
    }
}
