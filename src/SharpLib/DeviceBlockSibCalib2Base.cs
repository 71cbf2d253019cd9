using System;

namespace SharpLib
{
    /// <summary>
    /// Блок таблицы калибровки второго типа (DeviceBlockSibCalib2_0..DeviceBlockSibCalib2_9 - таблицы
    /// Calib2Type.Table1..Table10). Раскладка: номер таблицы (значение Calib2Type) 1 байт, затем
    /// TransformTable.TOTAL_SIZE байт таблицы. Байты чужой таблицы отвергаются (Write дает false).
    /// </summary>
    public abstract class DeviceBlockSibCalib2Base : DeviceBlockBase
    {
        public const Int32 TOTAL_SIZE = 1 + TransformTable.TOTAL_SIZE;

        private readonly Calib2Type _tableTyp;
        private TransformTable _transTable;

        public TransformTable TransTable
        {
            get { return _transTable; }
            set { _transTable = value; }
        }

        protected DeviceBlockSibCalib2Base(DeviceBlockBaseTyp typ, Calib2Type tableTyp)
            : base(typ)
        {
            _tableTyp = tableTyp;
            TransTable = new TransformTable();
        }

        protected override void OnFactory()
        {
            TransTable.Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8((Byte)_tableTyp);
            list.AddBufferLimited(TransTable.Buffer, TransformTable.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            Byte tableNum = list.GetByte8();
            // Таблица берется целиком до проверки номера: короткий буфер отвергается, таблица не
            // меняется.
            Byte[] table = list.GetBuffer(TransformTable.TOTAL_SIZE);
            if (tableNum != (Byte)_tableTyp)
                return false;
            TransTable.Buffer = table;
            return true;
        }
    }
}
