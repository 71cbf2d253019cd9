namespace SharpLib
{
    /// <summary>
    /// Пакет протокола сервера (ProtoMjgs): заголовок и данные. Ответ сервера разбирается из
    /// _pData; если сервер зашифровал часть данных, _pDataPartiallyDecrypted - те же данные с
    /// расшифрованной частью (иначе пустой массив).
    /// </summary>
    public class MjgsPacket
    {
        /// <summary>Код команды</summary>
        public int _nCommand;
        /// <summary>Состояние ответа (MjgsStatus), в запросе 0</summary>
        public int _nStatus;
        /// <summary>Номер запроса, ответ повторяет его</summary>
        public uint _nSeq;
        /// <summary>Серийный номер устройства, к которому идет пакет (0 - сам сервер)</summary>
        public uint _nDevice;
        /// <summary>Смещение в данных, с которого они зашифрованы (длина данных - не зашифрованы)</summary>
        public int _nEncryptedFrom;
        /// <summary>Данные, как приняты</summary>
        public byte[] _pData;
        /// <summary>Данные с расшифрованной частью; пустой массив, если шифрованной части нет</summary>
        public byte[] _pDataPartiallyDecrypted;

        public MjgsPacket()
        {
            _pData = new byte[0];
            _pDataPartiallyDecrypted = new byte[0];
        }
    }
}
