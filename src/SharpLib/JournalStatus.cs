namespace SharpLib
{
    /// <summary>
    /// Состояние операции с журналом, передаваемое из рабочего потока в окно:
    /// Progress -1 - итог или ошибка (Message), 0 - ожидание без хода, 1..100 - ход в процентах
    /// </summary>
    public class JournalStatus
    {
        private int _progress;
        private string _message;

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public JournalStatus(int progress, string message)
        {
            _progress = progress;
            _message = message;
        }
    }
}
