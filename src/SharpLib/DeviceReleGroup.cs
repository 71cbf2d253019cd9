namespace SharpLib
{
    /// <summary>
    /// Группа реле устройства (хранится в XML-файле устройства)
    /// </summary>
    public class DeviceReleGroup
    {
        public DeviceReleGroup()
        {
        }
    }
}
