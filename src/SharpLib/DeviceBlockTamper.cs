/*
 * Holds the one-byte tamper-control setting and converts it to and from the block image: OnRead
 * packs Flag as a single byte, OnWrite takes the first byte of the received buffer, and OnFactory
 * resets Flag to 0.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Блок тампера: один байт - контроль тампера (1 - включен, 0 - выключен)
    /// </summary>
    public class DeviceBlockTamper : DeviceBlockBase
    {
        public const int TOTAL_SIZE = 1;

        private byte _flag;

        public byte Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        public DeviceBlockTamper()
            : base(DeviceBlockBaseTyp.Tamper)
        {
        }

        protected override void OnFactory()
        {
            Flag = 0;
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8(Flag);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // Only the first byte is read; any bytes after it are ignored.
            Flag = list.GetByte8();
            return true;
        }
    }
}
