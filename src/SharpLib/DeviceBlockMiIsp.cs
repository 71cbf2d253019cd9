namespace SharpLib
{
    /// <summary>
    /// Оператор сотовой связи блока сообщений
    /// </summary>
    public class DeviceBlockMiIsp
    {
        private string _provider;

        /// <summary>
        /// Название оператора
        /// </summary>
        public string Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }

        public DeviceBlockMiIsp()
        {
            _provider = "";
        }
    }
}
