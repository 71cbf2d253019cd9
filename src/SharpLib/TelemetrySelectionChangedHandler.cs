namespace SharpLib
{
    /// <summary>
    /// Выбор строки в списке источников телеметрии (датчики, CAN, CAN-LOG): iNow - номер канала
    /// телеметрии источника в DeviceBlockSibTelem2Channels.TelemChannels (он же номер фильтра в
    /// DeviceBlockSibTelem2.Filter), -1 - у источника нет канала
    /// </summary>
    public delegate void TelemetrySelectionChangedHandler(MirevelDeviceModel model, int iNow);
}
