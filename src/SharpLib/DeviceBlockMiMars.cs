using System;

namespace SharpLib
{
    /// <summary>
    /// Блок сообщений (расширенный): канал TCP/IP модуля связи терминала Сибирь. Раскладка
    /// (TOTAL_SIZE байт) начинается как у блока сообщений (DeviceBlockMi): POINTS_COUNT адресов
    /// сервера по 4 байта (основной и резервный), название оператора SIM-карты модуля
    /// (DeviceBlockMi.PROVIDER_SIZE байт); остальные RESERVED_SIZE байт программа не правит и
    /// возвращает устройству как есть. Блока имен серверов у модуля нет: адреса только числами.
    /// </summary>
    public class DeviceBlockMiMars : DeviceBlockBase
    {
        public const int POINTS_COUNT = DeviceBlockMi.POINTS_COUNT;
        public const int RESERVED_SIZE = 24;
        public const int TOTAL_SIZE = POINTS_COUNT * 4 + DeviceBlockMi.PROVIDER_SIZE + RESERVED_SIZE;

        private DeviceBlockMiPoint[] _points;
        private string _provider;
        private byte[] _reserved;

        public DeviceBlockMiPoint[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        /// <summary>
        /// Оператор SIM-карты модуля
        /// </summary>
        public string Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }

        /// <summary>
        /// Байты устройства после оператора, которые программа не правит
        /// </summary>
        public byte[] Reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        public DeviceBlockMiMars()
            : base(DeviceBlockBaseTyp.MiMars)
        {
            Points = new DeviceBlockMiPoint[POINTS_COUNT];
            for (int i = 0; i < Points.Length; i++)
                Points[i] = new DeviceBlockMiPoint();
            Provider = "";
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Points.Length; i++)
                Points[i].Ip.Text = "0.0.0.0";
            Provider = "";
            Reserved = new byte[RESERVED_SIZE];
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < POINTS_COUNT; i++)
                DeviceBlockText.AddIp(list, Points[i].Ip);
            DeviceBlockText.AddString(list, Provider, DeviceBlockMi.PROVIDER_SIZE);
            list.AddBufferLimited(Reserved, RESERVED_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < POINTS_COUNT; i++)
                DeviceBlockText.GetIp(list, Points[i].Ip);
            Provider = DeviceBlockText.GetString(list, DeviceBlockMi.PROVIDER_SIZE);
            Reserved = list.GetBuffer(RESERVED_SIZE);
            return true;
        }
    }
}
