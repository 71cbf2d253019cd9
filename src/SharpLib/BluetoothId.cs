/*
 * Pairs a Bluetooth address with a display name; a new instance starts with an empty name and
 * keeps a reference to the address object it was given.
 */
namespace SharpLib
{
    /// <summary>
    /// Устройство Bluetooth, найденное терминалом: адрес и имя
    /// </summary>
    public class BluetoothId
    {
        private BluetoothMac _mac;
        private string _btName;

        public BluetoothMac MAC
        {
            get { return _mac; }
            set { _mac = value; }
        }

        public string BTName
        {
            get { return _btName; }
            set { _btName = value; }
        }

        public BluetoothId(BluetoothMac mac)
        {
            _mac = mac;
            _btName = "";
        }
    }
}
