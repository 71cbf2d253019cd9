namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа Calib2Type.Table8
    /// </summary>
    public class DeviceBlockSibCalib2_7 : DeviceBlockSibCalib2Base
    {
        public DeviceBlockSibCalib2_7()
            : base(DeviceBlockBaseTyp.SibCalib2_7, Calib2Type.Table8)
        {
        }
    }
}
