using System;

namespace SharpLib
{
    /// <summary>
    /// Фильтры телеметрии второго типа: Filter[i] относится к каналу
    /// DeviceBlockSibTelem2Channels.TelemChannels[i]. Раскладка: FILTERS_COUNT фильтров по
    /// MirevelTelem2Filter.TOTAL_SIZE байт подряд. Через Web (Wia) блок передается по частям:
    /// GetPartialParts() частей по FILTERS_IN_PART фильтров, то есть байты блока делятся на равные
    /// части по порядку.
    /// </summary>
    public class DeviceBlockSibTelem2 : DeviceBlockBase
    {
        /// <summary>
        /// Число каналов телеметрии ("максимум по 15 параметрам")
        /// </summary>
        public const Int32 FILTERS_COUNT = 15;
        public const Int32 TOTAL_SIZE = FILTERS_COUNT * MirevelTelem2Filter.TOTAL_SIZE;
        public const Int32 PARTS_COUNT = 3;
        public const Int32 FILTERS_IN_PART = FILTERS_COUNT / PARTS_COUNT;

        private MirevelTelem2Filter[] _filter;

        public MirevelTelem2Filter[] Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        public DeviceBlockSibTelem2()
            : base(DeviceBlockBaseTyp.SibTelem2)
        {
            Filter = new MirevelTelem2Filter[FILTERS_COUNT];
            for (int i = 0; i < Filter.Length; ++i)
                Filter[i] = new MirevelTelem2Filter();
        }

        public override int GetPartialParts()
        {
            return PARTS_COUNT;
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Filter.Length; ++i)
                Filter[i].Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < FILTERS_COUNT; ++i)
                list.AddBufferLimited(Filter[i].Buffer, MirevelTelem2Filter.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // Короткий буфер отвергается до изменения фильтров.
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(TOTAL_SIZE));
            for (int i = 0; i < FILTERS_COUNT; ++i)
                Filter[i].Buffer = list.GetBuffer(MirevelTelem2Filter.TOTAL_SIZE);
            return true;
        }
    }
}
