using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Каналы телеметрии второго типа. Канал занимается для пары (группа, канал в группе) через
    /// TelemetryChannelIndexSet и освобождается через MirevelTelemChannel.Factory; фильтры канала
    /// лежат под тем же индексом в DeviceBlockSibTelem2 и DeviceBlockSibTelemEvents.
    /// Раскладка: CHANNELS_COUNT каналов подряд, каждый - IndexGroup 1, IndexChannel 1,
    /// IndexTransformTable 1 и, если ПО устройства поддерживает усреднение (IsAvgSupported,
    /// версия 1.7.0 и выше), Avg 1.
    /// </summary>
    public class DeviceBlockSibTelem2Channels : DeviceBlockBase
    {
        public const Int32 CHANNELS_COUNT = DeviceBlockSibTelem2.FILTERS_COUNT;
        public const Int32 CHANNEL_SIZE = 4;
        public const Int32 CHANNEL_SIZE_NO_AVG = 3;

        private MirevelTelemChannel[] _telemChannels;
        private Boolean _isAvgSupported = true;

        public MirevelTelemChannel[] TelemChannels
        {
            get { return _telemChannels; }
            set { _telemChannels = value; }
        }

        /// <summary>
        /// ПО устройства поддерживает усреднение: в раскладке канала есть байт Avg
        /// </summary>
        [XmlIgnore]
        public Boolean IsAvgSupported
        {
            get { return _isAvgSupported; }
            set { _isAvgSupported = value; }
        }

        public DeviceBlockSibTelem2Channels()
            : base(DeviceBlockBaseTyp.SibTelem2Channels)
        {
            TelemChannels = new MirevelTelemChannel[CHANNELS_COUNT];
            for (int i = 0; i < TelemChannels.Length; ++i)
                TelemChannels[i] = new MirevelTelemChannel();
        }

        /// <summary>
        /// Индекс канала, занятого парой (group, channel); -1, если такого нет
        /// </summary>
        public int TelemetryChannelIndexGet(int group, int channel)
        {
            for (int i = 0; i < TelemChannels.Length; ++i)
            {
                if (TelemChannels[i].IndexGroup == group && TelemChannels[i].IndexChannel == channel)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Индекс канала пары (group, channel): уже занятого ею или первого свободного, который
        /// занимается (без таблицы калибровки и усреднения); -1, если свободных каналов нет
        /// </summary>
        public int TelemetryChannelIndexSet(int group, int channel)
        {
            int index = TelemetryChannelIndexGet(group, channel);
            if (index >= 0)
                return index;
            for (int i = 0; i < TelemChannels.Length; ++i)
            {
                if (TelemChannels[i].IndexGroup == 0 && TelemChannels[i].IndexChannel == 0)
                {
                    TelemChannels[i].Factory();
                    TelemChannels[i].IndexGroup = (Byte)group;
                    TelemChannels[i].IndexChannel = (Byte)channel;
                    return i;
                }
            }
            return -1;
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < TelemChannels.Length; ++i)
                TelemChannels[i].Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < CHANNELS_COUNT; ++i)
            {
                list.AddByte8(TelemChannels[i].IndexGroup);
                list.AddByte8(TelemChannels[i].IndexChannel);
                list.AddByte8(TelemChannels[i].IndexTransformTable);
                if (IsAvgSupported)
                    list.AddByte8(TelemChannels[i].Avg);
            }
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            int channelSize = IsAvgSupported ? CHANNEL_SIZE : CHANNEL_SIZE_NO_AVG;
            // Короткий буфер отвергается до изменения каналов.
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(CHANNELS_COUNT * channelSize));
            for (int i = 0; i < CHANNELS_COUNT; ++i)
            {
                TelemChannels[i].IndexGroup = list.GetByte8();
                TelemChannels[i].IndexChannel = list.GetByte8();
                TelemChannels[i].IndexTransformTable = list.GetByte8();
                // Без усреднения в устройстве его значение - "нет".
                TelemChannels[i].Avg = IsAvgSupported ? list.GetByte8() : (Byte)AveLevelType.Zero;
            }
            return true;
        }

        protected override void OnSetVerDevice()
        {
            IsAvgSupported = true;
            if (IsVerBelow(1, 7, 0))
                IsAvgSupported = false;
        }
    }
}
