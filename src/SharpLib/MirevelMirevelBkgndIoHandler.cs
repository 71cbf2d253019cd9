namespace SharpLib
{
    /// <summary>
    /// Фоновый опрос (MirevelBkgndIo) выполнил запрос oper, успешно или нет; вызывается в потоке окна
    /// </summary>
    public delegate void MirevelMirevelBkgndIoHandler(DeviceBaseOperation oper);
}
