/*
 * Wraps a single MirevelPhonePoint: the block's bytes are that object's Buffer, limited to
 * MirevelPhonePoint.TOTAL_SIZE. Factory defaults, and the layout of the phone numbers inside,
 * belong to MirevelPhonePoint.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Канал данных: номера телефонов, с которых принимаются входящие DATA звонки. Раскладка:
    /// PointIncom, MirevelPhonePoint.TOTAL_SIZE байт.
    /// </summary>
    public class DeviceBlockData : DeviceBlockBase
    {
        public const Int32 TOTAL_SIZE = MirevelPhonePoint.TOTAL_SIZE;

        private MirevelPhonePoint _pointIncom;

        public MirevelPhonePoint PointIncom
        {
            get { return _pointIncom; }
            set { _pointIncom = value; }
        }

        public DeviceBlockData()
            : base(DeviceBlockBaseTyp.Data)
        {
            // OnFactory and OnRead use PointIncom without a null check, so it is created here.
            PointIncom = new MirevelPhonePoint();
        }

        protected override void OnFactory()
        {
            PointIncom.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            // The limit keeps this block at exactly TOTAL_SIZE bytes, whatever the length of the
            // Buffer that PointIncom returns.
            list.AddBufferLimited(PointIncom.Buffer, MirevelPhonePoint.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // Unlike the Dallas block, there is no length check before reading here.
            PointIncom.Buffer = list.GetBuffer(MirevelPhonePoint.TOTAL_SIZE);
            return true;
        }
    }
}
