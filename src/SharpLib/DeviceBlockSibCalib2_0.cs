namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа Calib2Type.Table1
    /// </summary>
    public class DeviceBlockSibCalib2_0 : DeviceBlockSibCalib2Base
    {
        public DeviceBlockSibCalib2_0()
            : base(DeviceBlockBaseTyp.SibCalib2_0, Calib2Type.Table1)
        {
        }
    }
}
