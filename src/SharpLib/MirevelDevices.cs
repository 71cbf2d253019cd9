using System;

namespace SharpLib
{
    /// <summary>
    /// Названия типов устройств. Название берется из [Description] значения MirevelDeviceTyp;
    /// по нему же тип находится обратно (списки выбора типа хранят названия).
    /// </summary>
    public static class MirevelDevices
    {
        public static string GetDesc(MirevelDeviceTyp typ)
        {
            return typ.ToText();
        }

        /// <summary>
        /// Тип по названию; Unknow, если название не найдено
        /// </summary>
        public static MirevelDeviceTyp GetTyp(string desc)
        {
            foreach (MirevelDeviceTyp typ in Enum.GetValues(typeof(MirevelDeviceTyp)))
            {
                if (GetDesc(typ) == desc)
                    return typ;
            }
            return MirevelDeviceTyp.Unknow;
        }

        /// <summary>
        /// Терминалы семейства Сибирь: сам терминал и его модули
        /// </summary>
        public static bool IsSiberia(MirevelDeviceTyp typ)
        {
            switch (typ)
            {
                case MirevelDeviceTyp.Sibir_100:
                case MirevelDeviceTyp.Sibir_Term_Unknown:
                case MirevelDeviceTyp.Sibir_Term_Glonas:
                case MirevelDeviceTyp.Sibir_Term_Wismo218:
                case MirevelDeviceTyp.Sibir_Term_WM6615:
                case MirevelDeviceTyp.Sibir_Term_TR800:
                case MirevelDeviceTyp.Sibir_Term_TM2:
                case MirevelDeviceTyp.Sibir_Term_SIM300:
                case MirevelDeviceTyp.Sibir_Term_Flying:
                    return true;
            }
            return false;
        }
    }
}
