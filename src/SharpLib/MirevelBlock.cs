/*
 * Numbers the firmware modules whose service-record level can be set, one byte per value, each
 * with a Russian caption held in a Description attribute. The numbers run without gaps from 0 to
 * 76, so 77 modules are addressed. Since the number is the position of the module's level, a
 * member's numeric value carries the meaning and its identifier is only a label.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Программный модуль устройства, для которого задается уровень сервисных записей.
    /// Номер значения - индекс уровня модуля в DeviceBlockLog.Mods (и в байтах блока LOG).
    /// Значения идут в порядке модулей прошивки; Gps и ModemPower есть только у Mirag DT
    /// (у них они стоят на месте Transit и Private) и добавлены в конец.
    /// </summary>
    public enum MirevelBlock : byte
    {
        /// <summary>
        /// The caption sits in a DescriptionAttribute, apart from the identifier, so it can be
        /// edited without touching the number that positions the level.
        /// </summary>
        [Description("Конфигурация")]
        Config = 0,
        /// <summary>
        /// Netman is 1, so its level is the second entry, right after Config at 0.
        /// </summary>
        [Description("Менеджер сетей")]
        Netman = 1,
        [Description("СТИ")]
        Sti = 2,
        [Description("Ядро")]
        Kernel = 3,
        [Description("Пульт")]
        Rcd = 4,
        [Description("ДВН")]
        Dvn = 5,
        [Description("RS-485")]
        Rs485 = 6,
        [Description("Менеджер модема")]
        ManModem = 7,
        [Description("Менеджер Ethernet")]
        ManEth = 8,
        [Description("Менеджер телефонной линии")]
        ManTelecom = 9,
        [Description("Загрузчик")]
        Boot = 10,
        [Description("Менеджер радиоканала")]
        ManRadio = 11,
        [Description("Телеметрия")]
        Telemetry = 12,
        [Description("Менеджер последовательного порта")]
        ManSerial = 13,
        /// <summary>
        /// ManModem_2 (14) is a separate member from ManModem (7), with its own caption and its own
        /// level position.
        /// </summary>
        [Description("Менеджер модема 2")]
        ManModem_2 = 14,
        [Description("Программный сторож")]
        SoftWdt = 15,
        [Description("Статистика")]
        Stats = 16,
        [Description("Выключение")]
        Shutdown = 17,
        [Description("Антенна")]
        Antenna = 18,
        [Description("Тест")]
        Test = 19,
        [Description("Тест 2")]
        Test2 = 20,
        /// <summary>
        /// Record and Record2, like Test and Test2 above, are neighbouring but independent
        /// positions; changing one leaves the other's level alone.
        /// </summary>
        [Description("Запись")]
        Record = 21,
        [Description("Запись 2")]
        Record2 = 22,
        [Description("Сервис")]
        Service = 23,
        [Description("Уровень сигнала")]
        Level = 24,
        [Description("Баланс")]
        Balance = 25,
        [Description("Регистрация в сети")]
        Reg = 26,
        [Description("Чтение SMS")]
        ReadSms = 27,
        [Description("Входящие вызовы")]
        Incoming = 28,
        [Description("SIM 2")]
        Sim2 = 29,
        [Description("Планировщик")]
        Planning = 30,
        [Description("Синхронизация SMS")]
        SyncSms = 31,
        [Description("GPRS")]
        Gprs = 32,
        /// <summary>
        /// Transit (33) and Private (34) keep these numbers for every device type, since the enum
        /// has a single member per number.
        /// </summary>
        [Description("Транзит")]
        Transit = 33,
        [Description("Приватный канал")]
        Private = 34,
        [Description("Засыпание модема")]
        ModemSleep = 35,
        [Description("SMS-команды")]
        SmsCommand = 36,
        [Description("Канал МИ")]
        ChMi = 37,
        [Description("Канал DATA")]
        ChData = 38,
        [Description("Канал SMS")]
        ChSms = 39,
        [Description("Голосовой канал")]
        ChVoice = 40,
        [Description("Канал Ethernet")]
        ChEth = 41,
        [Description("Канал USB")]
        ChUsb = 42,
        [Description("Канал телефонной линии")]
        ChTelecom = 43,
        [Description("Канал Bluetooth")]
        ChBluetooth = 44,
        [Description("Сокеты")]
        Sock = 45,
        [Description("Модем")]
        Modem = 46,
        [Description("Протокол MSRV")]
        ProtoMsrv = 47,
        [Description("Телефонная линия")]
        Telecom = 48,
        [Description("Протокол Форт-Телеком")]
        ProtoFB = 49,
        [Description("Протокол Contact ID")]
        ProtoCid = 50,
        [Description("Протокол SIA")]
        ProtoSia = 51,
        [Description("Шина 1-Wire")]
        Dallas = 52,
        [Description("Клавиатура")]
        ExKd = 53,
        [Description("Меню")]
        Menu = 54,
        [Description("Датчики температуры")]
        ExDs18 = 55,
        [Description("Протокол Альтоника")]
        ProtoAloton = 56,
        [Description("Ethernet")]
        Eth = 57,
        [Description("Последовательный порт")]
        Serial = 58,
        [Description("Порт SPI")]
        SerialSpi = 59,
        [Description("Навигация")]
        Navigate = 60,
        [Description("Радиоканал")]
        Radio = 61,
        [Description("Протокол EGTS")]
        ProtEgts = 62,
        [Description("Драйвер RS-485")]
        DrvRs485 = 63,
        [Description("Драйвер Астра")]
        DrvAstra = 64,
        [Description("Драйвер Стрелец")]
        DrvStrelec = 65,
        [Description("Драйвер Транзит")]
        DrvTransit = 66,
        [Description("Драйвер радиоканала")]
        DrvRadio = 67,
        [Description("Драйвер телефонной линии")]
        DrvPstn = 68,
        [Description("Драйвер Болид")]
        DrvBolid = 69,
        /// <summary>
        /// From 70 to 74 the identifiers are upper case with underscores; ToString and Enum.Parse
        /// use them exactly as written, so code matching members by name must use this spelling.
        /// </summary>
        [Description("Драйвер Астра-М")]
        DRV_ASTRAM = 70,
        [Description("Протокол DNS")]
        PROTO_DNS = 71,
        [Description("Команды")]
        CMD = 72,
        [Description("Драйвер Леонардо")]
        DRV_LEO = 73,
        [Description("Драйвер Рубеж")]
        DRV_RUBEZH = 74,
        /// <summary>
        /// Gps (75) and ModemPower (76) come after every other module. A new module must take 77,
        /// because inserting a value earlier would shift the position of every later module's
        /// level.
        /// </summary>
        [Description("GPS/ГЛОНАСС")]
        Gps = 75,
        /// <summary>
        /// The highest value in use; the byte base type allows values up to 255.
        /// </summary>
        [Description("Питание модема")]
        ModemPower = 76
    }
}
