// A plain stand-in for the monitoring-station server ("PCN", "server" in the program; not the
// product, not a real server): it speaks the server protocol ProtoMjgs (see
// src/SharpLib/ProtoMjgs.cs) over TCP on 127.0.0.1. It holds the groups, guarded objects and their
// panels given at its start (each panel an in-process DeviceStandIn.PanelStandIn), knows which
// panels are online, answers the group, object, device and object-state lists in the record
// formats MS_GroupData, MD_ObjectData, MS_DeviceData, checks the user name and password, and
// relays panel frames (ProtoMsrv) to online panels, signing in to each panel with its link
// password itself. Tests start it in-process (new PcnStandIn(...), AddGroup, AddObject,
// Start, SetOnline, Stop); `dotnet run --project stubs/ServerStandIn -- --help` runs it on its own.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DeviceStandIn;
using SharpLib;

namespace ServerStandIn
{
    /// <summary>
    /// Group of guarded objects
    /// </summary>
    public class ServerGroup
    {
        public int Id;
        public string Name;
    }

    /// <summary>
    /// Guarded object with its panel, and the server's own session with that panel
    /// </summary>
    public class ServerObject
    {
        public int Id;
        public int Group;
        public string Name;
        public string Settings;
        public PanelStandIn Panel;
        public bool IsOnline;
        public DateTime Capture;
        public readonly StandInSession PanelSession = new StandInSession();
        public readonly object PanelLock = new object();
    }

    /// <summary>
    /// Session of one client connection
    /// </summary>
    public class ServerSession
    {
        public byte[] Nonce;
        public bool IsLoggedIn;
        public byte[] Key;
        /// <summary>0 - Drive configurator, 1 - Sibir configurator</summary>
        public int ClientKind;
    }

    public class PcnStandIn : IDisposable
    {
        private readonly object _state = new object();
        private readonly string _user;
        private readonly string _pass;
        private readonly uint _version;
        private readonly uint _id;
        private readonly List<ServerGroup> _groups = new List<ServerGroup>();
        private readonly List<ServerObject> _objects = new List<ServerObject>();

        private TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private volatile bool _isStopped;
        private byte _panelSeq;

        static PcnStandIn()
        {
            // The records carry Windows-1251 text
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <param name="version">0xMMMMmmmm: 0x00020002 is 2.2, 0x00040009 is 4.9</param>
        public PcnStandIn(string user, string pass, uint version, uint id)
        {
            _user = user;
            _pass = pass;
            _version = version;
            _id = id;
        }

        #region State given and seen by the host

        public uint Version { get { return _version; } }

        public void AddGroup(int id, string name)
        {
            lock (_state) _groups.Add(new ServerGroup { Id = id, Name = name });
        }

        /// <summary>A guarded object of a group with its panel, online or not</summary>
        public void AddObject(int id, int group, string name, string settings, PanelStandIn panel, bool isOnline)
        {
            lock (_state)
                _objects.Add(new ServerObject { Id = id, Group = group, Name = name, Settings = settings, Panel = panel, IsOnline = isOnline, Capture = DateTime.Now });
        }

        /// <summary>The panel with this serial comes online or goes offline</summary>
        public void SetOnline(uint serial, bool isOnline)
        {
            lock (_state)
            {
                foreach (ServerObject obj in _objects)
                {
                    if (obj.Panel.Serial == serial)
                    {
                        obj.IsOnline = isOnline;
                        obj.Capture = DateTime.Now;
                    }
                }
            }
        }

        private List<ServerObject> Objects()
        {
            lock (_state) return new List<ServerObject>(_objects);
        }

        private ServerObject FindObject(uint serial)
        {
            lock (_state) return _objects.Find(o => o.Panel.Serial == serial);
        }

        #endregion

        #region Link

        /// <summary>Listens on 127.0.0.1:port (0 - any free port); returns the port</summary>
        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            StartThread("ServerStandIn.Accept", AcceptLoop);
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            _isStopped = true;
            if (_listener != null)
                _listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient c in _clients)
                    c.Close();
                _clients.Clear();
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

        private void AcceptLoop()
        {
            while (!_isStopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                    _clients.Add(client);
                StartThread("ServerStandIn.Client", () => ClientLoop(client));
            }
        }

        private void ClientLoop(TcpClient client)
        {
            ServerSession session = new ServerSession();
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
                    MjgsPacket request;
                    while ((request = ProtoMjgs.Extract(rx)) != null)
                    {
                        byte[] output = ProtoMjgs.ToBytes(Process(session, request));
                        stream.Write(output, 0, output.Length);
                    }
                }
            }
            catch (Exception)
            {
                // the connection is closed
            }
            client.Close();
            lock (_clients)
                _clients.Remove(client);
        }

        #endregion

        #region Protocol

        /// <summary>
        /// Answer to one request packet of a client session
        /// </summary>
        public MjgsPacket Process(ServerSession session, MjgsPacket request)
        {
            MjgsPacket answer = new MjgsPacket();
            answer._nCommand = request._nCommand;
            answer._nSeq = request._nSeq;
            answer._nDevice = request._nDevice;
            MjgsStatus status;
            byte[] data = null;
            int encryptedFrom = -1;
            try
            {
                status = Execute(session, request, out data, out encryptedFrom);
            }
            catch (IndexOutOfRangeException)
            {
                status = MjgsStatus.BadRequest;
            }
            if (status != MjgsStatus.Ok || data == null)
                data = new byte[0];
            answer._nStatus = (int)status;
            answer._nEncryptedFrom = data.Length;
            answer._pData = data;
            if (status == MjgsStatus.Ok && encryptedFrom >= 0 && encryptedFrom < data.Length && session.Key != null)
            {
                answer._nEncryptedFrom = encryptedFrom;
                answer._pData = ProtoMjgs.Crypt(session.Key, request._nSeq, ProtoMjgs.DIRECTION_ANSWER, data, encryptedFrom);
            }
            return answer;
        }

        private MjgsStatus Execute(ServerSession session, MjgsPacket request, out byte[] answer, out int encryptedFrom)
        {
            answer = null;
            encryptedFrom = -1;
            ByteList data = new ByteList(request._pData);

            if (request._nCommand == ProtoMjgs.CMD_HELLO)
            {
                session.Nonce = RandomNumberGenerator.GetBytes(ProtoMjgs.NONCE_SIZE);
                ByteList result = new ByteList();
                result.AddByte32(_version);
                result.AddByte32(_id);
                result.AddBufferLimited(session.Nonce, ProtoMjgs.NONCE_SIZE);
                answer = result.Buffer;
                return MjgsStatus.Ok;
            }
            if (request._nCommand == ProtoMjgs.CMD_LOGIN)
            {
                int kind = data.GetByte8();
                string user = Encoding.UTF8.GetString(data.GetBuffer(data.GetByte8()));
                byte[] proof = data.GetBuffer(ProtoMjgs.PROOF_SIZE);
                byte[] nonce = session.Nonce;
                session.Nonce = null;
                session.IsLoggedIn = false;
                session.Key = null;
                if (nonce == null || user != _user || !Mem.Compare(proof, ProtoMjgs.LoginProof(nonce, _user, _pass)))
                    return MjgsStatus.WrongLogin;
                session.IsLoggedIn = true;
                session.ClientKind = kind;
                session.Key = ProtoMjgs.SessionKey(nonce, _pass);
                return MjgsStatus.Ok;
            }
            if (!session.IsLoggedIn)
                return MjgsStatus.NotLoggedIn;

            switch (request._nCommand)
            {
                case ProtoMjgs.CMD_LOGOUT:
                    session.IsLoggedIn = false;
                    session.Key = null;
                    return MjgsStatus.Ok;

                case ProtoMjgs.CMD_OBJECT_LIST:
                    {
                        List<ServerObject> objects = Objects();
                        Records records = new Records();
                        records.Int32(objects.Count);
                        foreach (ServerObject obj in objects)
                            WriteObjectMD(records, obj);
                        answer = records.ToArray();
                        return MjgsStatus.Ok;
                    }

                case ProtoMjgs.CMD_OBJECT_STATES:
                    {
                        List<ServerObject> objects = Objects();
                        Records records = new Records();
                        records.Int32(16);
                        records.Int32(objects.Count);
                        foreach (ServerObject obj in objects)
                        {
                            records.Int32(obj.Id);
                            records.Int32((int)obj.Panel.Serial);
                            records.Int32(State(obj));
                            records.Int32(DynamicState(obj));
                        }
                        answer = records.ToArray();
                        return MjgsStatus.Ok;
                    }

                case ProtoMjgs.CMD_GROUP_LIST:
                    {
                        List<ServerGroup> groups;
                        lock (_state) groups = new List<ServerGroup>(_groups);
                        Records records = new Records();
                        foreach (ServerGroup group in groups)
                            WriteGroup(records, group);
                        answer = records.ToArray();
                        return MjgsStatus.Ok;
                    }

                case ProtoMjgs.CMD_DEVICE_LIST:
                    {
                        List<ServerObject> objects = Objects();
                        Records records = new Records();
                        records.Int32(objects.Count);
                        foreach (ServerObject obj in objects)
                            WriteDevice(records, obj);
                        answer = records.ToArray();
                        // The records carry the panels' passwords
                        encryptedFrom = 4;
                        return MjgsStatus.Ok;
                    }

                case ProtoMjgs.CMD_DEVICE_FRAME:
                    {
                        ServerObject obj = FindObject(request._nDevice);
                        if (obj == null)
                            return MjgsStatus.DeviceUnknown;
                        if (!obj.IsOnline)
                            return MjgsStatus.DeviceOffline;
                        byte[] bytes = request._nEncryptedFrom < request._pData.Length
                            ? ProtoMjgs.Crypt(session.Key, request._nSeq, ProtoMjgs.DIRECTION_REQUEST, request._pData, request._nEncryptedFrom)
                            : request._pData;
                        ProtoMsrv.Frame frame = ProtoMsrv.Frame.Extract(new List<byte>(bytes));
                        if (frame == null)
                            return MjgsStatus.BadRequest;
                        answer = RelayFrame(obj, frame).ToBytes();
                        encryptedFrom = 0;
                        return MjgsStatus.Ok;
                    }
            }
            return MjgsStatus.BadRequest;
        }

        /// <summary>
        /// The panel's answer to a frame; the server signs in to the panel first when the panel
        /// asks for it (first frame, or after a restart)
        /// </summary>
        private ProtoMsrv.Frame RelayFrame(ServerObject obj, ProtoMsrv.Frame frame)
        {
            lock (obj.PanelLock)
            {
                ProtoMsrv.Frame answer = obj.Panel.Process(obj.PanelSession, frame);
                if (answer.Status != (byte)MsrvCommandResult.NotSignedIn || !SignIn(obj))
                    return answer;
                return obj.Panel.Process(obj.PanelSession, frame);
            }
        }

        private bool SignIn(ServerObject obj)
        {
            ProtoMsrv.Frame nonce = obj.Panel.Process(obj.PanelSession, new ProtoMsrv.Frame(++_panelSeq, 0, (byte)DeviceCmd.GetNonce, 0, null));
            if (nonce.Status != (byte)MsrvCommandResult.Ok)
                return false;
            ByteList data = new ByteList();
            data.AddByte8(ProtoMsrv.SIGN_IN_ENCRYPTED);
            data.AddBufferLimited(ProtoMsrv.SignInHash(nonce.Data, obj.Panel.LinkPass), 32);
            ProtoMsrv.Frame signIn = obj.Panel.Process(obj.PanelSession, new ProtoMsrv.Frame(++_panelSeq, 0, (byte)DeviceCmd.SignIn, 0, data.Buffer));
            return signIn.Status == (byte)MsrvCommandResult.Ok;
        }

        /// <summary>Object state: bit r - section r armed</summary>
        private static int State(ServerObject obj)
        {
            int state = 0;
            for (int r = 0; r < obj.Panel.RazdelCount && r < 24; r++)
                if (obj.Panel.GetGuard(r) != 0)
                    state |= 1 << r;
            return state;
        }

        /// <summary>Dynamic state: bit 0 - the panel is online</summary>
        private static int DynamicState(ServerObject obj)
        {
            return obj.IsOnline ? 1 : 0;
        }

        #endregion

        #region Records (the layouts MS_*.LoadBytes and MD_ObjectData.LoadBytes read)

        /// <summary>
        /// Record fields as MS_Base reads them: Int32 and double little-endian, strings and data as
        /// Int32 length and bytes (text in Windows-1251), time as 8 bytes
        /// </summary>
        private class Records
        {
            private readonly List<byte> _bytes = new List<byte>();

            public void Int32(int value) { _bytes.AddRange(BitConverter.GetBytes(value)); }

            public void Double(double value) { _bytes.AddRange(BitConverter.GetBytes(value)); }

            public void String(string value)
            {
                byte[] text = Encoding.GetEncoding(1251).GetBytes(value ?? "");
                Int32(text.Length);
                _bytes.AddRange(text);
            }

            public void Data(byte[] value)
            {
                Int32(value.Length);
                _bytes.AddRange(value);
            }

            public void Time(DateTime value)
            {
                _bytes.Add((byte)value.Second);
                _bytes.Add((byte)value.Minute);
                _bytes.Add((byte)value.Hour);
                _bytes.Add((byte)value.Day);
                _bytes.Add((byte)value.Month);
                _bytes.AddRange(BitConverter.GetBytes((short)value.Year));
                _bytes.Add(0);
            }

            public byte[] ToArray() { return _bytes.ToArray(); }
        }

        /// <summary>Numbering of versions before it was restarted at 2.0 (4.6 .. 4.9)</summary>
        private bool IsBeforeVersionDecrease
        {
            get { return _version >= 0x00040000; }
        }

        private void WriteObjectMD(Records r, ServerObject obj)
        {
            bool before = IsBeforeVersionDecrease;
            r.Int32(obj.Id);
            r.Int32(obj.Id);                        // number
            r.Int32(obj.Group);
            r.Int32((int)obj.Panel.Serial);         // device number
            r.Int32(0);                             // external number
            r.Int32((int)_id);                      // server id
            r.Int32(0);                             // track length
            r.Int32(0);                             // image type
            r.Int32(0);                             // object type
            r.Int32((int)obj.Panel.Typ);            // device type
            r.Int32(0);                             // flags
            r.String(obj.Name);
            r.String("");                           // description
            r.String(obj.Settings);
            r.Data(new byte[0]);
            r.String("");                           // object info
            r.String("");                           // owner info
            r.Int32(0);                             // map region
            r.Int32(0);                             // map region flags
            r.Int32(0);                             // schedule interval
            if ((before && _version >= 0x00020001) || (!before && _version >= 0x00020000))
            {
                r.String("");                       // phone info
                r.String("");                       // IMEI
                r.String("");                       // phone
            }
            if ((before && _version >= 0x00020002) || (!before && _version >= 0x00020000))
            {
                r.String("");                       // route info
                r.String("");                       // route state
            }
            r.Int32(State(obj));
            r.Int32(-1);                            // state mask
            r.Int32(DynamicState(obj));
            for (int valid = 0; valid < 2; valid++)
            {
                // The last position, then the last invalid one: none here
                r.Double(0);                        // latitude
                r.Double(0);                        // longitude
                r.Time(obj.Capture);
                r.Double(0);                        // speed
                r.Double(0);                        // course
                r.Int32(0);                         // satellites
                r.Int32(0);
                r.Int32(0);
            }
            if (_version >= 0x00020001)
            {
                r.Int32(0);
                r.Int32(0);
            }
        }

        private void WriteGroup(Records r, ServerGroup group)
        {
            r.Int32(group.Id);
            r.Int32(0);                             // type
            r.String(group.Name);
            r.String("");                           // description
            r.String("");                           // settings
            r.Int32(0);                             // auto process
            r.Int32((int)_id);                      // server id
            r.Int32(group.Id);                      // number
            r.Int32(0);                             // external number
            if (_version >= 0x00040009)
                r.Int32((int)_id);                  // server id, second version
        }

        private void WriteDevice(Records r, ServerObject obj)
        {
            r.Int32(obj.Id);
            r.Int32((int)obj.Panel.Serial);         // number
            r.Int32((int)obj.Panel.Typ);
            r.Int32(0);                             // flags
            r.String(obj.Panel.Typ.ToString() + " " + obj.Panel.Serial);
            r.String("");                           // description
            r.String(obj.Panel.LinkPass);
            if (_version != 0x00040006 && _version != 0x00040007)
                r.String("");
            r.String("");                           // settings
            r.String("");                           // info
            r.Data(new byte[0]);
            r.Int32(DynamicState(obj));
            r.Time(obj.Capture);
            if (_version >= 0x00040009)
                r.Int32((int)_id);                  // origin server id
        }

        #endregion
    }
}
