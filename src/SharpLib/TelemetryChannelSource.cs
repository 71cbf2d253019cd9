namespace SharpLib
{
    /// <summary>
    /// Источник питания в телеметрии второго типа; значение - группа источника
    /// (BlockSibTelem2.InputGroup), канал в группе - TelemetryChannelIndex
    /// </summary>
    public enum TelemetryChannelSource
    {
        /// <summary>
        /// Основное питание (24 В)
        /// </summary>
        sib_Power24 = (int)BlockSibTelem2.InputGroup.Power,
        /// <summary>
        /// Резервное питание (аккумулятор)
        /// </summary>
        User1 = (int)BlockSibTelem2.InputGroup.PowerReserve
    }

    /// <summary>
    /// Канал источника питания в его группе (TelemetryChannelSource)
    /// </summary>
    public enum TelemetryChannelIndex
    {
        /// <summary>
        /// Напряжение основного питания: канал группы TelemetryChannelSource.sib_Power24
        /// </summary>
        Power4 = 0,
        /// <summary>
        /// Напряжение резервного питания: канал группы TelemetryChannelSource.User1
        /// </summary>
        Power5 = 2
    }
}
