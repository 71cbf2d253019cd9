namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа Calib2Type.Table7
    /// </summary>
    public class DeviceBlockSibCalib2_6 : DeviceBlockSibCalib2Base
    {
        public DeviceBlockSibCalib2_6()
            : base(DeviceBlockBaseTyp.SibCalib2_6, Calib2Type.Table7)
        {
        }
    }
}
