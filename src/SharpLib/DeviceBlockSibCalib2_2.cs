namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа Calib2Type.Table3
    /// </summary>
    public class DeviceBlockSibCalib2_2 : DeviceBlockSibCalib2Base
    {
        public DeviceBlockSibCalib2_2()
            : base(DeviceBlockBaseTyp.SibCalib2_2, Calib2Type.Table3)
        {
        }
    }
}
