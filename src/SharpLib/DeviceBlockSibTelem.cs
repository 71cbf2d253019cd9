using System;

namespace SharpLib
{
    /// <summary>
    /// Фильтры телеметрии первого типа: по одному фильтру на канал TelemType (Filter[(int)TelemType]).
    /// Раскладка: FILTERS_COUNT фильтров по MirevelTelemFilter.TOTAL_SIZE байт подряд.
    /// </summary>
    public class DeviceBlockSibTelem : DeviceBlockBase
    {
        /// <summary>
        /// Число каналов TelemType: температура, напряжение внешнего питания, аналоговый вход
        /// </summary>
        public const Int32 FILTERS_COUNT = 3;
        public const Int32 TOTAL_SIZE = FILTERS_COUNT * MirevelTelemFilter.TOTAL_SIZE;

        private MirevelTelemFilter[] _filter;

        public MirevelTelemFilter[] Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        public DeviceBlockSibTelem()
            : base(DeviceBlockBaseTyp.SibTelem)
        {
            Filter = new MirevelTelemFilter[FILTERS_COUNT];
            for (int i = 0; i < Filter.Length; ++i)
                Filter[i] = new MirevelTelemFilter();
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
                list.AddBufferLimited(Filter[i].Buffer, MirevelTelemFilter.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // Сначала берется весь блок: при коротком буфере исключение возникает до изменения
            // фильтров, и Write возвращает false.
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(TOTAL_SIZE));
            for (int i = 0; i < FILTERS_COUNT; ++i)
                Filter[i].Buffer = list.GetBuffer(MirevelTelemFilter.TOTAL_SIZE);
            return true;
        }
    }
}
