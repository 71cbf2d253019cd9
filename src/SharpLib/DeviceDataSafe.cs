namespace SharpLib
{
    /// <summary>
    /// Данные прибора, сохраняемые на время перестроения списка приборов по таблице RS-485
    /// (владельцы ключей не хранятся в таблице)
    /// </summary>
    public class DeviceDataSafe
    {
        private int _razdel;
        private int _addr;
        private string[] _keyOwners;

        public int Razdel
        {
            get { return _razdel; }
            set { _razdel = value; }
        }

        public int Addr
        {
            get { return _addr; }
            set { _addr = value; }
        }

        public string[] KeyOwners
        {
            get { return _keyOwners; }
            set { _keyOwners = value; }
        }

        public DeviceDataSafe(int razdel, int addr, string[] keyOwners)
        {
            _razdel = razdel;
            _addr = addr;
            _keyOwners = keyOwners;
        }
    }
}
