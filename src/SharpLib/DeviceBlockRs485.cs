/*
 * Converts a fixed 32-slot RS-485 device table to and from the device byte image. OnRead walks the
 * slots in index order and emits four bytes for each. OnWrite consumes them in the same order, so
 * slot i always occupies bytes 4*i to 4*i+3. The constructor creates the Devices objects once;
 * OnFactory and OnWrite change only the fields of those objects.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Таблица устройств на RS-485. Раскладка (TOTAL_SIZE байт): DEVICES_COUNT записей по
    /// DEVICE_SIZE: адрес (1), раздел (1), главное (1), код типа устройства (1). Место 0 -
    /// сам контроллер.
    /// </summary>
    public class DeviceBlockRs485 : DeviceBlockBase
    {
        /// <summary>
        /// Контроллер и до 31 подключенного устройства
        /// </summary>
        public const int DEVICES_COUNT = 32;
        public const int DEVICE_SIZE = 4;
        /// <summary>
        /// 128 bytes in all. Slot 5, for example, starts at offset 20, and its type code sits at
        /// offset 23.
        /// </summary>
        public const int TOTAL_SIZE = DEVICES_COUNT * DEVICE_SIZE;

        private DeviceBlockRs485Device[] _devices;

        public DeviceBlockRs485Device[] Devices
        {
            get { return _devices; }
            set { _devices = value; }
        }

        public DeviceBlockRs485()
            : base(DeviceBlockBaseTyp.Rs485)
        {
            Devices = new DeviceBlockRs485Device[DEVICES_COUNT];
            for (int i = 0; i < Devices.Length; i++)
                Devices[i] = new DeviceBlockRs485Device();
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Devices.Length; i++)
            {
                Devices[i].Adr = 0;
                Devices[i].Razdel = 0;
                Devices[i].Master = 0;
                // Every slot is reset to the all-zero, Unknow state that marks a free place, while
                // the slot objects themselves are kept.
                Devices[i].Code = MirevelDeviceTyp.Unknow;
            }
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < DEVICES_COUNT; i++)
            {
                list.AddByte8(Devices[i].Adr);
                list.AddByte8(Devices[i].Razdel);
                list.AddByte8(Devices[i].Master);
                list.AddByte8((byte)Devices[i].Code);
            }
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // Length is checked before any slot changes, so a short buffer leaves the whole table
            // untouched. A longer buffer is accepted, and bytes past 128 are ignored.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < DEVICES_COUNT; i++)
            {
                Devices[i].Adr = list.GetByte8();
                Devices[i].Razdel = list.GetByte8();
                Devices[i].Master = list.GetByte8();
                // The byte is cast without a range check, so a type code with no matching
                // MirevelDeviceTyp member is kept as a raw number and written back unchanged.
                Devices[i].Code = (MirevelDeviceTyp)list.GetByte8();
            }
            return true;
        }
    }
}
