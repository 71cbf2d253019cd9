// Placeholders of types owned by another part of the work (catalogue); the real versions
// replace this file at merge.
namespace SharpLib
{
    /// <summary>
    /// Placeholder: Bluetooth address, the type of BluetoothId.MAC (text "AA:BB:CC:DD:EE:FF").
    /// </summary>
    public class BluetoothMac
    {
        public string MacString { get; set; }

        public BluetoothMac()
        {
            MacString = "00:00:00:00:00:00";
        }

        public void ToMac(string mac)
        {
            MacString = mac;
        }

        public bool IsValid()
        {
            return MacString != null && MacString != "00:00:00:00:00:00";
        }

        public override string ToString()
        {
            return MacString;
        }
    }
}
