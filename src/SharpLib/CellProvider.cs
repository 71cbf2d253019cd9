namespace SharpLib
{
    /// <summary>
    /// Оператор сотовой связи: название, значок и настройки доступа (APN, логин, пароль, USSD)
    /// </summary>
    public class CellProvider
    {
        private int _id;
        private string _name;
        private string _iconFile;
        private string _ussd;
        private string _login;
        private string _pass;
        private string _apn;
        private string _ussdSelfNumber;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Название оператора (уникально в списке операторов программы)
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Файл значка; по нему оператор относится к одному из CellProviderTypes.List
        /// </summary>
        public string IconFile
        {
            get { return _iconFile; }
            set { _iconFile = value; }
        }

        /// <summary>
        /// USSD запрос баланса
        /// </summary>
        public string Ussd
        {
            get { return _ussd; }
            set { _ussd = value; }
        }

        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        public string Pass
        {
            get { return _pass; }
            set { _pass = value; }
        }

        public string Apn
        {
            get { return _apn; }
            set { _apn = value; }
        }

        /// <summary>
        /// USSD запрос своего номера
        /// </summary>
        public string UssdSelfNumber
        {
            get { return _ussdSelfNumber; }
            set { _ussdSelfNumber = value; }
        }

        public CellProvider()
        {
            _name = "";
            _iconFile = "";
            _ussd = "";
            _login = "";
            _pass = "";
            _apn = "";
            _ussdSelfNumber = "";
        }

        public CellProvider(int id, string name, string iconFile, string ussd, string login, string pass, string apn, string ussdSelfNumber)
        {
            _id = id;
            _name = name;
            _iconFile = iconFile;
            _ussd = ussd;
            _login = login;
            _pass = pass;
            _apn = apn;
            _ussdSelfNumber = ussdSelfNumber;
        }
    }
}
