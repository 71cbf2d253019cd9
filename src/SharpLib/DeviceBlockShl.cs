namespace SharpLib
{
    /// <summary>
    /// Один шлейф блока шлейфов: тип, уточненный тип и признаки
    /// </summary>
    public class DeviceBlockShl
    {
        private MirevelShlTyp _typ;
        private MirevelShlTypDetailed _typDetailedOverride;
        private bool _auto;
        private bool _pause;
        private bool _isMark_Kts;
        private bool _isMark_Water;
        private bool _isMark_Gas;

        public MirevelShlTyp Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }

        /// <summary>
        /// Уточненный тип, заданный для шлейфа; Unknow - не задан
        /// </summary>
        public MirevelShlTypDetailed TypDetailedOverride
        {
            get { return _typDetailedOverride; }
            set { _typDetailedOverride = value; }
        }

        /// <summary>
        /// Автоперевзятие
        /// </summary>
        public bool Auto
        {
            get { return _auto; }
            set { _auto = value; }
        }

        /// <summary>
        /// Задержка на вход (шлейф с паузой)
        /// </summary>
        public bool Pause
        {
            get { return _pause; }
            set { _pause = value; }
        }

        /// <summary>
        /// Отметка: КТС
        /// </summary>
        public bool IsMark_Kts
        {
            get { return _isMark_Kts; }
            set { _isMark_Kts = value; }
        }

        /// <summary>
        /// Отметка: датчик протечки воды
        /// </summary>
        public bool IsMark_Water
        {
            get { return _isMark_Water; }
            set { _isMark_Water = value; }
        }

        /// <summary>
        /// Отметка: датчик утечки газа
        /// </summary>
        public bool IsMark_Gas
        {
            get { return _isMark_Gas; }
            set { _isMark_Gas = value; }
        }

        public DeviceBlockShl()
        {
        }
    }
}
