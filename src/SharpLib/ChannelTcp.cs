/*
 * Carries link bytes over a TCP connection. Opening connects with a five-second limit and then
 * starts a background thread that reads the socket and raises DataReceived for each chunk. Sending
 * writes directly to the network stream on the caller's thread. Closing, or the remote side ending
 * the connection, clears the stream field, and after that sends report an error instead of
 * writing.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Канал передачи данных через TCP соединение (адрес и порт устройства).
    /// Принятые байты приходят событием DataReceived из потока приема канала.
    /// </summary>
    public class ChannelTcp : LinkBase
    {
        private const int CONNECT_TIMEOUT_MS = 5000;

        private string _host;
        private int _port;
        private TcpClient _client;
        private NetworkStream _stream;
        private Thread _threadReceive;

        public ChannelTcp(string host, int port) : base(ModuleTyp.ChannelTcp, host + ":" + port)
        {
            _host = host;
            _port = port;
        }

        protected override bool OnOpen()
        {
            TcpClient client = new TcpClient();
            try
            {
                // BeginConnect with a wait handle gives a connect timeout, which the synchronous
                // Connect does not offer; on timeout the client is closed, which drops the pending
                // attempt.
                IAsyncResult ar = client.BeginConnect(_host, _port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS))
                {
                    client.Close();
                    LastError = new ModuleError(ModuleErrorCode.Timeout, "Нет соединения с " + LinkName);
                    return false;
                }
                // EndConnect rethrows any connection failure, and the catch below handles it.
                client.EndConnect(ar);
            }
            catch (Exception ex)
            {
                client.Close();
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка соединения с " + LinkName + ": " + ex.Message);
                return false;
            }
            // Turning off Nagle's algorithm sends small request frames at once instead of holding
            // them back to combine them.
            client.NoDelay = true;
            _client = client;
            _stream = client.GetStream();
            _threadReceive = new Thread(ReceiveThread);
            _threadReceive.Name = "SharpLib.ChannelTcp";
            _threadReceive.IsBackground = true;
            // The thread receives its own stream, so it keeps reading its own connection even if
            // the field is later cleared or replaced.
            _threadReceive.Start(_stream);
            return true;
        }

        protected override bool OnClose()
        {
            // The field is copied and cleared before closing, so a concurrent send sees null and
            // reports an error. Closing the client also ends the blocked Read in the receive
            // thread.
            TcpClient client = _client;
            _client = null;
            _stream = null;
            if (client != null)
                client.Close();
            return true;
        }

        protected override bool OnSend(byte[] buffer)
        {
            NetworkStream stream = _stream;
            if (stream == null)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Соединение с " + LinkName + " закрыто");
                return false;
            }
            stream.Write(buffer, 0, buffer.Length);
            return true;
        }

        private void ReceiveThread(object state)
        {
            NetworkStream stream = (NetworkStream)state;
            byte[] buffer = new byte[4096];
            while (true)
            {
                int count;
                try
                {
                    count = stream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    break;
                }
                // Read returns 0 when the remote side has closed the connection.
                if (count <= 0)
                    break;
                // Each chunk is copied into an array of its exact length because the 4096-byte
                // buffer is reused for the next read.
                byte[] received = new byte[count];
                Array.Copy(buffer, received, count);
                RaiseDataReceived(received);
            }
            // Соединение закрыто устройством: следующая передача сообщит об ошибке
            if (_stream == stream)
                _stream = null;
        }
    }
}
