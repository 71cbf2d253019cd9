/*
 * Holds the settings of one output and converts them to and from a 24-byte little-endian record.
 * Most properties forward to the CommonBlockOutput in _commonDataBlock, and only the two reaction
 * values are stored locally. Getting Buffer builds a record through Read, and setting it parses
 * one through Write. The delay in seconds travels as a mask, start, factor and repeat group,
 * encoded by TimeToFactors and decoded by FactorsToTime.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SharpLib
{
    public class DeviceBlockOutput
    {
        /// <summary>
        /// Matches the bytes Read emits: tactic 1, three 32-bit words 12, repeat 1, invert and
        /// control 2, two reactions 2, padding 6, which totals 24.
        /// </summary>
        public const int TOTAL_SIZE = 24;

        /// <summary>
        /// The forwarding properties use this field without a null check, so it must be assigned
        /// before any of them is read or set.
        /// </summary>
        CommonBlockOutput _commonDataBlock;
        OutputReaction _reactionShl;
        OutputReaction _reactionBtn;

        public CommonBlockOutput CommonDataBlock
        {
            get { return _commonDataBlock; }
            set { _commonDataBlock = value; }
        }

        /// <summary>
        /// The forwarding properties are left out of XML output because their values are serialized
        /// once, through CommonDataBlock.
        /// </summary>
        [XmlIgnore]
        public int Index
        {
            get { return _commonDataBlock.Index; }
            set { _commonDataBlock.Index = value; }
        }
        [XmlIgnore]
        public string Name
        {
            get { return _commonDataBlock.Name; }
            set { _commonDataBlock.Name = value; }
        }
        [XmlIgnore]
        public OutputTactic Tactic
        {
            get { return _commonDataBlock.Tactic; }
            set { _commonDataBlock.Tactic = value; }
        }
        [XmlIgnore]
        public List<string> TacticItems
        {
            get { return _commonDataBlock.TacticItems; }
            set { _commonDataBlock.TacticItems = value; }
        }
        [XmlIgnore]
        public byte Invert
        {
            get { return _commonDataBlock.Invert; }
            set { _commonDataBlock.Invert = value; }
        }
        [XmlIgnore]
        public Visibility InvertVisible
        {
            get { return _commonDataBlock.InvertVisible; }
            set { _commonDataBlock.InvertVisible = value; }
        }
        [XmlIgnore]
        public byte Control
        {
            get { return _commonDataBlock.Control; }
            set { _commonDataBlock.Control = value; }
        }
        [XmlIgnore]
        public Visibility ControlVisible
        {
            get { return _commonDataBlock.ControlVisible; }
            set { _commonDataBlock.ControlVisible = value; }
        }
        [XmlIgnore]
        public uint TermoIndex
        {
            get { return _commonDataBlock.TermoIndex; }
            set { _commonDataBlock.TermoIndex = value; }
        }
        [XmlIgnore]
        public uint TermoGid
        {
            get { return _commonDataBlock.TermoGid; }
            set { _commonDataBlock.TermoGid = value; }
        }
        [XmlIgnore]
        public uint TermoIndexEx
        {
            get { return _commonDataBlock.TermoIndexEx; }
            set { _commonDataBlock.TermoIndexEx = value; }
        }
        [XmlIgnore]
        public bool IsTelemExSupported
        {
            get { return _commonDataBlock.IsTelemExSupported; }
            set { _commonDataBlock.IsTelemExSupported = value; }
        }
        [XmlIgnore]
        public short TermoMin
        {
            get { return _commonDataBlock.TermoMin; }
            set { _commonDataBlock.TermoMin = value; }
        }
        [XmlIgnore]
        public short TermoMax
        {
            get { return _commonDataBlock.TermoMax; }
            set { _commonDataBlock.TermoMax = value; }
        }
        /// <summary>
        /// Each get builds a new array. A set overwrites Tactic, DelaySec, Invert, Control and both
        /// reactions, and leaves Index, Name and the Termo fields unchanged.
        /// </summary>
        [XmlIgnore]
        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }
        [XmlIgnore]
        public uint DelaySec
        {
            get { return _commonDataBlock.DelaySec; }
            set { _commonDataBlock.DelaySec = value; }
        }

        public OutputReaction ReactionShl
        {
            get { return _reactionShl; }
            set { _reactionShl = value; }
        }
        public OutputReaction ReactionBtn
        {
            get { return _reactionBtn; }
            set { _reactionBtn = value; }
        }
        [XmlIgnore]
        public bool IsOutSirenOnExit
        {
            get { return _commonDataBlock.IsOutSirenOnExit; }
            set { _commonDataBlock.IsOutSirenOnExit = value; }
        }
        [XmlIgnore]
        public bool IsOutSirenOnEntrance
        {
            get { return _commonDataBlock.IsOutSirenOnEntrance; }
            set { _commonDataBlock.IsOutSirenOnEntrance = value; }
        }

        public DeviceBlockOutput()
        {
            // Must come first, because the IsOutSiren setters below write through this object.
            CommonDataBlock = new CommonBlockOutput();

            ReactionShl = OutputReaction.No;
            ReactionBtn = OutputReaction.No;
            IsOutSirenOnExit = false;
            IsOutSirenOnEntrance = false;
        }

        /// <summary>
        /// Index and Name are not reset. DelaySec becomes UInt32.MaxValue, which TimeToFactors
        /// encodes as the Control pattern rather than as a number of seconds.
        /// </summary>
        public void Factory()
        {
            Tactic = OutputTactic.Unknow;
            DelaySec = UInt32.MaxValue;
            Invert = 0x00;
            InvertVisible = Visibility.Collapsed;
            Control = 0x00;
            ControlVisible = Visibility.Collapsed;
            // Empties the existing list in place instead of replacing it, so any holder of the
            // same list sees it cleared.
            TacticItems.Clear();
            
            TermoIndex = 0;
            TermoGid = 0;
            TermoIndexEx = 0;
            IsTelemExSupported = false;
            TermoMin = 0x00;
            TermoMax = 0x00;

            ReactionShl = OutputReaction.No;
            ReactionBtn = OutputReaction.No;
            IsOutSirenOnExit = false;
            IsOutSirenOnEntrance = false;
        }

        byte[] Read()
        {
            UInt32 mask = 0x00;
            UInt32 maskStart = 0x00;
            UInt32 factor = 0x00;
            byte repeat = 0x00;
            // For example, a DelaySec of 30 yields mask 2, maskStart 2, factor 300 and repeat 0.
            TimeToFactors(DelaySec, ref mask, ref maskStart, ref factor, ref repeat);

            ByteList blst = new ByteList();

            blst.AddByte8((byte)Tactic);
            blst.AddByte32(mask, Endianess.Little);
            blst.AddByte32(maskStart, Endianess.Little);
            blst.AddByte32(factor, Endianess.Little);
            blst.AddByte8(repeat);

            blst.AddByte8(Invert);
            blst.AddByte8(Control);

            byte reactionShl = 0x00;
            byte reactionBtn = 0x00;

            // Each enum value is truncated to one byte, so it must fit in 0 to 255 to survive the
            // round trip.
            reactionShl = (byte)ReactionShl;
            reactionBtn = (byte)ReactionBtn;

            blst.AddByte8(reactionShl);
            blst.AddByte8(reactionBtn);

            /*== резерв ==============*/
            blst.AddByte8(0x00);
            // These zero bytes fill the record out to TOTAL_SIZE.
            blst.AddByte8(0x00);
            blst.AddByte8(0x00);
            blst.AddByte8(0x00);
            blst.AddByte8(0x00);
            blst.AddByte8(0x00);

            return blst.Buffer;
        }
        /// <summary>
        /// Fields are consumed in the exact order Read writes them. Any change to one method's
        /// layout must be repeated in the other.
        /// </summary>
        void Write(byte[] buffer)
        {
            ByteList blst = new ByteList(buffer);

            Tactic = (OutputTactic)blst.GetByte8();
            UInt32 mask = blst.GetByte32(Endianess.Little);
            UInt32 maskStart = blst.GetByte32(Endianess.Little);
            UInt32 factor = blst.GetByte32(Endianess.Little);
            byte repeat = blst.GetByte8();
            // The four delay fields are decoded together, because only their combination tells a
            // special value from a plain number of seconds.
            DelaySec = FactorsToTime(mask, maskStart, factor, repeat);
            Invert = blst.GetByte8();
            Control = blst.GetByte8();

            byte reactionShl = 0x00, reactionBtn = 0x00;

            reactionShl = blst.GetByte8();
            reactionBtn = blst.GetByte8();

            /*== резерв ==============*/
            blst.GetByte8();
            blst.GetByte8();
            blst.GetByte8();
            blst.GetByte8();
            blst.GetByte8();
            blst.GetByte8();

            // Casting to the enum does not check the value, so a byte with no named member is kept
            // as an unnamed OutputReaction value.
            ReactionShl = (OutputReaction)reactionShl;
            ReactionBtn = (OutputReaction)reactionBtn;
        }

        /// <summary>
        /// Maps three special delays to fixed patterns: 0 means Never, 0xFFFFFFFE means Always and
        /// 0xFFFFFFFF means Control. Every other value is treated as seconds.
        /// </summary>
        void TimeToFactors(uint tim, ref uint mask, ref uint maskStart, ref uint factor, ref byte repeat)
        {
            if (0 == tim)
            {//Never
              
                mask = 0x01;
                maskStart = 0x01;
                factor = 10;
                repeat = 0x01;

                return;
            } 
            if (0xFFFFFFFE == tim)
            {//Always
               
                mask = 0x01;
                maskStart = 0x02;
                factor = 5;
                repeat = 0x01;

                return;
            }
            if (0xFFFFFFFF == tim)
            {//Control
               
                mask = 0x01;
                maskStart = 0x01;
                factor = 1;
                repeat = 0x01;

                return;
            }

            mask = 0x02;
            maskStart = 0x02;
            // Stores tenths of a second. Values above 429,496,729 exceed uint range when
            // multiplied by 10, so they cannot round-trip.
            factor = tim * 10;
            repeat = 0x00;
        }
        /// <summary>
        /// Reverses TimeToFactors. A pattern decodes to a special value only when all four fields
        /// match it exactly.
        /// </summary>
        uint FactorsToTime(uint mask, uint maskStart, uint factor, byte repeat)
        {
            if (0x01 == mask && 0x01 == maskStart && 10 == factor && 0x01 == repeat)
            {//Never
               
                return 0;
            }
            if (0x01 == mask && 0x02 == maskStart && 5 == factor && 0x01 == repeat)
            {//Always
               
                return 0xFFFFFFFE;
            }
            if (0x01 == mask && 0x01 == maskStart && 1 == factor && 0x01 == repeat)
            {//Control
               
                return 0xFFFFFFFF;

            }

            // Any other pattern is read as tenths of a second, whatever its mask, start and
            // repeat. Integer division drops the remainder, so factor 305 gives 30. A plain
            // 1-second delay encodes as factor 10 with mask 2, so it fails the Never test and
            // correctly returns 1.
            return factor / 10;
        }
    }
}
