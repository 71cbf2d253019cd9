/*
 * Converts the main device settings to and from the device byte block. Each net is written as a
 * PHONE_SIZE number field followed by a PIN_SIZE PIN field through DeviceBlockText. One byte each
 * for antenna and access follows, and OnWrite reads everything back in the same order.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Основные параметры устройства. Раскладка (TOTAL_SIZE байт): для каждой из NETS_COUNT сетей
    /// номер SIM-карты (PHONE_SIZE) и PIN-код (PIN_SIZE); затем антенна (1) и доступ (1).
    /// </summary>
    public class DeviceBlockSti : DeviceBlockBase
    {
        /// <summary>
        /// Основная и резервная сети
        /// </summary>
        public const int NETS_COUNT = 2;
        /// <summary>
        /// 15 символов номера и завершающий ноль
        /// </summary>
        public const int PHONE_SIZE = 16;
        public const int PIN_SIZE = 4;
        /// <summary>
        /// Worked size: 2 * (16 + 4) + 1 + 1 = 42 bytes.
        /// </summary>
        public const int TOTAL_SIZE = NETS_COUNT * (PHONE_SIZE + PIN_SIZE) + 1 + 1;

        private DeviceBlockStiNet[] _nets;
        private byte _antenna;
        private byte _access;

        public DeviceBlockStiNet[] Nets
        {
            get { return _nets; }
            set { _nets = value; }
        }

        /// <summary>
        /// 1 - внутренняя антенна, 0 - внешняя
        /// </summary>
        public byte Antenna
        {
            get { return _antenna; }
            set { _antenna = value; }
        }

        /// <summary>
        /// Доступ к контроллеру: 1 - по паролю, 0 - по телефону
        /// </summary>
        public byte Access
        {
            get { return _access; }
            set { _access = value; }
        }

        public DeviceBlockSti()
            : base(DeviceBlockBaseTyp.Sti)
        {
            Nets = new DeviceBlockStiNet[NETS_COUNT];
            for (int i = 0; i < Nets.Length; i++)
                Nets[i] = new DeviceBlockStiNet();
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Nets.Length; i++)
            {
                Nets[i].Phone = "";
                Nets[i].Pin = "";
            }
            // Factory defaults are the internal antenna and access by phone, with the numbers and
            // PINs of both nets empty.
            Antenna = 1;
            Access = 0;
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < NETS_COUNT; i++)
            {
                DeviceBlockText.AddString(list, Nets[i].Phone, PHONE_SIZE);
                DeviceBlockText.AddString(list, Nets[i].Pin, PIN_SIZE);
            }
            list.AddByte8(Antenna);
            list.AddByte8(Access);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // A buffer shorter than 42 bytes returns false before any net, antenna or access value
            // is changed.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            // The order is phone then PIN for net 0, then the same for net 1, matching OnRead.
            // Reading in another order would shift every later field, including the antenna and
            // access bytes.
            for (int i = 0; i < NETS_COUNT; i++)
            {
                Nets[i].Phone = DeviceBlockText.GetString(list, PHONE_SIZE);
                Nets[i].Pin = DeviceBlockText.GetString(list, PIN_SIZE);
            }
            // Antenna and Access are taken as raw bytes, so values other than 0 and 1 are stored
            // as they come.
            Antenna = list.GetByte8();
            Access = list.GetByte8();
            return true;
        }
    }
}
