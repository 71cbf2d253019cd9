namespace SharpLib
{
    /// <summary>
    /// Тип источника телеметрии второго типа; значение - группа источника
    /// (BlockSibTelem2.InputGroup)
    /// </summary>
    public enum SibTelemetryType
    {
        TELEMETRY_TYPE_CAN_LOG = (int)BlockSibTelem2.InputGroup.Canlog
    }
}
