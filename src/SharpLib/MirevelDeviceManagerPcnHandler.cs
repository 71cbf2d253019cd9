namespace SharpLib
{
    /// <summary>
    /// Событие диспетчера соединений с сервером (MirevelDeviceManagerPcn.Callback): прибор с
    /// серийным номером serial стал online (Online - на связи с сервером, Exist - известен
    /// серверу, Offline - сервер его больше не сообщает или соединение с сервером закрыто);
    /// data - соединение с сервером (MirevelDeviceConnect), через которое идет обмен с прибором.
    /// </summary>
    public delegate void MirevelDeviceManagerPcnHandler(object sender, MirevelOnline online, object data, uint serial);
}
