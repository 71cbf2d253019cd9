namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа Calib2Type.Table10
    /// </summary>
    public class DeviceBlockSibCalib2_9 : DeviceBlockSibCalib2Base
    {
        public DeviceBlockSibCalib2_9()
            : base(DeviceBlockBaseTyp.SibCalib2_9, Calib2Type.Table10)
        {
        }
    }
}
