using System;

namespace SharpLib
{
    /// <summary>
    /// Базовый класс сервисного блока: запрос к устройству и разбор его ответа.
    /// Read() дает данные запроса (может быть пустым массивом), Write() разбирает ответ устройства.
    /// </summary>
    public abstract class MirevelServiceBlockBase
    {
        private MirevelServiceBlockTyp _typ;

        protected MirevelServiceBlockBase(MirevelServiceBlockTyp typ)
        {
            _typ = typ;
        }

        /// <summary>
        /// Тип блока (код запроса в протоколе)
        /// </summary>
        public MirevelServiceBlockTyp Typ
        {
            get { return _typ; }
        }

        /// <summary>
        /// Данные запроса
        /// </summary>
        public byte[] Read()
        {
            return OnRead();
        }

        /// <summary>
        /// Разбор ответа устройства; false, если байтов меньше, чем в раскладке ответа
        /// </summary>
        public bool Write(byte[] buffer)
        {
            if (buffer == null)
                return false;
            try
            {
                return OnWrite(buffer);
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
        }

        protected abstract byte[] OnRead();

        protected abstract bool OnWrite(byte[] buffer);
    }
}
