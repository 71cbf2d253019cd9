namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа Calib2Type.Table9
    /// </summary>
    public class DeviceBlockSibCalib2_8 : DeviceBlockSibCalib2Base
    {
        public DeviceBlockSibCalib2_8()
            : base(DeviceBlockBaseTyp.SibCalib2_8, Calib2Type.Table9)
        {
        }
    }
}
