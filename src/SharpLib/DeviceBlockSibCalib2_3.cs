namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа Calib2Type.Table4
    /// </summary>
    public class DeviceBlockSibCalib2_3 : DeviceBlockSibCalib2Base
    {
        public DeviceBlockSibCalib2_3()
            : base(DeviceBlockBaseTyp.SibCalib2_3, Calib2Type.Table4)
        {
        }
    }
}
