/*
 * Holds the fuel-level sensor settings as two interface records followed by four sensor records.
 * Each record is kept by its own object as a raw buffer of that type's TOTAL_SIZE. OnRead joins
 * the buffers in that order, and OnWrite slices an incoming buffer back into them. The byte
 * offsets therefore depend only on MirevelLlsIface.TOTAL_SIZE and MirevelLlsSensor.TOTAL_SIZE.
 * Resetting is handed to each record's own Factory.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Датчики уровня топлива (LLS): интерфейсы LlsIfaces (0 - RS-485, у Mirag_DT_01 единственный,
    /// RS-232; 1 - RS-232) и датчики LlsSensors (у Mirag_DT_01 используется один, у Mirag_DT_02 и
    /// Mirag_DT_03 - четыре). Раскладка: IFACES_COUNT интерфейсов, затем SENSORS_COUNT датчиков.
    /// </summary>
    public class DeviceBlockSibLls : DeviceBlockBase
    {
        public const Int32 IFACES_COUNT = 2;
        public const Int32 SENSORS_COUNT = 4;
        /// <summary>
        /// Sensor records begin right after both interfaces, at offset 2 *
        /// MirevelLlsIface.TOTAL_SIZE.
        /// </summary>
        public const Int32 TOTAL_SIZE = IFACES_COUNT * MirevelLlsIface.TOTAL_SIZE + SENSORS_COUNT * MirevelLlsSensor.TOTAL_SIZE;

        private MirevelLlsIface[] _llsIfaces;
        private MirevelLlsSensor[] _llsSensors;

        public MirevelLlsIface[] LlsIfaces
        {
            get { return _llsIfaces; }
            set { _llsIfaces = value; }
        }

        public MirevelLlsSensor[] LlsSensors
        {
            get { return _llsSensors; }
            set { _llsSensors = value; }
        }

        public DeviceBlockSibLls()
            : base(DeviceBlockBaseTyp.SibLls)
        {
            LlsIfaces = new MirevelLlsIface[IFACES_COUNT];
            for (int i = 0; i < LlsIfaces.Length; ++i)
                LlsIfaces[i] = new MirevelLlsIface();
            LlsSensors = new MirevelLlsSensor[SENSORS_COUNT];
            for (int i = 0; i < LlsSensors.Length; ++i)
                LlsSensors[i] = new MirevelLlsSensor();
        }

        protected override void OnFactory()
        {
            // Интерфейсы выключены, датчиков нет.
            for (int i = 0; i < LlsIfaces.Length; ++i)
                LlsIfaces[i].Factory();
            for (int i = 0; i < LlsSensors.Length; ++i)
                LlsSensors[i].Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            // Interfaces are written before sensors, each in index order, which is the order
            // OnWrite slices them back.
            for (int i = 0; i < IFACES_COUNT; ++i)
                list.AddBufferLimited(LlsIfaces[i].Buffer, MirevelLlsIface.TOTAL_SIZE);
            for (int i = 0; i < SENSORS_COUNT; ++i)
                list.AddBufferLimited(LlsSensors[i].Buffer, MirevelLlsSensor.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // Короткий буфер отвергается до изменения интерфейсов и датчиков.
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(TOTAL_SIZE));
            // Parsing runs on a new list built from only the first TOTAL_SIZE bytes, so trailing
            // bytes in buffer never reach any record.
            for (int i = 0; i < IFACES_COUNT; ++i)
                LlsIfaces[i].Buffer = list.GetBuffer(MirevelLlsIface.TOTAL_SIZE);
            // Each sensor's Buffer setter receives exactly its own slice, because both interface
            // slices have already been taken from the list.
            for (int i = 0; i < SENSORS_COUNT; ++i)
                LlsSensors[i].Buffer = list.GetBuffer(MirevelLlsSensor.TOTAL_SIZE);
            return true;
        }
    }
}
