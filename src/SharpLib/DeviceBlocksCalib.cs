/*
 * Models calibration tables as fixed byte blocks that are read from and written to a device.
 * MirevelCalibPair packs one input point and its real point into 8 bytes. CommonBlockCalib lays
 * out a header plus 17 pairs, in either a 142-byte or a 139-byte form chosen by TotalSize. Each
 * DeviceBlockSibCalib class owns one CommonBlockCalib, stamps its table and block numbers in the
 * constructor, and forwards the base class's OnFactory, OnRead, OnWrite and OnSetVerDevice hooks
 * to it. Incoming buffers whose header numbers differ from the stamped ones are ignored. The
 * firmware version either picks the layout or marks a block unsupported.
 */
using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// One calibration point: the Single taken as input and the Single it maps to, together
    /// serialized as 8 bytes.
    /// </summary>
    public class MirevelCalibPair
    {
        /// <summary>
        /// Two 4-byte Single values, with PointIn written first and PointReal second.
        /// </summary>
        public const Int32 TOTAL_SIZE = 8;

        private Single _pointIn;
        private Single _pointReal;

        public Single PointIn
        {
            get { return _pointIn; }
            set { _pointIn = value; }
        }

        public Single PointReal
        {
            get { return _pointReal; }
            set { _pointReal = value; }
        }

        /// <summary>
        /// Hidden from XmlSerializer, so the XML form keeps only PointIn and PointReal. Each get
        /// builds a new array through Read, and each set parses one through Write.
        /// </summary>
        [XmlIgnore]
        public Byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        public MirevelCalibPair()
        {
        }

        /// <summary>
        /// Resets both points to zero. CommonBlockCalib.Factory calls this for every pair.
        /// </summary>
        public void Factory()
        {
            PointIn = 0;
            PointReal = 0;
        }

        private Byte[] Read()
        {
            ByteList list = new ByteList();
            list.AddFloat(PointIn);
            list.AddFloat(PointReal);
            return list.Buffer;
        }

        /// <summary>
        /// Reads the two floats in the same order Read writes them, so a buffer produced by Read
        /// round-trips to the same values.
        /// </summary>
        private void Write(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            PointIn = list.GetFloat();
            PointReal = list.GetFloat();
        }
    }

    /// <summary>
    /// Holds the header and 17 calibration pairs for one block of a calibration table. TotalSize
    /// chooses the byte layout that both directions of Buffer use.
    /// </summary>
    public class CommonBlockCalib
    {
        /// <summary>
        /// 142 = TableNum 1 + TableEna 1 + PointsCount 2 + TableNumBlock 1 + Reserved 1 + 17 pairs
        /// × 8 bytes (136).
        /// </summary>
        public const Int32 TOTAL_SIZE_142 = (1 + 1 + 2 + 1 + 1 + 8 * 17);
        /// <summary>
        /// 139 = TableNum 1 + PointsCount 2 + 136 bytes of pairs. This shorter layout has no enable
        /// flag, block number or reserved byte.
        /// </summary>
        public const Int32 TOTAL_SIZE_139 = (1 + 2 + 8 * 17);

        private const Int32 RESERVED_SIZE = 1;

        /// <summary>
        /// Read and Write treat TOTAL_SIZE_142 as the long layout and every other value as the
        /// 139-byte layout. Only DeviceBlockSibCalib_0_0 rejects values other than the two
        /// constants.
        /// </summary>
        private Int32 _totalSize;
        private Byte _tableNum;
        private Boolean _tableEna;
        private UInt16 _pointsCount;
        private Byte _tableNumBlock;
        private Byte[] _reserved;
        /// <summary>
        /// The constructor creates 17 entries, matching the 17 in both size constants. Read and
        /// Write walk the whole array regardless of PointsCount.
        /// </summary>
        private MirevelCalibPair[] _pair;

        public Int32 TotalSize
        {
            get { return _totalSize; }
            set { _totalSize = value; }
        }

        public Byte TableNum
        {
            get { return _tableNum; }
            set { _tableNum = value; }
        }

        public Boolean TableEna
        {
            get { return _tableEna; }
            set { _tableEna = value; }
        }

        public UInt16 PointsCount
        {
            get { return _pointsCount; }
            set { _pointsCount = value; }
        }

        public Byte TableNumBlock
        {
            get { return _tableNumBlock; }
            set { _tableNumBlock = value; }
        }

        public Byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        public MirevelCalibPair[] Pair
        {
            get { return _pair; }
            set { _pair = value; }
        }

        [XmlIgnore]
        public Byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        /// <summary>
        /// Starts in the 142-byte layout with 17 zeroed pairs. Owners set TableNum and
        /// TableNumBlock after construction.
        /// </summary>
        public CommonBlockCalib()
        {
            TotalSize = TOTAL_SIZE_142;
            Reserved = new byte[RESERVED_SIZE];
            Pair = new MirevelCalibPair[17];
            for (int i = 0; i < Pair.Length; ++i)
                Pair[i] = new MirevelCalibPair();
        }

        /// <summary>
        /// Restores the defaults but leaves TotalSize, TableNum and TableNumBlock as they are, so
        /// the block keeps its identity and layout. The default PointsCount of 15 covers the first
        /// 15 of the 17 pairs.
        /// </summary>
        public void Factory()
        {
            Reserved = new byte[RESERVED_SIZE];
            TableEna = false;
            PointsCount = 15;
            for (int i = 0; i < Pair.Length; ++i)
                Pair[i].Factory();
        }

        /// <summary>
        /// Builds the outgoing bytes in the layout chosen by TotalSize, with PointsCount
        /// little-endian. Example: table 1, block 2 with TableEna true and PointsCount 15 starts 1,
        /// 1, 15, 0, 2, then the reserved byte.
        /// </summary>
        private Byte[] Read()
        {
            ByteList list = new ByteList();
            list.AddByte8(TableNum);
            if (TotalSize == TOTAL_SIZE_142)
            {
                list.AddByte8((Byte)(TableEna ? 1 : 0));
                list.AddByte16(PointsCount, Endianess.Little);
                list.AddByte8(TableNumBlock);
                list.AddBufferLimited(Reserved, RESERVED_SIZE);
            }
            else
            {
                list.AddByte16(PointsCount, Endianess.Little);
            }
            // All 17 pairs are written, including those beyond PointsCount, so the length stays
            // fixed.
            for (int i = 0; i < Pair.Length; ++i)
                list.AddBufferLimited(Pair[i].Buffer, MirevelCalibPair.TOTAL_SIZE);
            return list.Buffer;
        }

        /// <summary>
        /// Parses an incoming buffer in the same layout. It accepts the buffer only when the header
        /// names this table and, in the 142-byte layout, this block as well.
        /// </summary>
        private void Write(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            if (TotalSize == TOTAL_SIZE_142)
            {
                Byte t = list.GetByte8();
                Boolean te = (list.GetByte8()) == 0 ? false : true;
                UInt16 pc = list.GetByte16(Endianess.Little);
                Byte tnb = list.GetByte8();
                // On a mismatch the method returns before assigning anything, so a buffer for
                // another table or block leaves every field, including all pairs, unchanged.
                if (t != TableNum || tnb != TableNumBlock)
                    return;
                TableEna = te;
                PointsCount = pc;
                // Incoming counts above 64 are capped here. For example, 100 becomes 64 while 40
                // is kept. The 139-byte branch below caps at 17 instead.
                if (PointsCount > 64)
                    PointsCount = 64;
                // TableNumBlock is not assigned from the buffer because it was just checked to be
                // equal.
                Reserved = list.GetBuffer(RESERVED_SIZE);
            }
            else
            {
                Byte t = list.GetByte8();
                if (t != TableNum)
                    return;
                PointsCount = list.GetByte16(Endianess.Little);
                if (PointsCount > 17)
                    PointsCount = 17;
            }
            // Pairs are taken from the buffer in order, 8 bytes each, for all 17 slots.
            for (int i = 0; i < Pair.Length; ++i)
                Pair[i].Buffer = list.GetBuffer(MirevelCalibPair.TOTAL_SIZE);
        }
    }

    /// <summary>
    /// Table 0, block 0. Unlike the other blocks, it switches between the 142-byte and 139-byte
    /// layouts by firmware version instead of being marked unsupported.
    /// </summary>
    public class DeviceBlockSibCalib_0_0 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_0_0()
            : base(DeviceBlockBaseTyp.SibCalib_0_0)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 0;
            CommonBlock.TableNumBlock = 0;
        }

        /// <summary>
        /// After the common defaults, enables the table and fills the first PointsCount pairs (15
        /// after Factory) with identity points. For example, Pair[3] becomes (3, 3), while Pair[15]
        /// and Pair[16] stay zero from Factory.
        /// </summary>
        protected override void OnFactory()
        {
            CommonBlock.Factory();
            CommonBlock.TableEna = true;
            for (int i = 0; i < CommonBlock.PointsCount; ++i)
            {
                CommonBlock.Pair[i].PointIn = i;
                CommonBlock.Pair[i].PointReal = i;
            }
        }

        protected override Byte[] OnRead()
        {
            // Any other TotalSize makes OnRead return null, and OnWrite return false, instead of
            // producing or consuming bytes.
            if (CommonBlock.TotalSize != CommonBlockCalib.TOTAL_SIZE_142 && CommonBlock.TotalSize != CommonBlockCalib.TOTAL_SIZE_139)
                return null;
            ByteList list = new ByteList();
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlock.TotalSize);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            if (CommonBlock.TotalSize != CommonBlockCalib.TOTAL_SIZE_142 && CommonBlock.TotalSize != CommonBlockCalib.TOTAL_SIZE_139)
                return false;
            ByteList list = new ByteList(buffer);
            // Takes exactly TotalSize bytes from the incoming buffer, so OnSetVerDevice must have
            // set the size for the connected firmware before a transfer, or the layouts will not
            // line up.
            CommonBlock.Buffer = list.GetBuffer(CommonBlock.TotalSize);
            return true;
        }

        /// <summary>
        /// Resets to 142 first so the layout is recomputed whenever the version is set. Firmware
        /// below 1.6.97 gets the 139-byte layout.
        /// </summary>
        protected override void OnSetVerDevice()
        {
            CommonBlock.TotalSize = CommonBlockCalib.TOTAL_SIZE_142;
            if (IsVerBelow(1, 6, 97))
                CommonBlock.TotalSize = CommonBlockCalib.TOTAL_SIZE_139;
        }
    }

    /// <summary>
    /// Table 0, block 1, always in the 142-byte layout. It is marked unsupported on firmware below
    /// 1.6.97.
    /// </summary>
    public class DeviceBlockSibCalib_0_1 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_0_1()
            : base(DeviceBlockBaseTyp.SibCalib_0_1)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 0;
            CommonBlock.TableNumBlock = 1;
        }

        /// <summary>
        /// Plain defaults only: unlike block 0 of each table, no identity points are filled, so the
        /// pairs stay zero.
        /// </summary>
        protected override void OnFactory()
        {
            CommonBlock.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            // Uses the 142 constant directly because this block never changes TotalSize from its
            // constructor value.
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            // Resetting to true first lets a later call with a newer version re-enable the block.
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 0, block 2. It has the same shape as block 1 but stamps TableNumBlock 2, so only
    /// buffers whose header names block 2 are accepted.
    /// </summary>
    public class DeviceBlockSibCalib_0_2 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_0_2()
            : base(DeviceBlockBaseTyp.SibCalib_0_2)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 0;
            CommonBlock.TableNumBlock = 2;
        }

        protected override void OnFactory()
        {
            CommonBlock.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // Takes 142 bytes from the buffer. The header check in CommonBlockCalib discards them
            // if they belong to another table or block.
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 0, block 3. It uses the same 1.6.97 rule as blocks 1 and 2 of this table.
    /// </summary>
    public class DeviceBlockSibCalib_0_3 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_0_3()
            : base(DeviceBlockBaseTyp.SibCalib_0_3)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 0;
            CommonBlock.TableNumBlock = 3;
        }

        protected override void OnFactory()
        {
            CommonBlock.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // A buffer shorter than 142 bytes depends on how ByteList.GetBuffer handles it; this
            // method returns true either way.
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 1, block 0. Its support threshold is 1.5.97, lower than the 1.6.97 used by the other
    /// blocks of table 1.
    /// </summary>
    public class DeviceBlockSibCalib_1_0 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_1_0()
            : base(DeviceBlockBaseTyp.SibCalib_1_0)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 1;
            CommonBlock.TableNumBlock = 0;
        }

        /// <summary>
        /// Fills identity points like table 0, block 0, but TableEna stays false as Factory leaves
        /// it.
        /// </summary>
        protected override void OnFactory()
        {
            CommonBlock.Factory();
            for (int i = 0; i < CommonBlock.PointsCount; ++i)
            {
                CommonBlock.Pair[i].PointIn = i;
                CommonBlock.Pair[i].PointReal = i;
            }
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            // Firmware that fails the 1.6.97 check but passes this 1.5.97 one can use this block,
            // while blocks 1 to 3 of table 1 are reported unsupported.
            if (IsVerBelow(1, 5, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 1, block 1. It uses the 142-byte layout with the 1.6.97 support threshold.
    /// </summary>
    public class DeviceBlockSibCalib_1_1 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_1_1()
            : base(DeviceBlockBaseTyp.SibCalib_1_1)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 1;
            CommonBlock.TableNumBlock = 1;
        }

        protected override void OnFactory()
        {
            // Pairs stay zero after factory reset, unlike block 0 of this table.
            CommonBlock.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 1, block 2. Only buffers whose header carries table 1 and block 2 are applied.
    /// </summary>
    public class DeviceBlockSibCalib_1_2 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_1_2()
            : base(DeviceBlockBaseTyp.SibCalib_1_2)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 1;
            CommonBlock.TableNumBlock = 2;
        }

        protected override void OnFactory()
        {
            CommonBlock.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 1, block 3. It uses the same layout and version rule as blocks 1 and 2 of table 1.
    /// </summary>
    public class DeviceBlockSibCalib_1_3 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_1_3()
            : base(DeviceBlockBaseTyp.SibCalib_1_3)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 1;
            CommonBlock.TableNumBlock = 3;
        }

        protected override void OnFactory()
        {
            CommonBlock.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // A buffer carrying another table or block number is read but leaves this block
            // unchanged, yet the method still returns true.
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 2, block 0. Like table 1, block 0, it fills identity points with TableEna false and
    /// uses the 1.5.97 threshold.
    /// </summary>
    public class DeviceBlockSibCalib_2_0 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_2_0()
            : base(DeviceBlockBaseTyp.SibCalib_2_0)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 2;
            CommonBlock.TableNumBlock = 0;
        }

        protected override void OnFactory()
        {
            // Factory sets PointsCount to 15 first, so the loop below fills Pair[0] to Pair[14]
            // with (i, i).
            CommonBlock.Factory();
            for (int i = 0; i < CommonBlock.PointsCount; ++i)
            {
                CommonBlock.Pair[i].PointIn = i;
                CommonBlock.Pair[i].PointReal = i;
            }
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 5, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 2, block 1. It uses the 142-byte layout and is unsupported below 1.6.97.
    /// </summary>
    public class DeviceBlockSibCalib_2_1 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_2_1()
            : base(DeviceBlockBaseTyp.SibCalib_2_1)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 2;
            CommonBlock.TableNumBlock = 1;
        }

        protected override void OnFactory()
        {
            // Only the shared defaults apply here; pairs are zeroed and TableEna is false.
            CommonBlock.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 2, block 2. It follows the same layout, header check and 1.6.97 support rule as block
    /// 1 of this table.
    /// </summary>
    public class DeviceBlockSibCalib_2_2 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_2_2()
            : base(DeviceBlockBaseTyp.SibCalib_2_2)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 2;
            CommonBlock.TableNumBlock = 2;
        }

        protected override void OnFactory()
        {
            CommonBlock.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // The 142 bytes are applied only if their header names table 2 and block 2.
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            // Set to true first, then cleared for firmware below 1.6.97, so each version change
            // gives a fresh result.
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }
}
