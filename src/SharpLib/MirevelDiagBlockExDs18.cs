namespace SharpLib
{
    /// <summary>
    /// Внешние термодатчики в порядке мест, заданных в конфигурации (блок Dallas).
    /// Раскладка (TOTAL_SIZE = 104 байта): EXDS18_COUNT записей MirevelDiagExDs18 по 13 байт.
    /// </summary>
    public class MirevelDiagBlockExDs18 : MirevelDiagBlockBase
    {
        /// <summary>
        /// Число мест термодатчиков (как мест кодов ROM в конфигурации); вкладка мониторинга
        /// показывает первые четыре
        /// </summary>
        public const int EXDS18_COUNT = 8;
        public const int TOTAL_SIZE = EXDS18_COUNT * MirevelDiagExDs18.TOTAL_SIZE;

        private MirevelDiagExDs18[] _items;

        public MirevelDiagExDs18[] Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public MirevelDiagBlockExDs18()
            : base(MirevelDiagBlockTyp.ExDs18)
        {
            Items = new MirevelDiagExDs18[EXDS18_COUNT];
            for (int i = 0; i < Items.Length; i++)
                Items[i] = new MirevelDiagExDs18();
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < Items.Length; i++)
                list.AddBufferLimited(Items[i].Buffer, MirevelDiagExDs18.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < Items.Length; i++)
                Items[i].Buffer = list.GetBuffer(MirevelDiagExDs18.TOTAL_SIZE);
            return true;
        }
    }
}
