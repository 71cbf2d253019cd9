using System;

namespace SharpLib
{
    /// <summary>
    /// Блок LOG: настройка сервисных записей устройства - запись включена и уровень каждого
    /// программного модуля (MirevelBlock). Тот же класс хранит именованные профили настроек
    /// (окно сервисных записей, по файлу на профиль).
    /// Раскладка: признак включения записи 1 байт, затем по 1 байту уровня на каждый модуль в
    /// порядке номеров MirevelBlock (MODS_COUNT байт).
    /// </summary>
    public class DeviceBlockLog : DeviceBlockBase
    {
        public static readonly Int32 MODS_COUNT = Enum.GetValues(typeof(MirevelBlock)).Length;

        // Модули, которых нет в прошивке терминалов Mirag DT
        private static readonly MirevelBlock[] MODS_NOT_ON_DT =
        {
            MirevelBlock.Dvn, MirevelBlock.Rs485, MirevelBlock.ManEth, MirevelBlock.ManTelecom,
            MirevelBlock.ManRadio, MirevelBlock.ManSerial, MirevelBlock.ManModem_2, MirevelBlock.Test2,
            MirevelBlock.Record2, MirevelBlock.Service, MirevelBlock.Incoming, MirevelBlock.Sim2,
            MirevelBlock.Planning, MirevelBlock.SyncSms, MirevelBlock.Transit, MirevelBlock.Private,
            MirevelBlock.ChEth, MirevelBlock.ChTelecom, MirevelBlock.Telecom, MirevelBlock.ProtoFB,
            MirevelBlock.ProtoCid, MirevelBlock.ProtoSia, MirevelBlock.ExKd, MirevelBlock.Menu,
            MirevelBlock.ExDs18, MirevelBlock.ProtoAloton, MirevelBlock.Eth, MirevelBlock.Serial,
            MirevelBlock.SerialSpi, MirevelBlock.Radio, MirevelBlock.DrvRs485, MirevelBlock.DrvAstra,
            MirevelBlock.DrvStrelec, MirevelBlock.DrvTransit, MirevelBlock.DrvRadio, MirevelBlock.DrvPstn,
            MirevelBlock.DrvBolid, MirevelBlock.DRV_ASTRAM, MirevelBlock.PROTO_DNS, MirevelBlock.CMD
        };

        // Модули, которые есть только в прошивке терминалов Mirag DT
        private static readonly MirevelBlock[] MODS_ONLY_ON_DT =
        {
            MirevelBlock.Gps, MirevelBlock.ModemPower, MirevelBlock.ProtEgts
        };

        // Оценка активности: записей в сутки, которые дает один модуль на каждом уровне, и
        // объем журнала сервисных записей в записях
        private static readonly int[] LEVEL_RECORDS_PER_DAY = { 0, 1, 2, 4, 8, 16 };
        private const int LOG_RECORDS_CAPACITY = 3650;

        private string _configName;
        private bool _isLogEnableOnDevice;
        private MirevelDeviceLogLevel[] _mods;
        private UInt16 _countLogRes;

        // Имя профиля настроек (имя файла профиля)
        public string ConfigName
        {
            get { return _configName; }
            set { _configName = value; }
        }

        // Запись сервисных журналов в устройстве включена
        public bool IsLogEnableOnDevice
        {
            get { return _isLogEnableOnDevice; }
            set { _isLogEnableOnDevice = value; }
        }

        // Уровень каждого модуля, индекс - номер MirevelBlock
        public MirevelDeviceLogLevel[] Mods
        {
            get { return _mods; }
            set { _mods = value; }
        }

        /// <summary>
        /// Активность записи: на сколько суток хватит журнала при этих уровнях
        /// (LogDaysRecalculate); 0xFFFF - записей нет
        /// </summary>
        public UInt16 CountLogRes
        {
            get { return _countLogRes; }
            set { _countLogRes = value; }
        }

        public DeviceBlockLog()
            : base(DeviceBlockBaseTyp.Log)
        {
            _configName = "";
            _isLogEnableOnDevice = false;
            _mods = new MirevelDeviceLogLevel[MODS_COUNT];
            _countLogRes = 0xFFFF;
        }

        /// <summary>
        /// Тип устройства задается до Factory: заводские уровни зависят от набора модулей
        /// </summary>
        public void SetTypDevice(MirevelDeviceTyp typ)
        {
            TypDevice = typ;
        }

        /// <summary>
        /// Копия настроек другого блока (кроме имени профиля)
        /// </summary>
        public void CopyConfig(DeviceBlockLog blockLog)
        {
            TypDevice = blockLog.TypDevice;
            _isLogEnableOnDevice = blockLog.IsLogEnableOnDevice;
            _mods = (MirevelDeviceLogLevel[])blockLog.Mods.Clone();
            _countLogRes = blockLog.CountLogRes;
        }

        /// <summary>
        /// Те же настройки записи: признак включения и уровни всех модулей
        /// </summary>
        public bool IsSame(DeviceBlockLog blockLog)
        {
            if (blockLog == null || _isLogEnableOnDevice != blockLog.IsLogEnableOnDevice)
                return false;
            if (blockLog.Mods == null || _mods.Length != blockLog.Mods.Length)
                return false;
            for (int i = 0; i < _mods.Length; i++)
            {
                if (_mods[i] != blockLog.Mods[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Пересчет активности: объем журнала делится на сумму записей в сутки по всем модулям.
        /// Выключенная запись или все модули Off дают 0xFFFF.
        /// </summary>
        public void LogDaysRecalculate()
        {
            int recordsPerDay = 0;
            if (_isLogEnableOnDevice)
            {
                foreach (MirevelDeviceLogLevel level in _mods)
                    recordsPerDay += LEVEL_RECORDS_PER_DAY[(int)level];
            }
            if (recordsPerDay == 0)
            {
                _countLogRes = 0xFFFF;
                return;
            }
            _countLogRes = (UInt16)Math.Max(1, LOG_RECORDS_CAPACITY / recordsPerDay);
        }

        /// <summary>
        /// Модуль есть в прошивке устройства этого типа (тот же набор, что показывает окно
        /// сервисных записей)
        /// </summary>
        private static bool IsModOnDevice(MirevelDeviceTyp typ, MirevelBlock mod)
        {
            bool isDt = typ == MirevelDeviceTyp.Mirag_DT_01 || typ == MirevelDeviceTyp.Mirag_DT_02 || typ == MirevelDeviceTyp.Mirag_DT_03;
            if (mod == MirevelBlock.ChBluetooth)
                return typ == MirevelDeviceTyp.Mirag_DT_02 || typ == MirevelDeviceTyp.Mirag_DT_03;
            if (mod == MirevelBlock.DRV_LEO)
                return typ == MirevelDeviceTyp.STEMAX_MX810 || typ == MirevelDeviceTyp.STEMAX_ESP || typ == MirevelDeviceTyp.STEMAX_MX820 ||
                       typ == MirevelDeviceTyp.STEMAX_MX830 || typ == MirevelDeviceTyp.STEMAX_MX840 || typ == MirevelDeviceTyp.STEMAX_TX440;
            if (mod == MirevelBlock.DRV_RUBEZH)
                return typ == MirevelDeviceTyp.Mirag_T4_04 || typ == MirevelDeviceTyp.Mirag_GE_iX_01 || typ == MirevelDeviceTyp.STEMAX_TX440;
            if (Array.IndexOf(MODS_ONLY_ON_DT, mod) >= 0)
                return isDt;
            if (Array.IndexOf(MODS_NOT_ON_DT, mod) >= 0)
                return !isDt;
            return true;
        }

        /// <summary>
        /// Запись включена, модули устройства - уровень Error, остальные - Off
        /// </summary>
        protected override void OnFactory()
        {
            _isLogEnableOnDevice = true;
            _mods = new MirevelDeviceLogLevel[MODS_COUNT];
            foreach (MirevelBlock mod in Enum.GetValues(typeof(MirevelBlock)))
                _mods[(int)mod] = IsModOnDevice(TypDevice, mod) ? MirevelDeviceLogLevel.Error : MirevelDeviceLogLevel.Off;
            LogDaysRecalculate();
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8((byte)(_isLogEnableOnDevice ? 1 : 0));
            for (int i = 0; i < MODS_COUNT; i++)
                list.AddByte8(i < _mods.Length ? (byte)_mods[i] : (byte)MirevelDeviceLogLevel.Off);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            bool isEnable = list.GetByte8() != 0;
            MirevelDeviceLogLevel[] mods = new MirevelDeviceLogLevel[MODS_COUNT];
            for (int i = 0; i < MODS_COUNT; i++)
            {
                byte level = list.GetByte8();
                // Неизвестный уровень считается наибольшим
                mods[i] = level > (byte)MirevelDeviceLogLevel.Max ? MirevelDeviceLogLevel.Max : (MirevelDeviceLogLevel)level;
            }
            _isLogEnableOnDevice = isEnable;
            _mods = mods;
            LogDaysRecalculate();
            return true;
        }
    }
}
