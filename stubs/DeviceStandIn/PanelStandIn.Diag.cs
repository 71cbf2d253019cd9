// Diagnostics and service requests of the panel stand-in, answered from what the panel keeps.
// A diagnostic block starts from the bytes the host gave for it (SetDiag; none - an empty
// block, if the type at the address has one: MirevelDeviceDiag of that type), and the panel puts
// its own state over them:
//   Rcd      - Mode from the guard of the first section (razdel 0, the one the read/write
//              window arms by default); armed with a violated loop - Alarm. AlarmShl: 0 when no
//              loop of the address is violated, else 1 when armed, 2 (wrong state) when disarmed
//   Shls     - the loop states of the address (SetShl)
//   Outputs  - at the panel itself (address 0): State of output i is relay i (SetRele)
//   Navigate - Datetime is the panel's clock (SetTime)
//   Touch    - the last key touched on the reader of the address (TouchKey); IsNewKey is set
//              once per touch: the next read of the block or of GetTm2 takes it
// Service requests: an answer given by the host (SetService) is sent as it is; otherwise GetTm2
// answers the newly touched key (all bytes 255 - no key touched since the last request), and
// GetShlsDiag/GetOutputsDiag/GetTamperDiag answer the diagnostic block named in the request.
using System;
using System.Collections.Generic;
using System.Reflection;
using SharpLib;

namespace DeviceStandIn
{
    public partial class PanelStandIn
    {
        private readonly Dictionary<(int, int), byte> _shls = new Dictionary<(int, int), byte>();
        private readonly Dictionary<int, byte[]> _touchKey = new Dictionary<int, byte[]>();
        private readonly HashSet<int> _touchNew = new HashSet<int>();

        /// <summary>State of loop index (from 0) of the module at addr: 0 norm, else a violation code</summary>
        public void SetShl(int addr, int index, byte state) { lock (_state) _shls[(addr, index)] = state; }

        /// <summary>A Touch Memory key (8 bytes) touched on the reader of the module at addr</summary>
        public void TouchKey(int addr, byte[] key)
        {
            lock (_state)
            {
                _touchKey[addr] = (byte[])key.Clone();
                _touchNew.Add(addr);
            }
        }

        /// <summary>
        /// Bytes of the diagnostic block typ of the module at addr (null - the panel has no such
        /// block)
        /// </summary>
        private byte[] DiagAnswer(int addr, int typ)
        {
            _diag.TryGetValue((addr, typ), out byte[] given);
            switch ((MirevelDiagBlockTyp)typ)
            {
                case MirevelDiagBlockTyp.Shls:
                    return DiagShls(addr).Read();

                case MirevelDiagBlockTyp.Rcd:
                    {
                        MirevelDiagBlockRcd rcd = new MirevelDiagBlockRcd();
                        Given(rcd, given);
                        bool isArmed = _guard.TryGetValue(0, out int guard) && guard != 0;
                        bool isViolated = Array.Exists(DiagShls(addr).ShlState, s => s != 0);
                        rcd.Mode = isArmed ? (isViolated ? DiagRcdMode.Alarm : DiagRcdMode.Armed) : DiagRcdMode.Disarmed;
                        rcd.AlarmShl = (byte)(isViolated ? (isArmed ? 1 : 2) : 0);
                        return rcd.Read();
                    }

                case MirevelDiagBlockTyp.Outputs:
                    {
                        MirevelDiagBlockOutputs outputs = new MirevelDiagBlockOutputs();
                        Given(outputs, given);
                        if (addr == 0)
                        {
                            for (int i = 0; i < outputs.Outputs.Length; i++)
                                outputs.Outputs[i].State = (byte)(_relays.TryGetValue(i, out bool on) && on ? 1 : 0);
                        }
                        return outputs.Read();
                    }

                case MirevelDiagBlockTyp.Navigate:
                    {
                        MirevelDiagBlockNavigate navigate = new MirevelDiagBlockNavigate();
                        Given(navigate, given);
                        DateTime utc = (DateTime.Now + _timeOffset).ToUniversalTime();
                        navigate.Datetime.Seconds = (uint)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                        return navigate.Read();
                    }

                case MirevelDiagBlockTyp.Touch:
                    {
                        MirevelDiagBlockTouch touch = new MirevelDiagBlockTouch();
                        Given(touch, given);
                        if (_touchKey.TryGetValue(addr, out byte[] key))
                            touch.Key.Buffer = (byte[])key.Clone();
                        touch.IsNewKey = (byte)(_touchNew.Remove(addr) ? 1 : 0);
                        return touch.Read();
                    }
            }
            if (given != null)
                return given;
            MirevelDeviceDiag diag = new MirevelDeviceDiag(ModuleTyp(addr));
            foreach (PropertyInfo property in typeof(MirevelDeviceDiag).GetProperties())
            {
                if (property.GetValue(diag) is MirevelDiagBlockBase empty && (int)empty.Typ == typ)
                    return empty.Read();
            }
            return null;
        }

        private MirevelDiagBlockShls DiagShls(int addr)
        {
            MirevelDiagBlockShls block = new MirevelDiagBlockShls();
            _diag.TryGetValue((addr, (int)MirevelDiagBlockTyp.Shls), out byte[] given);
            Given(block, given);
            foreach (KeyValuePair<(int, int), byte> shl in _shls)
            {
                if (shl.Key.Item1 == addr && shl.Key.Item2 < block.ShlState.Length)
                    block.ShlState[shl.Key.Item2] = shl.Value;
            }
            return block;
        }

        private static void Given(MirevelDiagBlockBase block, byte[] given)
        {
            if (given != null && !block.Write(given))
                throw new StandInError("Неверный блок диагностики " + block.Typ.ToText());
        }

        /// <summary>
        /// Answer to the service request typ with its data (null - the panel has no such request)
        /// </summary>
        private byte[] ServiceAnswer(int addr, int typ, ByteList data)
        {
            if (_service.TryGetValue((addr, typ), out byte[] given))
                return given;
            switch ((MirevelServiceBlockTyp)typ)
            {
                case MirevelServiceBlockTyp.GetTm2:
                    {
                        if (_touchNew.Remove(addr))
                            return (byte[])_touchKey[addr].Clone();
                        byte[] none = new byte[MirevelServiceBlockGetTm2.ANSWER_SIZE];
                        Array.Fill(none, (byte)255);
                        return none;
                    }

                case MirevelServiceBlockTyp.GetShlsDiag:
                case MirevelServiceBlockTyp.GetOutputsDiag:
                case MirevelServiceBlockTyp.GetTamperDiag:
                    return DiagAnswer(addr, data.GetByte8());
            }
            return null;
        }
    }
}
