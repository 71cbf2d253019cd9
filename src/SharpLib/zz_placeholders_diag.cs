// Placeholders for types owned by others, only what the diagnostic blocks need to compile.
// Removed when the owners' types are merged.
namespace SharpLib
{
    // cat: DallasRomId(ulong) and Value64
    public class DallasRomId
    {
        public DallasRomId(ulong value64) { Value64 = value64; }
        public ulong Value64 { get; set; }
    }

    // cat: the type of BluetoothId.MAC (and of BlockBluetooth.BlueAdr); the diagnostic block
    // needs its 6 bytes (Buffer), IsValid() and ToString()
    public class BluetoothMac
    {
        public byte[] Buffer { get; set; } = new byte[6];
        public bool IsValid() { return false; }
        public override string ToString() { return Conv.BufferToAscii(Buffer, ":"); }
    }

    // blk1: enums of BlockIns / BlockOutputs
    public enum InputTactic { }
    public enum OutputTactic { }
}
