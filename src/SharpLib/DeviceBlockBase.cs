using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Базовый класс блока конфигурации устройства.
    /// Read() дает байты блока для отправки в устройство (OnRead), Write() принимает байты из
    /// устройства (OnWrite). Раскладка блока может зависеть от версии ПО устройства, которую блок
    /// получает через SetVerDevice (OnSetVerDevice).
    /// </summary>
    public abstract class DeviceBlockBase
    {
        private DeviceBlockBaseTyp _typ;
        private MirevelDeviceTyp _typDevice;
        private bool _isRead;
        private bool _isWrite;
        private bool _isDirty;
        private bool _isSupportedByFirmware = true;
        private byte _verHi;
        private byte _verLo;
        private byte _verLit;

        protected DeviceBlockBase(DeviceBlockBaseTyp typ)
        {
            _typ = typ;
        }

        /// <summary>
        /// Тип блока (задается классом блока)
        /// </summary>
        [XmlIgnore]
        public DeviceBlockBaseTyp Typ
        {
            get { return _typ; }
        }

        /// <summary>
        /// Название блока для сообщений
        /// </summary>
        [XmlIgnore]
        public string Desc
        {
            get { return _typ.ToText(); }
        }

        /// <summary>
        /// Тип устройства, которому принадлежит блок
        /// </summary>
        [XmlIgnore]
        public MirevelDeviceTyp TypDevice
        {
            get { return _typDevice; }
            set { _typDevice = value; }
        }

        /// <summary>
        /// Блок отмечен для чтения в текущей операции
        /// </summary>
        [XmlIgnore]
        public bool IsRead
        {
            get { return _isRead; }
            set { _isRead = value; }
        }

        /// <summary>
        /// Блок отмечен для записи в текущей операции
        /// </summary>
        [XmlIgnore]
        public bool IsWrite
        {
            get { return _isWrite; }
            set { _isWrite = value; }
        }

        /// <summary>
        /// Блок изменен после последнего обмена с устройством
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Блок поддерживается ПО устройства (определяется в OnSetVerDevice)
        /// </summary>
        [XmlIgnore]
        public bool IsSupportedByFirmware
        {
            get { return _isSupportedByFirmware; }
            set { _isSupportedByFirmware = value; }
        }

        /// <summary>
        /// Команда чтения блока; Unknown - блок не читается
        /// </summary>
        [XmlIgnore]
        public virtual DeviceCmd CmdRead
        {
            get { return DeviceCmd.ReadBlock; }
        }

        /// <summary>
        /// Команда записи блока; Unknown - блок не записывается
        /// </summary>
        [XmlIgnore]
        public virtual DeviceCmd CmdWrite
        {
            get { return DeviceCmd.WriteBlock; }
        }

        /// <summary>
        /// Число частей, которыми блок передается по частям
        /// </summary>
        public virtual int GetPartialParts()
        {
            return 1;
        }

        /// <summary>
        /// Заводские значения
        /// </summary>
        public void Factory()
        {
            OnFactory();
        }

        /// <summary>
        /// Байты блока для передачи в устройство; null, если блок не может быть собран
        /// </summary>
        public byte[] Read()
        {
            return OnRead();
        }

        /// <summary>
        /// Разбор байтов, принятых из устройства; false, если байты не подходят к раскладке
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

        /// <summary>
        /// Версия ПО устройства: hi.lo.lit, ревизии аппаратуры и ПО
        /// </summary>
        public void SetVerDevice(byte hi, byte lo, byte lit, byte hwRev, byte swRev)
        {
            _verHi = hi;
            _verLo = lo;
            _verLit = lit;
            OnSetVerDevice();
        }

        /// <summary>
        /// Версия ПО устройства ниже major.minor.build. Пока версия не известна (не задана или
        /// нулевая), считается, что устройство с новым ПО, и результат false.
        /// </summary>
        public bool IsVerBelow(int major, int minor, int build)
        {
            if (_verHi == 0 && _verLo == 0 && _verLit == 0)
                return false;
            if (_verHi != major)
                return _verHi < major;
            if (_verLo != minor)
                return _verLo < minor;
            return _verLit < build;
        }

        protected abstract void OnFactory();

        protected abstract byte[] OnRead();

        protected abstract bool OnWrite(byte[] buffer);

        protected virtual void OnSetVerDevice()
        {
        }
    }
}
