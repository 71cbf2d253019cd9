/*
 * Converts the security-tactic settings between the 37-byte device image and the object model.
 * OnRead packs three booleans into one flags byte and writes inputs, then outputs, as four-byte
 * records with little-endian 16-bit times. OnWrite parses the same order back into the In and Out
 * objects that the constructor creates once. OnFactory builds a complete default setup through
 * SetIn and SetOut. Two computed properties compare the device firmware against fixed version
 * thresholds through the base class method IsVerBelow.
 */
using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Блок тактики (охрана). Раскладка (TOTAL_SIZE байт): режим охраны (1), идентификация (1),
    /// задержка постановки (2), задержка снятия (2), признаки (1: FLAG_*), режимы блокировки по
    /// тревоге шлейфа и КТС (по 1), IN_COUNT входов по 4 байта и OUT_COUNT выходов по 4 байта:
    /// тактика (1), инверсия (1), время (2). Режимы блокировки передаются всегда; ПО ниже
    /// REACTION_VER_* их не использует, ПО ниже PULSE_VER_* не поддерживает импульсный вход.
    /// </summary>
    public class DeviceBlockSibTactic : DeviceBlockBase
    {
        public const int IN_COUNT = 4;
        public const int OUT_COUNT = 3;
        public const int IN_SIZE = 4;
        public const int OUT_SIZE = 4;
        /// <summary>
        /// 37 bytes in all. The header fields fill offsets 0-8, input i starts at 9 + 4*i and
        /// output i at 25 + 4*i, so the last output takes bytes 33-36.
        /// </summary>
        public const int TOTAL_SIZE = 1 + 1 + 2 + 2 + 1 + 1 + 1 + IN_COUNT * IN_SIZE + OUT_COUNT * OUT_SIZE;

        /// <summary>
        /// Only these three bits are decoded. OnWrite drops any other bit of the flags byte, and
        /// OnRead writes such bits back as zero.
        /// </summary>
        public const byte FLAG_TOW = 0x01;
        public const byte FLAG_NOT_CONTROL_FUEL = 0x02;
        public const byte FLAG_CONTROL_BAT = 0x04;

        /// <summary>
        /// This is the version threshold (1.8.0) for IsReactionShlKtsSupported. OnRead and OnWrite
        /// never consult it, so the two reaction bytes are present whatever the firmware.
        /// </summary>
        public const int REACTION_VER_MAJOR = 1;
        public const int REACTION_VER_MINOR = 8;
        public const int REACTION_VER_BUILD = 0;

        /// <summary>
        /// This is the version threshold (1.7.0) for IsPulseInSupported, and likewise it changes no
        /// byte of the layout.
        /// </summary>
        public const int PULSE_VER_MAJOR = 1;
        public const int PULSE_VER_MINOR = 7;
        public const int PULSE_VER_BUILD = 0;

        private SibirMasterTactic _masterTactic;
        private IdentTyp _ident;
        private ushort _timeOn;
        private ushort _timeOff;
        private bool _tow;
        private bool _notControlFuel;
        private bool _controlBat;
        private SibirReactionMode _reactionShl;
        private SibirReactionMode _reactionKts;
        private DeviceBlockSibTacticIn[] _in;
        private DeviceBlockSibTacticOut[] _out;

        public SibirMasterTactic MasterTactic
        {
            get { return _masterTactic; }
            set { _masterTactic = value; }
        }

        public IdentTyp Ident
        {
            get { return _ident; }
            set { _ident = value; }
        }

        /// <summary>
        /// Время задержки при постановке на охрану, с
        /// </summary>
        public ushort TimeOn
        {
            get { return _timeOn; }
            set { _timeOn = value; }
        }

        /// <summary>
        /// Время задержки при снятии с охраны, с
        /// </summary>
        public ushort TimeOff
        {
            get { return _timeOff; }
            set { _timeOff = value; }
        }

        /// <summary>
        /// Контроль буксировки
        /// </summary>
        public bool Tow
        {
            get { return _tow; }
            set { _tow = value; }
        }

        /// <summary>
        /// Не контролировать уровень топлива при выключенном зажигании
        /// </summary>
        public bool NotControlFuel
        {
            get { return _notControlFuel; }
            set { _notControlFuel = value; }
        }

        /// <summary>
        /// Контроль АКБ при выключенном зажигании
        /// </summary>
        public bool ControlBat
        {
            get { return _controlBat; }
            set { _controlBat = value; }
        }

        /// <summary>
        /// Режим блокировки по тревоге в охранном шлейфе
        /// </summary>
        public SibirReactionMode ReactionShl
        {
            get { return _reactionShl; }
            set { _reactionShl = value; }
        }

        /// <summary>
        /// Режим блокировки по тревоге КТС
        /// </summary>
        public SibirReactionMode ReactionKts
        {
            get { return _reactionKts; }
            set { _reactionKts = value; }
        }

        public DeviceBlockSibTacticIn[] In
        {
            get { return _in; }
            set { _in = value; }
        }

        public DeviceBlockSibTacticOut[] Out
        {
            get { return _out; }
            set { _out = value; }
        }

        /// <summary>
        /// Режимы блокировки по тревоге шлейфа и КТС поддерживаются ПО устройства
        /// </summary>
        [XmlIgnore]
        public bool IsReactionShlKtsSupported
        {
            // True exactly when IsVerBelow(1, 8, 0) returns false.
            get { return !IsVerBelow(REACTION_VER_MAJOR, REACTION_VER_MINOR, REACTION_VER_BUILD); }
        }

        /// <summary>
        /// Импульсный режим второго входа поддерживается ПО устройства
        /// </summary>
        [XmlIgnore]
        public bool IsPulseInSupported
        {
            // True exactly when IsVerBelow(1, 7, 0) returns false.
            get { return !IsVerBelow(PULSE_VER_MAJOR, PULSE_VER_MINOR, PULSE_VER_BUILD); }
        }

        public DeviceBlockSibTactic()
            : base(DeviceBlockBaseTyp.SibTactic)
        {
            In = new DeviceBlockSibTacticIn[IN_COUNT];
            for (int i = 0; i < In.Length; i++)
                In[i] = new DeviceBlockSibTacticIn();
            Out = new DeviceBlockSibTacticOut[OUT_COUNT];
            for (int i = 0; i < Out.Length; i++)
                Out[i] = new DeviceBlockSibTacticOut();
        }

        /// <summary>
        /// Заводские значения - режим совместной работы со штатной сигнализацией, с теми же
        /// входами и выходами, что ставит вкладка тактики при выборе этого режима.
        /// </summary>
        protected override void OnFactory()
        {
            // Both delays default to 10 s, and both reaction modes start at NotUse whatever the
            // firmware version.
            MasterTactic = SibirMasterTactic.StuffOnly;
            Ident = IdentTyp.None;
            TimeOn = 10;
            TimeOff = 10;
            Tow = false;
            NotControlFuel = false;
            ControlBat = false;
            ReactionShl = SibirReactionMode.NotUse;
            ReactionKts = SibirReactionMode.NotUse;

            // Every input slot (0-3) and every output slot (0-2) is set here, so after OnFactory
            // no input or output keeps a value from an earlier read.
            SetIn(0, InputTactic.StaffMode, 100);
            SetIn(1, InputTactic.Guard, 500);
            SetIn(2, InputTactic.PressButton, 10);
            SetIn(3, InputTactic.Ignition, 100);

            SetOut(0, OutputTactic.SibirIgnition, 10);
            SetOut(1, OutputTactic.SibirPump, 10);
            SetOut(2, OutputTactic.SibirMode, 10);
        }

        /// <summary>
        /// OnFactory uses this to reset one input in place. The index must be below In.Length, and
        /// Invert is always cleared.
        /// </summary>
        private void SetIn(int index, InputTactic tactic, ushort time)
        {
            In[index].Tactic = tactic;
            In[index].Invert = false;
            In[index].Time = time;
        }

        private void SetOut(int index, OutputTactic tactic, ushort time)
        {
            Out[index].Tactic = tactic;
            Out[index].Invert = false;
            Out[index].Time = time;
        }

        protected override Byte[] OnRead()
        {
            // The flags are built before the list so the byte can go straight into its place at
            // offset 6. Tow plus ControlBat, for example, gives 0x01 | 0x04 = 0x05.
            byte flags = 0;
            if (Tow) flags |= FLAG_TOW;
            if (NotControlFuel) flags |= FLAG_NOT_CONTROL_FUEL;
            if (ControlBat) flags |= FLAG_CONTROL_BAT;

            ByteList list = new ByteList();
            list.AddByte8((byte)MasterTactic);
            list.AddByte8((byte)Ident);
            // Little-endian: a TimeOn of 10 goes out as 0x0A, 0x00 at offsets 2 and 3.
            list.AddByte16(TimeOn, Endianess.Little);
            list.AddByte16(TimeOff, Endianess.Little);
            list.AddByte8(flags);
            list.AddByte8((byte)ReactionShl);
            list.AddByte8((byte)ReactionKts);
            // The loops run to IN_COUNT and OUT_COUNT, not to the array lengths, so In and Out
            // must hold at least that many items.
            for (int i = 0; i < IN_COUNT; i++)
            {
                list.AddByte8((byte)In[i].Tactic);
                // Invert is encoded as exactly 1 or 0.
                list.AddByte8((byte)(In[i].Invert ? 1 : 0));
                list.AddByte16(In[i].Time, Endianess.Little);
            }
            for (int i = 0; i < OUT_COUNT; i++)
            {
                list.AddByte8((byte)Out[i].Tactic);
                list.AddByte8((byte)(Out[i].Invert ? 1 : 0));
                list.AddByte16(Out[i].Time, Endianess.Little);
            }
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // The length is checked before any field changes, so a short buffer leaves the whole
            // block as it was. Extra bytes past 37 are ignored.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            MasterTactic = (SibirMasterTactic)list.GetByte8();
            Ident = (IdentTyp)list.GetByte8();
            TimeOn = list.GetByte16(Endianess.Little);
            TimeOff = list.GetByte16(Endianess.Little);
            byte flags = list.GetByte8();
            // Each mask is tested on its own: a flags byte of 0x06 sets NotControlFuel and
            // ControlBat and clears Tow.
            Tow = (flags & FLAG_TOW) != 0;
            NotControlFuel = (flags & FLAG_NOT_CONTROL_FUEL) != 0;
            ControlBat = (flags & FLAG_CONTROL_BAT) != 0;
            ReactionShl = (SibirReactionMode)list.GetByte8();
            ReactionKts = (SibirReactionMode)list.GetByte8();
            for (int i = 0; i < IN_COUNT; i++)
            {
                In[i].Tactic = (InputTactic)list.GetByte8();
                // Any nonzero byte means inverted, so a stored 2 reads as true and is written back
                // as 1.
                In[i].Invert = list.GetByte8() != 0;
                In[i].Time = list.GetByte16(Endianess.Little);
            }
            for (int i = 0; i < OUT_COUNT; i++)
            {
                // The cast does not check the enum range, so an unknown tactic code is kept as its
                // numeric value.
                Out[i].Tactic = (OutputTactic)list.GetByte8();
                Out[i].Invert = list.GetByte8() != 0;
                Out[i].Time = list.GetByte16(Endianess.Little);
            }
            return true;
        }
    }
}
