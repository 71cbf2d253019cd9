namespace SharpLib
{
    /// <summary>
    /// Число источников в группе телеметрии второго типа
    /// </summary>
    public enum Telem2InputIndex
    {
        /// <summary>
        /// Параметры адаптера CAN-LOG (группа SibTelemetryType.TELEMETRY_TYPE_CAN_LOG)
        /// </summary>
        TELEM2_INPUT_INDEX_COUNT_CAN_LOG = MirevelDiagBlockCanlog.CANLOG_COUNT
    }

    /// <summary>
    /// Источник канала телеметрии второго типа: группа (BlockSibTelem2.InputGroup), канал в группе
    /// и номер канала телеметрии в DeviceBlockSibTelem2Channels.TelemChannels. GetNameByIndexes -
    /// имя источника по паре (группа, канал).
    /// </summary>
    public class Telem2InputIndexer
    {
        private int _groupId;
        private int _channelId;
        private int _telemChannel;

        /// <summary>
        /// Группа источника (IndexGroup канала телеметрии)
        /// </summary>
        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        /// <summary>
        /// Номер источника в группе (IndexChannel канала телеметрии)
        /// </summary>
        public int ChannelId
        {
            get { return _channelId; }
            set { _channelId = value; }
        }

        public Telem2InputIndexer(int groupId, int channelId, int telemChannel)
        {
            _groupId = groupId;
            _channelId = channelId;
            _telemChannel = telemChannel;
        }

        /// <summary>
        /// Имя источника с номером канала телеметрии (с 1), например "Вход 7 (канал 3)"
        /// </summary>
        public string GetName()
        {
            return GetNameByIndexes(_groupId, _channelId) + " (канал " + (_telemChannel + 1).ToString() + ")";
        }

        /// <summary>
        /// Имя источника телеметрии по группе и каналу в группе, например (103, 6) -
        /// "CAN: Скорость, км/ч", (106, 3) - "ДУТ 2: Температура"
        /// </summary>
        public static string GetNameByIndexes(int group, int channel)
        {
            switch (group)
            {
                case (int)BlockSibTelem2.InputGroup.Power:
                    if (channel == (int)TelemetryChannelIndex.Power4)
                        return Attributes.ToText(BlockSibTelem2.InputGroup.Power);
                    break;
                case (int)BlockSibTelem2.InputGroup.PowerReserve:
                    if (channel == (int)TelemetryChannelIndex.Power5)
                        return Attributes.ToText(BlockSibTelem2.InputGroup.PowerReserve);
                    break;
                case (int)BlockSibTelem2.InputGroup.Ds18:
                case (int)BlockSibTelem2.InputGroup.Ins1:
                case (int)BlockSibTelem2.InputGroup.Ins2:
                    // Номер с 1, как на вкладках тактики и мониторинга
                    return Attributes.ToText((BlockSibTelem2.InputGroup)group) + " " + (channel + 1).ToString();
                case (int)BlockSibTelem2.InputGroup.TmCan:
                    if (channel >= 0 && channel < MirevelDiagBlockCan.CAN_COUNT)
                        return Attributes.ToText(BlockSibTelem2.InputGroup.TmCan) + ": " + Attributes.ToText((MirevelCanData)channel);
                    break;
                case (int)BlockSibTelem2.InputGroup.Canlog:
                    if (channel >= 0 && channel < MirevelDiagBlockCanlog.CANLOG_COUNT)
                        return Attributes.ToText(BlockSibTelem2.InputGroup.Canlog) + ": " + Attributes.ToText((MirevelCanlogData)channel);
                    break;
                case (int)BlockSibTelem2.InputGroup.Lls:
                    return Attributes.ToText(BlockSibTelem2.InputGroup.Lls) + " " + (channel / 2 + 1).ToString() + ": "
                        + Attributes.ToText(channel % 2 == 0 ? TelemLlsType.FuelLevel : TelemLlsType.Temperature);
            }
            return "группа " + group.ToString() + ", канал " + channel.ToString();
        }
    }
}
