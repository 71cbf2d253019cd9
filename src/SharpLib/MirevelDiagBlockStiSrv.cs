/*
 * Holds the server connection status as two bytes, protocol code then connection flag, and
 * converts them to a byte array and back in that order.
 */
namespace SharpLib
{
    /// <summary>
    /// Соединение устройства с сервером.
    /// Раскладка (TOTAL_SIZE = 2 байта): StiSrvProto (1), StiSrvState (1).
    /// </summary>
    public class MirevelDiagBlockStiSrv : MirevelDiagBlockBase
    {
        public const int TOTAL_SIZE = 2;

        private byte _stiSrvProto;
        private byte _stiSrvState;

        /// <summary>
        /// Протокол соединения: 52 - сервер, 69 - EGTS, 70 - Wialon
        /// </summary>
        public byte StiSrvProto
        {
            get { return _stiSrvProto; }
            set { _stiSrvProto = value; }
        }

        /// <summary>
        /// 1 - соединение есть, иначе нет
        /// </summary>
        public byte StiSrvState
        {
            get { return _stiSrvState; }
            set { _stiSrvState = value; }
        }

        public MirevelDiagBlockStiSrv()
            : base(MirevelDiagBlockTyp.StiSrv)
        {
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            // Protocol goes first, then state; OnWrite reads them in the same order.
            list.AddByte8(StiSrvProto);
            list.AddByte8(StiSrvState);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // Any buffer shorter than two bytes returns false without changing either field.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            // The bytes are taken as raw codes; no check limits StiSrvProto to the listed protocol
            // values.
            StiSrvProto = list.GetByte8();
            StiSrvState = list.GetByte8();
            return true;
        }
    }
}
