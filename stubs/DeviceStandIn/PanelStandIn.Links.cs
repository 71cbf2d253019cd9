// The links of the panel stand-in: TCP on 127.0.0.1, a serial device path, and HTTP for the web
// kind. Each link reads request frames, answers them through Process and writes the answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SharpLib;

namespace DeviceStandIn
{
    public partial class PanelStandIn
    {
        private readonly List<TcpListener> _tcpListeners = new List<TcpListener>();
        private readonly List<TcpClient> _tcpClients = new List<TcpClient>();
        private readonly List<SerialPort> _serialPorts = new List<SerialPort>();
        private readonly List<HttpListener> _httpListeners = new List<HttpListener>();
        private volatile bool _isStopped;

        /// <summary>
        /// Listens on 127.0.0.1:port (0 - any free port); returns the port
        /// </summary>
        public int StartTcp(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            lock (_tcpListeners)
                _tcpListeners.Add(listener);
            StartThread("StandIn.TcpAccept", () => AcceptLoop(listener));
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Answers on a serial device (a COM port, or one end of a pseudo-terminal pair)
        /// </summary>
        public void StartSerial(string path)
        {
            SerialPort port = new SerialPort(path, Hardware.USB_BAUDRATE, Parity.None, 8, StopBits.One);
            port.ReadTimeout = 100;
            port.Open();
            lock (_serialPorts)
                _serialPorts.Add(port);
            StartThread("StandIn.Serial", () => SerialLoop(port));
        }

        /// <summary>
        /// Serves the web kind on http://127.0.0.1:port/msrv (0 - any free port) for requests
        /// carrying the token; returns the port
        /// </summary>
        public int StartHttp(int port, string token)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            lock (_httpListeners)
                _httpListeners.Add(listener);
            StartThread("StandIn.Http", () => HttpLoop(listener, token));
            return port;
        }

        public void Stop()
        {
            _isStopped = true;
            lock (_tcpListeners)
            {
                foreach (TcpListener l in _tcpListeners)
                    l.Stop();
                _tcpListeners.Clear();
            }
            lock (_tcpClients)
            {
                foreach (TcpClient c in _tcpClients)
                    c.Close();
                _tcpClients.Clear();
            }
            lock (_serialPorts)
            {
                foreach (SerialPort p in _serialPorts)
                {
                    try { p.Close(); } catch (Exception) { }
                }
                _serialPorts.Clear();
            }
            lock (_httpListeners)
            {
                foreach (HttpListener l in _httpListeners)
                {
                    try { l.Close(); } catch (Exception) { }
                }
                _httpListeners.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private static void StartThread(string name, ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.Name = name;
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Answers every whole request frame in rx
        /// </summary>
        private List<byte> AnswerFrames(StandInSession session, List<byte> rx)
        {
            List<byte> output = new List<byte>();
            ProtoMsrv.Frame request;
            while ((request = ProtoMsrv.Frame.Extract(rx)) != null)
                output.AddRange(Process(session, request).ToBytes());
            return output;
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (!_isStopped)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_tcpClients)
                    _tcpClients.Add(client);
                StartThread("StandIn.TcpClient", () => ClientLoop(client));
            }
        }

        private void ClientLoop(TcpClient client)
        {
            StandInSession session = new StandInSession();
            List<byte> rx = new List<byte>();
            byte[] buffer = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                while (!_isStopped)
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                        break;
                    for (int i = 0; i < count; i++)
                        rx.Add(buffer[i]);
                    byte[] output = AnswerFrames(session, rx).ToArray();
                    if (output.Length > 0)
                        stream.Write(output, 0, output.Length);
                }
            }
            catch (Exception)
            {
                // the connection is closed
            }
            client.Close();
            lock (_tcpClients)
                _tcpClients.Remove(client);
        }

        private void SerialLoop(SerialPort port)
        {
            StandInSession session = new StandInSession();
            List<byte> rx = new List<byte>();
            byte[] buffer = new byte[4096];
            while (!_isStopped)
            {
                int count;
                try
                {
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                for (int i = 0; i < count; i++)
                    rx.Add(buffer[i]);
                byte[] output = AnswerFrames(session, rx).ToArray();
                if (output.Length > 0)
                {
                    try
                    {
                        port.Write(output, 0, output.Length);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
        }

        private void HttpLoop(HttpListener listener, string token)
        {
            StandInSession session = new StandInSession();
            session.IsWeb = true;
            while (!_isStopped)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    HttpListenerRequest request = context.Request;
                    HttpListenerResponse response = context.Response;
                    if (request.HttpMethod != "POST" || request.Url.AbsolutePath != ChannelWeb.REQUEST_PATH)
                    {
                        response.StatusCode = 404;
                    }
                    else if (request.Headers["Authorization"] != "Bearer " + token)
                    {
                        response.StatusCode = 401;
                    }
                    else
                    {
                        MemoryStream body = new MemoryStream();
                        request.InputStream.CopyTo(body);
                        byte[] output = AnswerFrames(session, new List<byte>(body.ToArray())).ToArray();
                        response.StatusCode = 200;
                        response.ContentType = "application/octet-stream";
                        response.ContentLength64 = output.Length;
                        response.OutputStream.Write(output, 0, output.Length);
                    }
                    response.Close();
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }
    }
}
