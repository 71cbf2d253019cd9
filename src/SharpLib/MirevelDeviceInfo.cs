namespace SharpLib
{
    /// <summary>
    /// Элемент списка выбора типа устройства; отображается названием типа
    /// </summary>
    public class MirevelDeviceInfo
    {
        private MirevelDeviceTyp _typ;

        public MirevelDeviceTyp Typ
        {
            get { return _typ; }
        }

        public MirevelDeviceInfo(MirevelDeviceTyp typ)
        {
            _typ = typ;
        }

        public override string ToString()
        {
            return MirevelDevices.GetDesc(_typ);
        }
    }
}
