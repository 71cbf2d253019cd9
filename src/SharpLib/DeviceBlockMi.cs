using System;

namespace SharpLib
{
    /// <summary>
    /// Блок сообщений. Раскладка (TOTAL_SIZE байт): POINTS_COUNT адресов пульта по 4 байта
    /// (первый байт - первое число адреса), затем ISP_COUNT названий операторов по
    /// PROVIDER_SIZE байт.
    /// </summary>
    public class DeviceBlockMi : DeviceBlockBase
    {
        /// <summary>
        /// Основной и резервный адреса пульта
        /// </summary>
        public const int POINTS_COUNT = 2;
        /// <summary>
        /// Операторы первой и второй SIM-карты
        /// </summary>
        public const int ISP_COUNT = 2;
        public const int PROVIDER_SIZE = 32;
        public const int TOTAL_SIZE = POINTS_COUNT * 4 + ISP_COUNT * PROVIDER_SIZE;

        private DeviceBlockMiPoint[] _points;
        private DeviceBlockMiIsp[] _isp;

        public DeviceBlockMiPoint[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        public DeviceBlockMiIsp[] Isp
        {
            get { return _isp; }
            set { _isp = value; }
        }

        public DeviceBlockMi()
            : base(DeviceBlockBaseTyp.Mi)
        {
            Points = new DeviceBlockMiPoint[POINTS_COUNT];
            for (int i = 0; i < Points.Length; i++)
                Points[i] = new DeviceBlockMiPoint();
            Isp = new DeviceBlockMiIsp[ISP_COUNT];
            for (int i = 0; i < Isp.Length; i++)
                Isp[i] = new DeviceBlockMiIsp();
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Points.Length; i++)
                Points[i].Ip.Text = "0.0.0.0";
            for (int i = 0; i < Isp.Length; i++)
                Isp[i].Provider = "";
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < POINTS_COUNT; i++)
                DeviceBlockText.AddIp(list, Points[i].Ip);
            for (int i = 0; i < ISP_COUNT; i++)
                DeviceBlockText.AddString(list, Isp[i].Provider, PROVIDER_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            // Адрес меняется в имеющемся объекте IpAddr: модель держит ссылку на него при правке
            for (int i = 0; i < POINTS_COUNT; i++)
                DeviceBlockText.GetIp(list, Points[i].Ip);
            for (int i = 0; i < ISP_COUNT; i++)
                Isp[i].Provider = DeviceBlockText.GetString(list, PROVIDER_SIZE);
            return true;
        }
    }
}
