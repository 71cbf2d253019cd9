// A plain stand-in for a panel (not the product, not a real device): it speaks the panel
// protocol ProtoMsrv (see src/SharpLib/ProtoMsrv.cs) over TCP on 127.0.0.1, over a serial device
// path, and over HTTP for the web kind (POST /msrv with "Authorization: Bearer <token>").
// It keeps what a panel keeps and answers from that state: configuration block bytes by
// (RS-485 address, block type), diagnostic and service answer bytes by (address, type), time,
// guard state per section, relays, loop states, battery hours, journal records by bank, firmware
// images by module address (taken packet by packet and checked as src/SharpLib/Sbin.cs
// describes), the key secret, Touch Memory keys touched on a reader, Bluetooth devices and
// temperature sensors it "sees", analog inputs. The diagnostics that show its own state (guard,
// loops, outputs, clock, reader) are made from that state (PanelStandIn.Diag.cs); the version
// block, and each block nobody has written, from its type and version (PanelStandIn.Config.cs).
// It refuses a wrong link password and an HTTP request without the token it was given.
// Tests start it in-process (new PanelStandIn(...), StartTcp / StartSerial / StartHttp, Stop);
// `dotnet run --project stubs/DeviceStandIn -- --help` runs it on its own.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SharpLib;

namespace DeviceStandIn
{
    /// <summary>
    /// Session of one link (TCP connection, serial port, or the HTTP endpoint)
    /// </summary>
    public class StandInSession
    {
        public bool IsSignedIn;
        public int SignInBoot;
        public byte[] Nonce;
        /// <summary>HTTP requests are signed in by the token, not by SignIn</summary>
        public bool IsWeb;
    }

    public partial class PanelStandIn : IDisposable
    {
        private readonly object _state = new object();

        private MirevelDeviceTyp _typ;
        private uint _serial;
        private string _linkPass;
        private byte _verHi = 1, _verLo = 0, _verLit = 0, _hwRev = 1, _swRev = 1;
        private ushort _verBase = 1;
        private int _boot;

        /// <summary>Modules answering by RS-485 address, with their types (0 - the panel)</summary>
        private readonly Dictionary<int, MirevelDeviceTyp> _modules = new Dictionary<int, MirevelDeviceTyp>();
        private readonly Dictionary<(int, int), byte[]> _blocks = new Dictionary<(int, int), byte[]>();
        private readonly Dictionary<(int, int), List<byte>> _blockParts = new Dictionary<(int, int), List<byte>>();
        private readonly Dictionary<(int, int), byte[]> _diag = new Dictionary<(int, int), byte[]>();
        private readonly Dictionary<(int, int), byte[]> _service = new Dictionary<(int, int), byte[]>();
        private readonly Dictionary<int, int> _guard = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> _relays = new Dictionary<int, bool>();
        private readonly Dictionary<int, uint> _batteryHours = new Dictionary<int, uint>();
        private readonly Dictionary<int, List<byte[]>> _journal = new Dictionary<int, List<byte[]>>();
        private readonly Dictionary<int, byte[]> _firmware = new Dictionary<int, byte[]>();
        /// <summary>Header of the firmware being received (null - no write in progress)</summary>
        private SbinHeader _sbinHeader;
        private int _sbinAddr;
        private byte[] _sbinImage;
        private int _sbinReceived;
        private int _sbinNext;
        private readonly List<(byte[] Mac, string Name)> _bluetooth = new List<(byte[], string)>();
        private readonly List<ulong> _temperatureSensors = new List<ulong>();
        private readonly Dictionary<int, (float Value, float Real)> _analogIn = new Dictionary<int, (float, float)>();
        private readonly Dictionary<(int, int), float> _analogIn2 = new Dictionary<(int, int), float>();
        private float[] _telemEx = new float[0];
        private TimeSpan _timeOffset = TimeSpan.Zero;
        private bool _isBluetoothSearching;
        private bool _isTemperatureSearching;
        private bool _isKeysSecretPrepared;
        private byte[] _keysSecret;
        private uint _ktsVibroPower;
        private int _restartCount;
        private int _factoryCount;

        public const string FACTORY_LINK_PASS = "11111";

        public PanelStandIn(MirevelDeviceTyp typ, uint serial, string linkPass)
        {
            _typ = typ;
            _serial = serial;
            _linkPass = linkPass;
            _modules[0] = typ;
            RazdelCount = 4;
            RelayCount = 8;
        }

        #region State seen and set by the host

        public MirevelDeviceTyp Typ { get { return _typ; } }
        public uint Serial { get { return _serial; } }
        public string LinkPass { get { lock (_state) return _linkPass; } set { lock (_state) _linkPass = value; } }
        /// <summary>Sections (razdel) 0..RazdelCount-1 can be armed</summary>
        public int RazdelCount { get; set; }
        /// <summary>Outputs 0..RelayCount-1 can be switched</summary>
        public int RelayCount { get; set; }

        public void SetVersion(byte hi, byte lo, byte lit, ushort verBase, byte hwRev, byte swRev)
        {
            lock (_state) { _verHi = hi; _verLo = lo; _verLit = lit; _verBase = verBase; _hwRev = hwRev; _swRev = swRev; }
        }

        /// <summary>
        /// A module of type typ answering on the RS-485 address (0, the panel, always answers;
        /// Unknow - a module without a type: no factory blocks, only the ones written to it)
        /// </summary>
        public void AddModule(int addr, MirevelDeviceTyp typ = MirevelDeviceTyp.Unknow) { lock (_state) _modules[addr] = typ; }

        /// <summary>A module given as ADDR[:TYPE] (TYPE - a MirevelDeviceTyp name or number)</summary>
        public static (int Addr, MirevelDeviceTyp Typ) ParseModule(string text)
        {
            string[] parts = text.Split(':');
            return (int.Parse(parts[0]), parts.Length > 1 ? Enum.Parse<MirevelDeviceTyp>(parts[1]) : MirevelDeviceTyp.Unknow);
        }

        /// <summary>The bytes the panel answers for the block (null - it has no such block)</summary>
        public byte[] GetBlock(int addr, DeviceBlockBaseTyp typ)
        {
            lock (_state) return (byte[])BlockBytes(addr, (int)typ)?.Clone();
        }

        /// <summary>
        /// The block's bytes (null - the panel has no such block, as firmware without it). A
        /// version block sets the panel's version (SetVersion) instead.
        /// </summary>
        public void SetBlock(int addr, DeviceBlockBaseTyp typ, byte[] bytes)
        {
            DeviceBlockVersion version = new DeviceBlockVersion();
            if (typ == DeviceBlockBaseTyp.Version && version.Write(bytes))
                SetVersion(version.Hi, version.Lo, version.Lit, version.Base, version.HwRev, version.SwRev);
            else
                lock (_state) _blocks[(addr, (int)typ)] = (byte[])bytes?.Clone();
        }

        /// <summary>
        /// Bytes of a diagnostic block (code MirevelDiagBlockTyp) the panel reports; the panel puts
        /// its own state over them where it keeps one (PanelStandIn.Diag.cs)
        /// </summary>
        public void SetDiag(int addr, byte typ, byte[] bytes) { lock (_state) _diag[(addr, typ)] = (byte[])bytes.Clone(); }

        /// <summary>Answer bytes of a service request (code MirevelServiceBlockTyp)</summary>
        public void SetService(int addr, byte typ, byte[] bytes) { lock (_state) _service[(addr, typ)] = (byte[])bytes.Clone(); }

        /// <summary>Guard state of a section: 0 disarmed, 1 armed</summary>
        public int GetGuard(int razdel) { lock (_state) return _guard.TryGetValue(razdel, out int s) ? s : 0; }

        public bool GetRelay(int index) { lock (_state) return _relays.TryGetValue(index, out bool on) && on; }

        public uint GetBatteryHours(int addr) { lock (_state) return _batteryHours.TryGetValue(addr, out uint h) ? h : 0; }

        public void SetBatteryHours(int addr, uint hours) { lock (_state) _batteryHours[addr] = hours; }

        /// <summary>The panel's clock</summary>
        public DateTime Now
        {
            get { lock (_state) return DateTime.Now + _timeOffset; }
            set { lock (_state) _timeOffset = value - DateTime.Now; }
        }

        public int RestartCount { get { lock (_state) return _restartCount; } }
        public int FactoryCount { get { lock (_state) return _factoryCount; } }
        public uint KtsVibroPower { get { lock (_state) return _ktsVibroPower; } }
        public byte[] KeysSecret { get { lock (_state) return _keysSecret; } }

        /// <summary>The firmware image last written to the module at addr (null - none)</summary>
        public byte[] GetFirmware(int addr) { lock (_state) return _firmware.TryGetValue(addr, out byte[] image) ? (byte[])image.Clone() : null; }

        public void AddJournalRecord(int bank, byte[] record)
        {
            lock (_state)
            {
                if (!_journal.TryGetValue(bank, out List<byte[]> list))
                    _journal[bank] = list = new List<byte[]>();
                list.Add((byte[])record.Clone());
            }
        }

        /// <summary>
        /// A journal record in the layout of ProtoMsrv (counter 0 - a record without number,
        /// gps "" - without coordinates)
        /// </summary>
        public void AddJournalRecord(int bank, uint counter, DateTime time, string text, string gps)
        {
            ByteList record = new ByteList();
            record.AddByte32(counter);
            record.AddByte16((ushort)time.Year);
            record.AddByte8((byte)time.Month);
            record.AddByte8((byte)time.Day);
            record.AddByte8((byte)time.Hour);
            record.AddByte8((byte)time.Minute);
            record.AddByte8((byte)time.Second);
            byte[] textBytes = Encoding.UTF8.GetBytes(text);
            record.AddByte8((byte)textBytes.Length);
            record.AddBufferLimited(textBytes, textBytes.Length);
            byte[] gpsBytes = Encoding.UTF8.GetBytes(gps);
            record.AddByte8((byte)gpsBytes.Length);
            record.AddBufferLimited(gpsBytes, gpsBytes.Length);
            AddJournalRecord(bank, record.Buffer);
        }

        public List<byte[]> GetJournal(int bank)
        {
            lock (_state) return _journal.TryGetValue(bank, out List<byte[]> list) ? new List<byte[]>(list) : new List<byte[]>();
        }

        /// <summary>A Bluetooth device in range (6-byte MAC)</summary>
        public void AddBluetooth(byte[] mac, string name) { lock (_state) _bluetooth.Add(((byte[])mac.Clone(), name)); }

        /// <summary>A 1-Wire temperature sensor on the bus (ROM code)</summary>
        public void AddTemperatureSensor(ulong rom) { lock (_state) _temperatureSensors.Add(rom); }

        public void SetAnalogIn(int input, float value, float real) { lock (_state) _analogIn[input] = (value, real); }

        public void SetAnalogIn2(int group, int input, float value) { lock (_state) _analogIn2[(group, input)] = value; }

        /// <summary>Temperatures of the external telemetry sensors</summary>
        public void SetTelemEx(float[] values) { lock (_state) _telemEx = (float[])values.Clone(); }

        #endregion

        #region Protocol

        /// <summary>
        /// Answer to one request frame of a session
        /// </summary>
        public ProtoMsrv.Frame Process(StandInSession session, ProtoMsrv.Frame request)
        {
            lock (_state)
            {
                MsrvCommandResult status;
                byte[] data = null;
                try
                {
                    status = Execute(session, request, out data);
                }
                catch (IndexOutOfRangeException)
                {
                    status = MsrvCommandResult.BadFormat;
                    data = null;
                }
                catch (ArgumentException)
                {
                    status = MsrvCommandResult.BadFormat;
                    data = null;
                }
                catch (StandInError e)
                {
                    status = MsrvCommandResult.Error;
                    data = Encoding.UTF8.GetBytes(e.Message);
                }
                return new ProtoMsrv.Frame(request.Seq, request.Addr, request.Cmd, (byte)status, data);
            }
        }

        private class StandInError : Exception
        {
            public StandInError(string text) : base(text) { }
        }

        private MsrvCommandResult Execute(StandInSession session, ProtoMsrv.Frame request, out byte[] answer)
        {
            answer = null;
            int addr = request.Addr;
            DeviceCmd cmd = (DeviceCmd)request.Cmd;
            ByteList data = new ByteList(request.Data);
            ByteList result = new ByteList();

            // An empty slot of a Sibir terminal: the terminal answers the version request itself
            bool isSlotVersion = _typ == MirevelDeviceTyp.Sibir_100 && (addr == 129 || addr == 130)
                && cmd == DeviceCmd.ReadBlock && request.Data.Length > 0 && request.Data[0] == (byte)DeviceBlockBaseTyp.Version;
            if (!_modules.ContainsKey(addr) && !isSlotVersion)
                return MsrvCommandResult.DevNoAnswer;

            // Commands without sign-in
            if (cmd == DeviceCmd.Ping)
                return MsrvCommandResult.Ok;
            if (cmd == DeviceCmd.GetNonce)
            {
                session.Nonce = RandomNumberGenerator.GetBytes(ProtoMsrv.NONCE_SIZE);
                answer = session.Nonce;
                return MsrvCommandResult.Ok;
            }
            if (cmd == DeviceCmd.SignIn)
            {
                byte mode = data.GetByte8();
                byte[] payload = data.GetBuffer(request.Data.Length - 1);
                bool isRight;
                if (mode == ProtoMsrv.SIGN_IN_PLAIN)
                    isRight = Encoding.UTF8.GetString(payload) == _linkPass;
                else if (mode == ProtoMsrv.SIGN_IN_ENCRYPTED)
                {
                    isRight = session.Nonce != null && Mem.Compare(payload, ProtoMsrv.SignInHash(session.Nonce, _linkPass));
                    session.Nonce = null;
                }
                else
                    return MsrvCommandResult.BadFormat;
                if (!isRight)
                {
                    session.IsSignedIn = false;
                    return MsrvCommandResult.WrongPassword;
                }
                session.IsSignedIn = true;
                session.SignInBoot = _boot;
                result.AddByte16((ushort)_typ);
                result.AddByte32(_serial);
                result.AddByte8(_verHi);
                result.AddByte8(_verLo);
                result.AddByte8(_verLit);
                result.AddByte16(_verBase);
                result.AddByte8(_hwRev);
                result.AddByte8(_swRev);
                answer = result.Buffer;
                return MsrvCommandResult.Ok;
            }

            bool isSignedIn = session.IsWeb || (session.IsSignedIn && session.SignInBoot == _boot);
            if (!isSignedIn)
                return MsrvCommandResult.NotSignedIn;

            switch (cmd)
            {
                case DeviceCmd.SignOut:
                    session.IsSignedIn = false;
                    return MsrvCommandResult.Ok;

                case DeviceCmd.ReadBlock:
                    {
                        int typ = data.GetByte8();
                        int part = (sbyte)data.GetByte8();
                        int parts = data.GetByte8();
                        byte[] bytes = BlockBytes(addr, typ);
                        if (bytes == null)
                            return MsrvCommandResult.UnknownBlock;
                        answer = ProtoMsrv.GetPart(bytes, part, parts);
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.WriteBlock:
                    {
                        int typ = data.GetByte8();
                        int part = (sbyte)data.GetByte8();
                        int parts = data.GetByte8();
                        byte[] bytes = data.GetBuffer(request.Data.Length - 3);
                        if (part < 0 || parts <= 1)
                        {
                            if (bytes.Length == 0)
                                throw new StandInError("Пустой блок " + ((DeviceBlockBaseTyp)typ).ToText());
                            _blocks[(addr, typ)] = bytes;
                            return MsrvCommandResult.Ok;
                        }
                        if (part == 0)
                            _blockParts[(addr, typ)] = new List<byte>();
                        if (!_blockParts.TryGetValue((addr, typ), out List<byte> collected))
                            throw new StandInError("Нет начала блока " + ((DeviceBlockBaseTyp)typ).ToText());
                        collected.AddRange(bytes);
                        if (part == parts - 1)
                        {
                            _blocks[(addr, typ)] = collected.ToArray();
                            _blockParts.Remove((addr, typ));
                        }
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.ReadDiag:
                    {
                        int typ = data.GetByte8();
                        int part = (sbyte)data.GetByte8();
                        int parts = data.GetByte8();
                        byte[] bytes = DiagAnswer(addr, typ);
                        if (bytes == null)
                            return MsrvCommandResult.UnknownBlock;
                        answer = ProtoMsrv.GetPart(bytes, part, parts);
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.ReadService:
                    {
                        int typ = data.GetByte8();
                        byte[] bytes = ServiceAnswer(addr, typ, data);
                        if (bytes == null)
                            return MsrvCommandResult.UnknownBlock;
                        answer = bytes;
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.SetGuard:
                    {
                        int razdel = data.GetByte8();
                        int state = data.GetByte8();
                        if (razdel >= RazdelCount)
                            throw new StandInError("Раздел " + (razdel + 1) + " не существует");
                        _guard[razdel] = state;
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.SetRele:
                    {
                        int index = data.GetByte16();
                        bool on = data.GetByte8() != 0;
                        if (index >= RelayCount)
                            throw new StandInError("Выход " + (index + 1) + " не существует");
                        _relays[index] = on;
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.SetTime:
                    {
                        DateTime time = new DateTime(data.GetByte16(), data.GetByte8(), data.GetByte8(), data.GetByte8(), data.GetByte8(), data.GetByte8());
                        _timeOffset = time - DateTime.Now;
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.Restart:
                    // Every session has to sign in again after the restart
                    _restartCount++;
                    _boot++;
                    return MsrvCommandResult.Ok;

                case DeviceCmd.Factory:
                    _factoryCount++;
                    _boot++;
                    _blocks.Clear();
                    _blockParts.Clear();
                    _guard.Clear();
                    _relays.Clear();
                    _keysSecret = null;
                    _linkPass = FACTORY_LINK_PASS;
                    return MsrvCommandResult.Ok;

                case DeviceCmd.BatteryHoursGet:
                    result.AddByte32(_batteryHours.TryGetValue(addr, out uint hours) ? hours : 0);
                    answer = result.Buffer;
                    return MsrvCommandResult.Ok;

                case DeviceCmd.BatteryHoursSet:
                    _batteryHours[addr] = data.GetByte32();
                    return MsrvCommandResult.Ok;

                case DeviceCmd.KeysSecretWrite:
                    {
                        int stage = data.GetByte8();
                        if (stage == 1)
                        {
                            _isKeysSecretPrepared = true;
                            return MsrvCommandResult.Ok;
                        }
                        if (stage != 2)
                            return MsrvCommandResult.BadFormat;
                        byte[] secret = data.GetBuffer(8);
                        if (!_isKeysSecretPrepared)
                            throw new StandInError("Запись секрета не подготовлена");
                        _keysSecret = secret;
                        _isKeysSecretPrepared = false;
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.SearchBluetooth:
                    // The first request starts the search, the next one gets what is in range
                    if (!_isBluetoothSearching)
                    {
                        _isBluetoothSearching = true;
                        return MsrvCommandResult.InProgress;
                    }
                    _isBluetoothSearching = false;
                    for (int i = 0; i < MirevelDeviceConnect.BLUETOOTH_SEARCH_COUNT; i++)
                    {
                        byte[] mac = i < _bluetooth.Count ? _bluetooth[i].Mac : new byte[BluetoothMac.SIZE];
                        byte[] name = Encoding.UTF8.GetBytes(i < _bluetooth.Count ? _bluetooth[i].Name : "");
                        result.AddBufferLimited(mac, BluetoothMac.SIZE);
                        result.AddByte8((byte)name.Length);
                        result.AddBufferLimited(name, name.Length);
                    }
                    answer = result.Buffer;
                    return MsrvCommandResult.Ok;

                case DeviceCmd.SearchTemperatureSensors:
                    if (!_isTemperatureSearching)
                    {
                        _isTemperatureSearching = true;
                        return MsrvCommandResult.InProgress;
                    }
                    _isTemperatureSearching = false;
                    for (int i = 0; i < MirevelDeviceConnect.TEMPERATURE_SENSORS_COUNT; i++)
                    {
                        ulong rom = i < _temperatureSensors.Count ? _temperatureSensors[i] : 0;
                        result.AddByte32((uint)rom);
                        result.AddByte32((uint)(rom >> 32));
                    }
                    answer = result.Buffer;
                    return MsrvCommandResult.Ok;

                case DeviceCmd.SibAnalogIn:
                    {
                        int input = data.GetByte8();
                        _analogIn.TryGetValue(input, out (float Value, float Real) v);
                        result.AddFloat(v.Value);
                        result.AddFloat(v.Real);
                        answer = result.Buffer;
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.SibAnalogIn2:
                    {
                        int group = data.GetByte8();
                        int input = data.GetByte8();
                        _analogIn2.TryGetValue((group, input), out float v);
                        result.AddFloat(v);
                        answer = result.Buffer;
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.TelemExDiag:
                    result.AddByte8((byte)_telemEx.Length);
                    foreach (float t in _telemEx)
                        result.AddFloat(t);
                    answer = result.Buffer;
                    return MsrvCommandResult.Ok;

                case DeviceCmd.KtsVibroTest:
                    _ktsVibroPower = data.GetByte32();
                    return MsrvCommandResult.Ok;

                case DeviceCmd.SbinPacket:
                    answer = SbinPacket(addr, request.Data);
                    return MsrvCommandResult.Ok;

                case DeviceCmd.JournalRead:
                    {
                        int bank = data.GetByte8();
                        CheckJournalBank(bank);
                        int first = (int)data.GetByte32();
                        int count = data.GetByte16();
                        List<byte[]> records = _journal.TryGetValue(bank, out List<byte[]> list) ? list : new List<byte[]>();
                        result.AddByte32((uint)records.Count);
                        for (int i = first; i < records.Count && i < first + count; i++)
                        {
                            result.AddByte16((ushort)records[i].Length);
                            result.AddBufferLimited(records[i], records[i].Length);
                        }
                        answer = result.Buffer;
                        return MsrvCommandResult.Ok;
                    }

                case DeviceCmd.JournalClear:
                    {
                        int bank = data.GetByte8();
                        CheckJournalBank(bank);
                        _journal.Remove(bank);
                        return MsrvCommandResult.Ok;
                    }
            }
            return MsrvCommandResult.UnknownCmd;
        }

        /// <summary>
        /// Only the journals of the panel's type (MirevelDeviceModelConst.GetJournals) exist
        /// </summary>
        private void CheckJournalBank(int bank)
        {
            if (!MirevelDeviceModelConst.GetJournals(_typ).Exists(j => j.Bank == bank))
                throw new StandInError("Журнала с банком " + bank + " нет");
        }

        /// <summary>
        /// The loader: takes a firmware packet (layout and checks in Sbin's description) and
        /// answers its result and number. After the last packet of a good image the module keeps
        /// it; the panel (address 0) restarts with the image's version, and a new base version
        /// resets its configuration.
        /// </summary>
        private byte[] SbinPacket(int addr, byte[] packet)
        {
            if (packet.Length < 4)
                return SbinAnswer(SbinResult.FormatWrong, 0);
            ByteList data = new ByteList(packet);
            ushort num = data.GetByte16();
            int length = packet.Length - 2;
            if (ProtoMsrv.Crc16(packet, 0, length) != (packet[length] | (packet[length + 1] << 8)))
                return SbinAnswer(SbinResult.CrcWrong, num);

            if (num == Sbin.HEADER_PACKET_NUM)
            {
                // A header starts the write again
                _sbinHeader = null;
                if (packet.Length != 2 + 2 + SbinHeader.SIZE + 2)
                    return SbinAnswer(SbinResult.FormatWrong, num);
                byte flags = data.GetByte8();
                int target = data.GetByte8();
                SbinHeader header = SbinHeader.FromBytes(packet, 4);
                if (header == null)
                    return SbinAnswer(SbinResult.FormatWrong, num);
                if (target != addr)
                    return SbinAnswer(SbinResult.AddrWrong, num);
                if (header.DeviceTyp != _typ)
                    return SbinAnswer(SbinResult.DeviceWrong, num);
                if (header.ProcRev != 0 && header.ProcRev != _hwRev)
                    return SbinAnswer(SbinResult.ProcRevWrong, num);
                if (header.VerBase != _verBase && (flags & Sbin.FLAG_FORCE_VER_BASE_CHANGE) == 0)
                    return SbinAnswer(SbinResult.BaseWrong, num);
                _sbinHeader = header;
                _sbinAddr = addr;
                _sbinImage = new byte[header.SoftSize];
                _sbinReceived = 0;
                _sbinNext = 0;
                return SbinAnswer(SbinResult.Ok, num);
            }

            if (_sbinHeader == null || addr != _sbinAddr || num != _sbinNext)
                return SbinAnswer(SbinResult.OrderWrong, num);
            if (packet.Length < 2 + 4 + 1 + 2)
                return SbinAnswer(SbinResult.FormatWrong, num);
            uint address = data.GetByte32();
            byte[] bytes = data.GetBuffer(packet.Length - 8);
            if (address != _sbinHeader.ImageAddr + (uint)_sbinReceived || _sbinReceived + bytes.Length > _sbinImage.Length)
                return SbinAnswer(SbinResult.AddrWrong, num);
            Array.Copy(bytes, 0, _sbinImage, _sbinReceived, bytes.Length);
            _sbinReceived += bytes.Length;
            _sbinNext++;
            if (_sbinReceived < _sbinImage.Length)
                return SbinAnswer(SbinResult.Ok, num);

            SbinHeader done = _sbinHeader;
            _sbinHeader = null;
            if (Sbin.Crc32(_sbinImage, 0, _sbinImage.Length) != done.ImageCrc)
                return SbinAnswer(SbinResult.ImageCrcWrong, num);
            _firmware[addr] = _sbinImage;
            if (addr == 0)
            {
                // Restart with the new firmware: every session signs in again
                _verHi = done.VerHi;
                _verLo = done.VerLo;
                _verLit = done.VerLit;
                if (done.VerBase != _verBase)
                {
                    _verBase = done.VerBase;
                    _blocks.Clear();
                    _blockParts.Clear();
                }
                _boot++;
            }
            return SbinAnswer(SbinResult.Ok, num);
        }

        private static byte[] SbinAnswer(SbinResult result, ushort num)
        {
            return new byte[] { (byte)result, (byte)num, (byte)(num >> 8) };
        }

        #endregion
    }
}
