namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа Calib2Type.Table5
    /// </summary>
    public class DeviceBlockSibCalib2_4 : DeviceBlockSibCalib2Base
    {
        public DeviceBlockSibCalib2_4()
            : base(DeviceBlockBaseTyp.SibCalib2_4, Calib2Type.Table5)
        {
        }
    }
}
