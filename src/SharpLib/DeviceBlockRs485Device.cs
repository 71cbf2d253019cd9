namespace SharpLib
{
    /// <summary>
    /// Устройство в таблице RS-485: адрес, раздел (с учетом начала разделов контроллера),
    /// признак главного устройства раздела и тип. Все нули и Unknow - место свободно.
    /// </summary>
    public class DeviceBlockRs485Device
    {
        private byte _adr;
        private byte _razdel;
        private byte _master;
        private MirevelDeviceTyp _code;

        public byte Adr
        {
            get { return _adr; }
            set { _adr = value; }
        }

        public byte Razdel
        {
            get { return _razdel; }
            set { _razdel = value; }
        }

        /// <summary>
        /// 1 - главное устройство раздела
        /// </summary>
        public byte Master
        {
            get { return _master; }
            set { _master = value; }
        }

        public MirevelDeviceTyp Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public DeviceBlockRs485Device()
        {
        }
    }
}
