namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа Calib2Type.Table2
    /// </summary>
    public class DeviceBlockSibCalib2_1 : DeviceBlockSibCalib2Base
    {
        public DeviceBlockSibCalib2_1()
            : base(DeviceBlockBaseTyp.SibCalib2_1, Calib2Type.Table2)
        {
        }
    }
}
