// Placeholders of types owned by another part of the work (catalogue), with only the members
// the blocks of set 1 use. Deleted when the real types are merged.
namespace SharpLib
{
    public enum IdentTyp
    {
        None,
        Touch,
        Switcher,
        Keyboard
    }

    public enum MirevelShlTyp
    {
        Default
    }

    public enum MirevelShlTypDetailed
    {
        Unknow
    }

    public class IpAddr
    {
        private string _text = "0.0.0.0";

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public IpAddr()
        {
        }
    }

    public class DallasRomId
    {
        private ulong _value64;

        public ulong Value64
        {
            get { return _value64; }
            set { _value64 = value; }
        }

        public DallasRomId()
        {
        }

        public DallasRomId(ulong value64)
        {
            _value64 = value64;
        }
    }
}
