namespace SharpLib
{
    /// <summary>
    /// Событие журнала устройства, как его передал прибор (см. JournalRead в ProtoMsrv)
    /// </summary>
    public class JournalLogEvent
    {
        private string _time;
        private string _text;
        private string _gps;
        private int _counter;
        private bool _prependCounter;

        /// <summary>
        /// Время события по часам прибора: "дд.ММ.гггг чч:мм:сс"
        /// </summary>
        public string Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        /// <summary>
        /// Координаты GPS текстом; "" - событие без координат
        /// </summary>
        public string Gps
        {
            get { return _gps; }
            set { _gps = value; }
        }

        /// <summary>
        /// Номер события (счетчик прибора)
        /// </summary>
        public int Counter
        {
            get { return _counter; }
            set { _counter = value; }
        }

        /// <summary>
        /// Номер выводится перед строкой события при экспорте (событие с номером)
        /// </summary>
        public bool PrependCounter
        {
            get { return _prependCounter; }
            set { _prependCounter = value; }
        }

        public JournalLogEvent()
        {
            _time = "";
            _text = "";
            _gps = "";
            _counter = 0;
            _prependCounter = false;
        }
    }
}
