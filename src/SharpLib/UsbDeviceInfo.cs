namespace SharpLib
{
    /// <summary>
    /// Порт USB, на котором найдено устройство, и состояние попыток подключения к нему
    /// </summary>
    public class UsbDeviceInfo
    {
        /// <summary>
        /// Неподключенный порт опрашивается заново раз в (DecimationCounterMax + 1) поисков
        /// </summary>
        public const int DECIMATION_COUNTER_MAX = 10;

        private string _name;
        private bool _isConnected;
        private bool _haveSeenBefore;
        private string _repeatingError;
        private int _decimationCounter;
        private int _decimationCounterMax;

        public UsbDeviceInfo(string name)
        {
            _name = name;
            _isConnected = false;
            _haveSeenBefore = false;
            _repeatingError = "";
            _decimationCounter = 0;
            _decimationCounterMax = DECIMATION_COUNTER_MAX;
        }

        /// <summary>
        /// Имя COM порта
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }

        public bool HaveSeenBefore
        {
            get { return _haveSeenBefore; }
            set { _haveSeenBefore = value; }
        }

        /// <summary>
        /// Последняя ошибка подключения (выводится в журнал один раз)
        /// </summary>
        public string RepeatingError
        {
            get { return _repeatingError; }
            set { _repeatingError = value; }
        }

        public int DecimationCounter
        {
            get { return _decimationCounter; }
            set { _decimationCounter = value; }
        }

        public int DecimationCounterMax
        {
            get { return _decimationCounterMax; }
            set { _decimationCounterMax = value; }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
