/*
 * Answers fixed capability questions for each device type: which types work alone, which take
 * RS-485 child devices, which have an expansion slot, and which journals, key cells, inputs and
 * notification channels a type has. Most methods check membership in the private type arrays
 * through IsIn and build a new list on each call, so a caller may change the result without
 * touching the tables. GetKeysCount instead asks MirevelDeviceConfig for the type's block list. A
 * type found in no table gets an empty list, zero or false rather than null or an exception.
 */
using System.Collections.Generic;

namespace SharpLib
{
    /// <summary>
    /// Постоянные данные типов устройств: самостоятельные устройства, подключаемые по RS-485
    /// приборы, журналы, число ключей и шлейфов, каналы оповещения, слоты расширения.
    /// </summary>
    public static class MirevelDeviceModelConst
    {
        // Терминалы Mirag DT
        private static readonly MirevelDeviceTyp[] DEVICES_DT =
        {
            MirevelDeviceTyp.Mirag_DT_01, MirevelDeviceTyp.Mirag_DT_02, MirevelDeviceTyp.Mirag_DT_03
        };

        // Контроллеры (приборы, работающие самостоятельно)
        private static readonly MirevelDeviceTyp[] DEVICES_PANEL =
        {
            MirevelDeviceTyp.Mirag_T4_02, MirevelDeviceTyp.Mirag_T4_03, MirevelDeviceTyp.Mirag_T4_04,
            MirevelDeviceTyp.Mirag_A4_02, MirevelDeviceTyp.Mirag_A4_04, MirevelDeviceTyp.Mirag_AX4_01,
            MirevelDeviceTyp.Mirag_AXR_01, MirevelDeviceTyp.Mirag_M4_03, MirevelDeviceTyp.Mirag_M8_03,
            MirevelDeviceTyp.Mirag_M8_04, MirevelDeviceTyp.Mirag_M8_10, MirevelDeviceTyp.Mirag_M8_11,
            MirevelDeviceTyp.Mirag_S4, MirevelDeviceTyp.Mirag_SD_02, MirevelDeviceTyp.Mirag_GE_iX_01,
            MirevelDeviceTyp.Mirag_GE_X8_01, MirevelDeviceTyp.Mirag_GE_RX4_01, MirevelDeviceTyp.Mirag_GE_RX4_02,
            MirevelDeviceTyp.Mirag_GET_01, MirevelDeviceTyp.Mirag_iT_01,
            MirevelDeviceTyp.STEMAX_ESP, MirevelDeviceTyp.STEMAX_MX810, MirevelDeviceTyp.STEMAX_MX820,
            MirevelDeviceTyp.STEMAX_MX830, MirevelDeviceTyp.STEMAX_MX840, MirevelDeviceTyp.STEMAX_SX400,
            MirevelDeviceTyp.STEMAX_SX410, MirevelDeviceTyp.STEMAX_SX810, MirevelDeviceTyp.STEMAX_SX812,
            MirevelDeviceTyp.STEMAX_SX820, MirevelDeviceTyp.STEMAX_TX440, MirevelDeviceTyp.STEMAX_RX410,
            MirevelDeviceTyp.STEMAX_FX210, MirevelDeviceTyp.STEMAX_FX410, MirevelDeviceTyp.STEMAX_FX810,
            MirevelDeviceTyp.LiviSmartHub
        };

        // Контроллеры с разделами, к которым по RS-485 подключаются приборы
        private static readonly MirevelDeviceTyp[] DEVICES_RS485_MASTER =
        {
            MirevelDeviceTyp.Mirag_M4_03, MirevelDeviceTyp.Mirag_M8_03, MirevelDeviceTyp.Mirag_M8_04,
            MirevelDeviceTyp.Mirag_M8_10, MirevelDeviceTyp.Mirag_M8_11, MirevelDeviceTyp.Mirag_S4,
            MirevelDeviceTyp.Mirag_GE_iX_01, MirevelDeviceTyp.Mirag_GE_X8_01, MirevelDeviceTyp.Mirag_GE_RX4_01,
            MirevelDeviceTyp.Mirag_GE_RX4_02, MirevelDeviceTyp.STEMAX_ESP, MirevelDeviceTyp.STEMAX_MX810,
            MirevelDeviceTyp.STEMAX_MX820, MirevelDeviceTyp.STEMAX_MX830, MirevelDeviceTyp.STEMAX_MX840,
            MirevelDeviceTyp.STEMAX_SX400, MirevelDeviceTyp.STEMAX_SX410, MirevelDeviceTyp.STEMAX_SX810,
            MirevelDeviceTyp.STEMAX_SX812, MirevelDeviceTyp.STEMAX_SX820, MirevelDeviceTyp.STEMAX_RX410,
            MirevelDeviceTyp.STEMAX_FX210, MirevelDeviceTyp.STEMAX_FX410, MirevelDeviceTyp.STEMAX_FX810,
            MirevelDeviceTyp.LiviSmartHub
        };

        // Приборы, подключаемые к контроллеру по RS-485
        private static readonly MirevelDeviceTyp[] DEVICES_RS485_CHILD =
        {
            MirevelDeviceTyp.SKP_08_02, MirevelDeviceTyp.SKP_08_03, MirevelDeviceTyp.SKP_12_01,
            MirevelDeviceTyp.SMKU_02_Prof, MirevelDeviceTyp.Stemax_UPS122, MirevelDeviceTyp.Mirag_KD_04,
            MirevelDeviceTyp.Stemax_RZE_Livi, MirevelDeviceTyp.Mirag_TR_433L, MirevelDeviceTyp.Stemax_TR_Pyronix,
            MirevelDeviceTyp.Stemax_TR_Astra
        };

        // Контроллеры со слотом модуля расширения
        private static readonly MirevelDeviceTyp[] DEVICES_SLOT =
        {
            MirevelDeviceTyp.Mirag_M8_10, MirevelDeviceTyp.Mirag_M8_11, MirevelDeviceTyp.Mirag_GE_X8_01,
            MirevelDeviceTyp.STEMAX_ESP, MirevelDeviceTyp.STEMAX_MX810, MirevelDeviceTyp.STEMAX_MX820,
            MirevelDeviceTyp.STEMAX_MX830, MirevelDeviceTyp.STEMAX_MX840
        };

        /// <summary>
        /// Linear search over a short array; each public method calls it once or twice per query.
        /// </summary>
        private static bool IsIn(MirevelDeviceTyp[] list, MirevelDeviceTyp typ)
        {
            // Array.IndexOf returns -1 when typ is absent, so any index of 0 or more means the
            // type is listed.
            return System.Array.IndexOf(list, typ) >= 0;
        }

        /// <summary>
        /// Устройства, работающие самостоятельно (не модули и не приборы на шине RS-485)
        /// </summary>
        public static List<MirevelDeviceTyp> GetAloneDevices()
        {
            // The result keeps a fixed order: the three DT terminals, then Sibir_100, then the 36
            // panel types, 40 entries in all.
            List<MirevelDeviceTyp> list = new List<MirevelDeviceTyp>(DEVICES_DT);
            // Sibir_100 is in none of the arrays, so it is added on its own between the DT
            // terminals and the panels.
            list.Add(MirevelDeviceTyp.Sibir_100);
            list.AddRange(DEVICES_PANEL);
            return list;
        }

        /// <summary>
        /// Типы приборов, которые можно подключить по RS-485 к устройству typ
        /// </summary>
        public static List<MirevelDeviceTyp> GetChildsRs485(MirevelDeviceTyp typ)
        {
            // Every RS-485 master gets the same ten child types; copying the array keeps
            // DEVICES_RS485_CHILD unchanged when the caller edits the list.
            if (IsIn(DEVICES_RS485_MASTER, typ))
                return new List<MirevelDeviceTyp>(DEVICES_RS485_CHILD);
            // Non-masters, such as the DT terminals, Mirag_T4_02 or the child devices themselves,
            // get an empty list, so callers can loop over the result without a null check.
            return new List<MirevelDeviceTyp>();
        }

        /// <summary>
        /// Модули расширения, которые можно установить в слот устройства typ
        /// </summary>
        public static List<MirevelSlot> GetSlots(MirevelDeviceTyp typ)
        {
            List<MirevelSlot> list = new List<MirevelSlot>();
            // Every slot-capable controller offers the same four module kinds, in this order.
            if (IsIn(DEVICES_SLOT, typ))
            {
                list.Add(MirevelSlot.ET_01);
                list.Add(MirevelSlot.Altonika);
                list.Add(MirevelSlot.Leonard);
                list.Add(MirevelSlot.Strelec);
            }
            // Empty for any type outside DEVICES_SLOT.
            return list;
        }

        /// <summary>
        /// Журналы устройства с номерами банков. У терминалов DT есть журналы телеметрии и
        /// координат; у Сибири и у приборов на шине журналов нет.
        /// </summary>
        public static List<MirevelDeviceModelConstJournal> GetJournals(MirevelDeviceTyp typ)
        {
            List<MirevelDeviceModelConstJournal> list = new List<MirevelDeviceModelConstJournal>();
            // Bank numbers are fixed per journal kind, not per device. Mirag_M8_10 gets banks 0
            // and 1; Mirag_DT_01 gets banks 0 to 3; SKP_08_02 and Sibir_100 get no journals.
            if (IsIn(DEVICES_DT, typ) || IsIn(DEVICES_PANEL, typ))
            {
                list.Add(new MirevelDeviceModelConstJournal("Рабочие записи", 0));
                list.Add(new MirevelDeviceModelConstJournal("Сервисные записи", 1));
            }
            // DT terminals pass both checks, so their telemetry and coordinate journals follow the
            // two common ones and the bank numbers stay in list order.
            if (IsIn(DEVICES_DT, typ))
            {
                list.Add(new MirevelDeviceModelConstJournal("Телеметрия", 2));
                list.Add(new MirevelDeviceModelConstJournal("Координаты", 3));
            }
            return list;
        }

        /// <summary>
        /// Число ячеек базы электронных ключей (не больше 32 - столько владельцев ключей хранит
        /// модель); 0 - у устройства нет ключей
        /// </summary>
        public static int GetKeysCount(MirevelDeviceTyp typ)
        {
            // The answer depends on the configuration blocks MirevelDeviceConfig lists for the
            // type, not on the arrays in this class.
            List<DeviceBlockBaseTyp> blocks = MirevelDeviceConfig.GetBlockTyps(typ);
            // Either key block kind gives the same fixed DeviceBlockKeys.KEYS_COUNT; a type with
            // neither block has no key cells.
            if (blocks.Contains(DeviceBlockBaseTyp.Keys) || blocks.Contains(DeviceBlockBaseTyp.KeysMars))
                return DeviceBlockKeys.KEYS_COUNT;
            return 0;
        }

        /// <summary>
        /// Ключ можно прочитать считывателем устройства (окно чтения ключа)
        /// </summary>
        public static bool GetKeysReadable(MirevelDeviceTyp typ)
        {
            // Only the DT terminals and Sibir_100 pass this check, so a panel can have key cells
            // from GetKeysCount and still return false here.
            return IsIn(DEVICES_DT, typ) || typ == MirevelDeviceTyp.Sibir_100;
        }

        /// <summary>
        /// Номер первого раздела устройства в нумерации разделов шины RS-485. Только у
        /// Mirag GE-iX-01 он задается (0 или 1, см. MirevelDeviceModel.PartiteSetSelfNumber);
        /// здесь - его значение по умолчанию.
        /// </summary>
        public static int GetPartitionStart(MirevelDeviceTyp typ)
        {
            // Mirag_GE_iX_01 is the only special case; every other type, including types in no
            // table, starts at 0.
            if (typ == MirevelDeviceTyp.Mirag_GE_iX_01)
                return 1;
            return 0;
        }

        /// <summary>
        /// Число шлейфов (входов) устройства, занимаемых им в нумерации шлейфов раздела. Для
        /// большинства приборов оно стоит в названии модели (M8 - 8, T4 - 4).
        /// </summary>
        public static int GetShlsCount(MirevelDeviceTyp typ)
        {
            // Types without a case fall through to 0, for example Sibir_100, Mirag_KD_04,
            // SMKU_02_Prof and Stemax_UPS122.
            switch (typ)
            {
                case MirevelDeviceTyp.Mirag_DT_01:
                case MirevelDeviceTyp.Mirag_DT_02:
                case MirevelDeviceTyp.Mirag_DT_03:
                    // The three DT terminals share one count of 10.
                    return 10;
                case MirevelDeviceTyp.STEMAX_FX210:
                case MirevelDeviceTyp.Mirag_SD_02:
                    // STEMAX_FX210 and Mirag_SD_02 are the two-input types.
                    return 2;
                case MirevelDeviceTyp.Mirag_T4_02:
                case MirevelDeviceTyp.Mirag_T4_03:
                case MirevelDeviceTyp.Mirag_T4_04:
                case MirevelDeviceTyp.Mirag_A4_02:
                case MirevelDeviceTyp.Mirag_A4_04:
                case MirevelDeviceTyp.Mirag_AX4_01:
                case MirevelDeviceTyp.Mirag_AXR_01:
                case MirevelDeviceTyp.Mirag_M4_03:
                case MirevelDeviceTyp.Mirag_S4:
                case MirevelDeviceTyp.Mirag_GE_RX4_01:
                case MirevelDeviceTyp.Mirag_GE_RX4_02:
                case MirevelDeviceTyp.Mirag_GE_iX_01:
                case MirevelDeviceTyp.Mirag_GET_01:
                case MirevelDeviceTyp.Mirag_iT_01:
                case MirevelDeviceTyp.STEMAX_SX400:
                case MirevelDeviceTyp.STEMAX_SX410:
                case MirevelDeviceTyp.STEMAX_TX440:
                case MirevelDeviceTyp.STEMAX_FX410:
                case MirevelDeviceTyp.LiviSmartHub:
                    // Four-input types include some whose names carry no digit 4, such as
                    // Mirag_GE_iX_01, Mirag_GET_01, Mirag_iT_01 and LiviSmartHub.
                    return 4;
                case MirevelDeviceTyp.STEMAX_RX410:
                    // STEMAX_RX410 is the only type with 6, although its name would suggest 4.
                    return 6;
                case MirevelDeviceTyp.Mirag_M8_03:
                case MirevelDeviceTyp.Mirag_M8_04:
                case MirevelDeviceTyp.Mirag_M8_10:
                case MirevelDeviceTyp.Mirag_M8_11:
                case MirevelDeviceTyp.Mirag_GE_X8_01:
                case MirevelDeviceTyp.STEMAX_ESP:
                case MirevelDeviceTyp.STEMAX_MX810:
                case MirevelDeviceTyp.STEMAX_MX820:
                case MirevelDeviceTyp.STEMAX_MX830:
                case MirevelDeviceTyp.STEMAX_MX840:
                case MirevelDeviceTyp.STEMAX_SX810:
                case MirevelDeviceTyp.STEMAX_SX812:
                case MirevelDeviceTyp.STEMAX_SX820:
                case MirevelDeviceTyp.STEMAX_FX810:
                case MirevelDeviceTyp.SKP_08_02:
                case MirevelDeviceTyp.SKP_08_03:
                    // The eight-input group mixes controllers with the SKP_08 child devices.
                    return 8;
                case MirevelDeviceTyp.SKP_12_01:
                    // SKP_12_01 is the only type with 12.
                    return 12;
                case MirevelDeviceTyp.Mirag_TR_433L:
                case MirevelDeviceTyp.Stemax_TR_Pyronix:
                case MirevelDeviceTyp.Stemax_TR_Astra:
                case MirevelDeviceTyp.Stemax_RZE_Livi:
                    // The four radio receiver child types take 16 inputs each, the largest count
                    // here.
                    return 16;
            }
            return 0;
        }

        /// <summary>
        /// Каналы оповещения устройства в порядке показа на вкладке оповещений
        /// </summary>
        public static List<StiType> GetStiTypes(MirevelDeviceTyp typ)
        {
            // The channel order is TcpIp, Data, Sms, Voice; a type that lacks a channel skips it,
            // and the rest keep this order.
            List<StiType> list = new List<StiType>();
            if (IsIn(DEVICES_DT, typ))
            {
                // Every DT terminal has TcpIp and Sms, so Mirag_DT_03 gets just those two.
                list.Add(StiType.TcpIp);
                // Канал DATA и голосовой канал - у терминалов с линией данных и голосовой связью
                if (typ == MirevelDeviceTyp.Mirag_DT_01 || typ == MirevelDeviceTyp.Mirag_DT_02)
                    list.Add(StiType.Data);
                list.Add(StiType.Sms);
                // Only Mirag_DT_02 gets Voice, so it is the only DT terminal with all four
                // channels; Mirag_DT_01 gets TcpIp, Data and Sms.
                if (typ == MirevelDeviceTyp.Mirag_DT_02)
                    list.Add(StiType.Voice);
            }
            else if (IsIn(DEVICES_PANEL, typ))
            {
                // Each panel type gets all four channels, whatever its model.
                list.Add(StiType.TcpIp);
                list.Add(StiType.Data);
                list.Add(StiType.Sms);
                list.Add(StiType.Voice);
            }
            // Child devices, Sibir_100 and unlisted types get an empty list.
            return list;
        }
    }
}
