/*
 * Keeps the event filters of the second-type telemetry channels and converts them to and from the
 * device byte block. The constructor creates one filter object per channel, and OnFactory resets
 * each of them. OnRead appends each filter's buffer, limited to
 * MirevelTelemFilterEvents.TOTAL_SIZE, and OnWrite slices a buffer back into the filters in the
 * same order. OnSetVerDevice sets IsSupportedByFirmware from the device software version.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Фильтры событий телеметрии второго типа: FilterEvents[i] относится к каналу
    /// DeviceBlockSibTelem2Channels.TelemChannels[i]. Раскладка: FILTERS_COUNT фильтров по
    /// MirevelTelemFilterEvents.TOTAL_SIZE байт подряд. Блок поддерживается ПО устройства начиная
    /// с версии 1.7.10.
    /// </summary>
    public class DeviceBlockSibTelemEvents : DeviceBlockBase
    {
        public const Int32 FILTERS_COUNT = DeviceBlockSibTelem2.FILTERS_COUNT;
        public const Int32 TOTAL_SIZE = FILTERS_COUNT * MirevelTelemFilterEvents.TOTAL_SIZE;

        private MirevelTelemFilterEvents[] _filterEvents;

        public MirevelTelemFilterEvents[] FilterEvents
        {
            get { return _filterEvents; }
            set { _filterEvents = value; }
        }

        public DeviceBlockSibTelemEvents()
            : base(DeviceBlockBaseTyp.SibTelemEvents)
        {
            FilterEvents = new MirevelTelemFilterEvents[FILTERS_COUNT];
            for (int i = 0; i < FilterEvents.Length; ++i)
                FilterEvents[i] = new MirevelTelemFilterEvents();
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < FilterEvents.Length; ++i)
                FilterEvents[i].Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            // Filter i starts at byte offset i * MirevelTelemFilterEvents.TOTAL_SIZE, so its place
            // in the block matches its channel index in DeviceBlockSibTelem2Channels.
            for (int i = 0; i < FILTERS_COUNT; ++i)
                list.AddBufferLimited(FilterEvents[i].Buffer, MirevelTelemFilterEvents.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // Taking the whole block first means a short buffer is rejected before any filter is
            // changed, and bytes past TOTAL_SIZE are not read.
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(TOTAL_SIZE));
            for (int i = 0; i < FILTERS_COUNT; ++i)
                FilterEvents[i].Buffer = list.GetBuffer(MirevelTelemFilterEvents.TOTAL_SIZE);
            return true;
        }

        protected override void OnSetVerDevice()
        {
            // Фильтр событий скрыт на закладке телеметрии, пока блок не поддерживается.
            IsSupportedByFirmware = true;
            // For example, version 1.7.9 is below 1.7.10, so the flag ends false, while 1.7.10
            // keeps it true.
            if (IsVerBelow(1, 7, 10))
                IsSupportedByFirmware = false;
        }
    }
}
