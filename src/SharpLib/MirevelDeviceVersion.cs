namespace SharpLib
{
    /// <summary>
    /// Версия устройства: тип, серийный номер, версия ПО (hi.lo.lit), версия базы конфигурации
    /// и ревизии платы и ПО. Сообщается устройством при входе (ProtoMsrv, SignIn).
    /// </summary>
    public class MirevelDeviceVersion
    {
        private MirevelDeviceTyp _typ;
        private uint _serial;
        private int _hi;
        private int _lo;
        private int _lit;
        private int _base;
        private int _hwRev;
        private int _swRev;

        public MirevelDeviceVersion(MirevelDeviceTyp typ, int hi, int lo, int lit, int verBase, int hwRev, int swRev)
        {
            _typ = typ;
            _serial = 0;
            _hi = hi;
            _lo = lo;
            _lit = lit;
            _base = verBase;
            _hwRev = hwRev;
            _swRev = swRev;
        }

        public MirevelDeviceTyp Typ
        {
            get { return _typ; }
        }

        public uint Serial
        {
            get { return _serial; }
            set { _serial = value; }
        }

        /// <summary>
        /// Название для сообщений: тип, серийный номер и версия
        /// </summary>
        public string Title
        {
            get { return _typ.ToText() + " №" + _serial + " v" + ToStringCompact(); }
        }

        /// <summary>
        /// Версия ПО кратко: "hi.lo.lit", с базой конфигурации "hi.lo.lit.base"
        /// </summary>
        public string ToStringCompact()
        {
            string s = _hi + "." + _lo + "." + _lit;
            if (_base != 0)
                s += "." + _base;
            return s;
        }
    }
}
