/*
 * Nine calibration blocks, one per table and block number, each wrapping a CommonBlockCalib that
 * its constructor tags with TableNum and TableNumBlock. OnRead and OnWrite pass the wrapped
 * object's Buffer through as a fixed TOTAL_SIZE_142 image, and OnFactory delegates to
 * CommonBlockCalib.Factory. Only the block 0 classes, for tables 3 and 4, then set every pair's
 * PointIn and PointReal to its index. OnSetVerDevice sets IsSupportedByFirmware from the device
 * firmware version. Each class keeps its own CommonBlockCalib, so no state is shared between them.
 */
using System;

namespace SharpLib
{
    // Calibration blocks of tables 2 (block 3), 3 and 4 of the first kind. They use
    // CommonBlockCalib from DeviceBlocksCalib.cs and follow the rules of tables 1 and 2 there:
    // block 0 of a table is supported from firmware 1.5.97 and factory-loaded with the identity
    // ramp, blocks 1 to 3 are supported from 1.6.97, and every block uses the 142-byte layout.

    /// <summary>
    /// Table 2, block 3. Like the other blocks 1 to 3 of a table, the layout is fixed at 142
    /// bytes and firmware below 1.6.97 marks the block unsupported.
    /// </summary>
    public class DeviceBlockSibCalib_2_3 : DeviceBlockBase
    {
        /// <summary>
        /// Created in the constructor. OnFactory, OnRead and OnWrite dereference it without a null
        /// check, so a null assigned through the setter makes them throw.
        /// </summary>
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_2_3()
            : base(DeviceBlockBaseTyp.SibCalib_2_3)
        {
            // TableNum and TableNumBlock are set only here; an object assigned later through
            // CommonBlock keeps whatever numbers it already carries.
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 2;
            CommonBlock.TableNumBlock = 3;
        }

        protected override void OnFactory()
        {
            CommonBlock.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            // AddBufferLimited emits exactly TOTAL_SIZE_142 bytes, cutting a longer Buffer and
            // zero-filling a shorter one, so the image length does not depend on CommonBlockCalib.
            list.AddBufferLimited(CommonBlock.Buffer, CommonBlockCalib.TOTAL_SIZE_142);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // Only the first TOTAL_SIZE_142 bytes reach CommonBlockCalib; bytes after them are
            // left unread, and the method returns true once GetBuffer returns.
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            // Setting true before the check lets a later call with newer firmware undo a false
            // left by an earlier call with an older version.
            IsSupportedByFirmware = true;
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 3, block 0. Like blocks 1_0 and 2_0 it is factory-loaded with the identity ramp,
    /// with TableEna left false, and firmware below 1.5.97 marks it unsupported.
    /// </summary>
    public class DeviceBlockSibCalib_3_0 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_3_0()
            : base(DeviceBlockBaseTyp.SibCalib_3_0)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 3;
            CommonBlock.TableNumBlock = 0;
        }

        protected override void OnFactory()
        {
            CommonBlock.Factory();
            // The loop runs after Factory, so the index mapping replaces whatever Factory left in
            // the pairs. For i = 5, Pair[5] gets PointIn 5 and PointReal 5, so every input point
            // maps to itself. Pair must hold at least PointsCount entries.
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
            // The received table replaces the factory mapping as it is, with no further
            // processing.
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            // The threshold is 1.5.97 rather than 1.6.97, so firmware at or above 1.5.97 but below
            // 1.6.97 leaves IsSupportedByFirmware true for this block and false for blocks 3_1 to
            // 3_3.
            if (IsVerBelow(1, 5, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 3, block 1. Like the other blocks 1 to 3 of a table, the layout is fixed at 142
    /// bytes and firmware below 1.6.97 marks the block unsupported.
    /// </summary>
    public class DeviceBlockSibCalib_3_1 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_3_1()
            : base(DeviceBlockBaseTyp.SibCalib_3_1)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 3;
            // Block 1 of table 3. Unlike block 0, its OnFactory leaves the pairs as
            // CommonBlockCalib.Factory sets them.
            CommonBlock.TableNumBlock = 1;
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
            // Reads exactly the 142-byte layout that OnRead writes, so a round trip keeps the
            // image size.
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            // Firmware below 1.6.97 clears the flag; the flag is reset to true first on every
            // call.
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 3, block 2: the same fixed 142-byte image and 1.6.97 firmware threshold as block 3_1,
    /// with TableNumBlock 2.
    /// </summary>
    public class DeviceBlockSibCalib_3_2 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_3_2()
            : base(DeviceBlockBaseTyp.SibCalib_3_2)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 3;
            CommonBlock.TableNumBlock = 2;
        }

        protected override void OnFactory()
        {
            // No pair mapping follows Factory here; only the block 0 classes add one.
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
    /// Table 3, block 3, the last block of the table; it differs from 3_2 only in TableNumBlock.
    /// </summary>
    public class DeviceBlockSibCalib_3_3 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_3_3()
            : base(DeviceBlockBaseTyp.SibCalib_3_3)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 3;
            CommonBlock.TableNumBlock = 3;
        }

        protected override void OnFactory()
        {
            CommonBlock.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            // Same packing as the other blocks: the image is cut or zero-padded to TOTAL_SIZE_142.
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
    /// Table 4, block 0. Like blocks 1_0 and 2_0 it is factory-loaded with the identity ramp,
    /// with TableEna left false, and firmware below 1.5.97 marks it unsupported.
    /// </summary>
    public class DeviceBlockSibCalib_4_0 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_4_0()
            : base(DeviceBlockBaseTyp.SibCalib_4_0)
        {
            CommonBlock = new CommonBlockCalib();
            // Table 4, block 0. This class and the one for block 3_0 are the only ones here whose
            // OnFactory rewrites the pairs.
            CommonBlock.TableNum = 4;
            CommonBlock.TableNumBlock = 0;
        }

        protected override void OnFactory()
        {
            CommonBlock.Factory();
            // Identity mapping written after Factory, as for block 3_0: index 0 maps to 0, index 1
            // to 1, and so on up to PointsCount - 1.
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
            // The block 0 threshold is 1.5.97, one minor version below the 1.6.97 used by blocks
            // 4_1 to 4_3.
            if (IsVerBelow(1, 5, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 4, block 1, with the 142-byte layout and the 1.6.97 threshold shared by every non-zero
    /// block in this file.
    /// </summary>
    public class DeviceBlockSibCalib_4_1 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_4_1()
            : base(DeviceBlockBaseTyp.SibCalib_4_1)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 4;
            CommonBlock.TableNumBlock = 1;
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
            // Below 1.6.97 the block is reported unsupported, even though its layout matches block
            // 4_0.
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }

    /// <summary>
    /// Table 4, block 2; same members as 4_1, with TableNumBlock 2.
    /// </summary>
    public class DeviceBlockSibCalib_4_2 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_4_2()
            : base(DeviceBlockBaseTyp.SibCalib_4_2)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 4;
            CommonBlock.TableNumBlock = 2;
        }

        protected override void OnFactory()
        {
            // Factory alone defines the initial table content for this block.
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
    /// Table 4, block 3; same members as 4_1, with TableNumBlock 3.
    /// </summary>
    public class DeviceBlockSibCalib_4_3 : DeviceBlockBase
    {
        private CommonBlockCalib _commonBlock;

        public CommonBlockCalib CommonBlock
        {
            get { return _commonBlock; }
            set { _commonBlock = value; }
        }

        public DeviceBlockSibCalib_4_3()
            : base(DeviceBlockBaseTyp.SibCalib_4_3)
        {
            CommonBlock = new CommonBlockCalib();
            CommonBlock.TableNum = 4;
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
            // The wrapped object's Buffer setter receives the slice, and CommonBlockCalib decides
            // how to split the bytes into pairs.
            CommonBlock.Buffer = list.GetBuffer(CommonBlockCalib.TOTAL_SIZE_142);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsSupportedByFirmware = true;
            // Each call recomputes the flag from scratch, so calling it again after the device
            // version changes gives a current answer.
            if (IsVerBelow(1, 6, 97))
                IsSupportedByFirmware = false;
        }
    }
}
