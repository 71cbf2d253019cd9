namespace SharpLib
{
    /// <summary>
    /// Сеть сотовой связи основного блока: номер SIM-карты и PIN-код
    /// </summary>
    public class DeviceBlockStiNet
    {
        private string _phone;
        private string _pin;

        /// <summary>
        /// Номер SIM-карты, до 15 символов
        /// </summary>
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        /// <summary>
        /// PIN-код, до 4 символов
        /// </summary>
        public string Pin
        {
            get { return _pin; }
            set { _pin = value; }
        }

        public DeviceBlockStiNet()
        {
            _phone = "";
            _pin = "";
        }
    }
}
