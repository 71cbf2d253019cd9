using System;

namespace SharpLib
{
    /// <summary>
    /// Блок, поля которого программа не правит: он хранит байты устройства как есть (DATA_SIZE
    /// байт), прочитанное из устройства записывается обратно и переносится шаблоном без изменений.
    /// </summary>
    public abstract class DeviceBlockRaw : DeviceBlockBase
    {
        public const int DATA_SIZE = 64;

        private byte[] _data;

        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        protected DeviceBlockRaw(DeviceBlockBaseTyp typ)
            : base(typ)
        {
            Data = new byte[DATA_SIZE];
        }

        protected override void OnFactory()
        {
            Data = new byte[DATA_SIZE];
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddBufferLimited(Data, DATA_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            Data = list.GetBuffer(DATA_SIZE);
            return true;
        }
    }
}
