using System;

namespace SharpLib
{
    /// <summary>
    /// Базовый класс диагностического блока устройства (состояние, которое устройство сообщает по
    /// запросу; в конфигурацию не входит и не сохраняется).
    /// Read() дает байты блока в раскладке протокола (их отправляет устройство), Write() разбирает
    /// байты, принятые из устройства.
    /// </summary>
    public abstract class MirevelDiagBlockBase
    {
        private MirevelDiagBlockTyp _typ;
        private bool _isReadAtLeastOnce;

        protected MirevelDiagBlockBase(MirevelDiagBlockTyp typ)
        {
            _typ = typ;
        }

        /// <summary>
        /// Тип блока (код блока в протоколе)
        /// </summary>
        public MirevelDiagBlockTyp Typ
        {
            get { return _typ; }
        }

        /// <summary>
        /// Блок хотя бы раз успешно принят из устройства; до этого его значения не показываются
        /// </summary>
        public bool IsReadAtLeastOnce
        {
            get { return _isReadAtLeastOnce; }
        }

        /// <summary>
        /// Число частей, которыми блок читается по частям; 1 - блок читается целиком
        /// </summary>
        public virtual int GetPartialParts()
        {
            return 1;
        }

        /// <summary>
        /// То же, что GetPartialParts (имя, под которым число частей спрашивает окно обмена)
        /// </summary>
        public int DiagGetPartialParts()
        {
            return GetPartialParts();
        }

        /// <summary>
        /// Байты блока в раскладке протокола
        /// </summary>
        public byte[] Read()
        {
            return OnRead();
        }

        /// <summary>
        /// Разбор байтов, принятых из устройства; false, если байтов меньше, чем в раскладке
        /// </summary>
        public bool Write(byte[] buffer)
        {
            if (buffer == null)
                return false;
            try
            {
                if (OnWrite(buffer) == false)
                    return false;
                _isReadAtLeastOnce = true;
                return true;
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
