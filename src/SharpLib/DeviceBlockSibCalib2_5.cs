namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа Calib2Type.Table6
    /// </summary>
    public class DeviceBlockSibCalib2_5 : DeviceBlockSibCalib2Base
    {
        public DeviceBlockSibCalib2_5()
            : base(DeviceBlockBaseTyp.SibCalib2_5, Calib2Type.Table6)
        {
        }
    }
}
