// Placeholders for types owned by others, only what the connection needs to compile.
// Removed when the owners' types are merged.
using System;

namespace SharpLib
{
    // diag: the diagnostic block base (same API as on the diag branch)
    public abstract class MirevelDiagBlockBase
    {
        private MirevelDiagBlockTyp _typ;
        protected MirevelDiagBlockBase(MirevelDiagBlockTyp typ) { _typ = typ; }
        public MirevelDiagBlockTyp Typ { get { return _typ; } }
        public virtual int GetPartialParts() { return 1; }
        public int DiagGetPartialParts() { return GetPartialParts(); }
        public byte[] Read() { return OnRead(); }
        public bool Write(byte[] buffer)
        {
            if (buffer == null) return false;
            try { return OnWrite(buffer); } catch (IndexOutOfRangeException) { return false; }
        }
        protected abstract byte[] OnRead();
        protected abstract bool OnWrite(byte[] buffer);
    }

    // diag: codes of the diagnostic blocks
    public enum MirevelDiagBlockTyp : byte { }

    // diag: the service block base (same API as on the diag branch)
    public abstract class MirevelServiceBlockBase
    {
        private MirevelServiceBlockTyp _typ;
        protected MirevelServiceBlockBase(MirevelServiceBlockTyp typ) { _typ = typ; }
        public MirevelServiceBlockTyp Typ { get { return _typ; } }
        public byte[] Read() { return OnRead(); }
        public bool Write(byte[] buffer)
        {
            if (buffer == null) return false;
            try { return OnWrite(buffer); } catch (IndexOutOfRangeException) { return false; }
        }
        protected abstract byte[] OnRead();
        protected abstract bool OnWrite(byte[] buffer);
    }

    // diag: codes of the service blocks
    public enum MirevelServiceBlockTyp : byte { }

    // cat: DallasRomId(ulong) and Value64
    public class DallasRomId
    {
        public DallasRomId(ulong value64) { Value64 = value64; }
        public ulong Value64 { get; set; }
    }

    // cat: the type of BluetoothId.MAC (as placeheld on the diag branch): its 6 bytes
    public class BluetoothMac
    {
        public byte[] Buffer { get; set; } = new byte[6];
    }

    // cat: BluetoothId(mac), MAC and BTName
    public class BluetoothId
    {
        public BluetoothId(BluetoothMac mac) { MAC = mac; }
        public BluetoothMac MAC { get; set; }
        public string BTName { get; set; }
    }
}
