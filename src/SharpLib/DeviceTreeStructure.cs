using System;

namespace SharpLib
{
    /// <summary>
    /// Состояние дерева и вкладок устройства, сохраняемое в XML-файле устройства: раскрытие и
    /// выбор узлов, имена разделов, последние открытые вкладки, выбранные на вкладках элементы.
    /// </summary>
    public class DeviceTreeStructure
    {
        // Разделов у устройства: 0 (само устройство) и 1..15
        private const int RAZDEL_COUNT = 16;
        // Адресов приборов в разделе: 0..16
        private const int RCD_IN_RAZDEL_COUNT = 17;
        // Модулей в слотах терминала (адреса 129, 130)
        private const int MODULE_COUNT = 2;
        private const int MODULE_ADDR_FIRST = 129;

        private bool _stiExpanded;
        private bool _stiSelected;
        private bool _ifacesSelected;
        private bool _diagnosticsSelected;
        private bool[] _moduleSelected;
        private string _stiTabName;
        private string _ifacesTabName;
        private string _diagnosticsTabName;
        private bool[] _razdelExpanded;
        private bool[] _razdelSelected;
        private string[] _objNameRazdel;
        private string[] _razdelTabName;
        private string[] _rcdTabName;
        private StiType _stiTypeSaved;
        private StiType _stiTypeSavedForSlot;
        private SibAnalogInTyp _sibAnalogInTypSaved;
        private Calib2Type _sibCalib2TypSaved;
        private TelemType _sibTelemTypeSaved;
        private TaskType _taskTypeSaved;

        public bool StiExpanded
        {
            get { return _stiExpanded; }
            set { _stiExpanded = value; }
        }

        public bool StiSelected
        {
            get { return _stiSelected; }
            set { _stiSelected = value; }
        }

        public bool IfacesSelected
        {
            get { return _ifacesSelected; }
            set { _ifacesSelected = value; }
        }

        public bool DiagnosticsSelected
        {
            get { return _diagnosticsSelected; }
            set { _diagnosticsSelected = value; }
        }

        // Выбор узлов модулей, индекс - адрес модуля минус 129
        public bool[] ModuleSelected
        {
            get { return _moduleSelected; }
            set { _moduleSelected = value; }
        }

        // Последняя открытая вкладка узла устройства
        public string StiTabName
        {
            get { return _stiTabName; }
            set { _stiTabName = value; }
        }

        // Последняя открытая вкладка узла интерфейсов
        public string IfacesTabName
        {
            get { return _ifacesTabName; }
            set { _ifacesTabName = value; }
        }

        // Последняя открытая вкладка узла диагностики
        public string DiagnosticsTabName
        {
            get { return _diagnosticsTabName; }
            set { _diagnosticsTabName = value; }
        }

        // Раскрытие узлов разделов, индекс - номер раздела
        public bool[] RazdelExpanded
        {
            get { return _razdelExpanded; }
            set { _razdelExpanded = value; }
        }

        // Выбор узлов разделов, индекс - номер раздела
        public bool[] RazdelSelected
        {
            get { return _razdelSelected; }
            set { _razdelSelected = value; }
        }

        // Названия объектов разделов, индекс - номер раздела
        public string[] ObjNameRazdel
        {
            get { return _objNameRazdel; }
            set { _objNameRazdel = value; }
        }

        // Последние открытые вкладки разделов, индекс - номер раздела
        public string[] RazdelTabName
        {
            get { return _razdelTabName; }
            set { _razdelTabName = value; }
        }

        // Последние открытые вкладки приборов, индекс 17 * раздел + адрес
        public string[] RcdTabName
        {
            get { return _rcdTabName; }
            set { _rcdTabName = value; }
        }

        // Выбранный канал оповещения устройства; Unknown - не выбран
        public StiType StiTypeSaved
        {
            get { return _stiTypeSaved; }
            set { _stiTypeSaved = value; }
        }

        // Выбранный канал оповещения модуля расширения; Unknown - не выбран
        public StiType StiTypeSavedForSlot
        {
            get { return _stiTypeSavedForSlot; }
            set { _stiTypeSavedForSlot = value; }
        }

        // Аналоговый вход, выбранный на вкладке калибровки
        public SibAnalogInTyp SibAnalogInTypSaved
        {
            get { return _sibAnalogInTypSaved; }
            set { _sibAnalogInTypSaved = value; }
        }

        // Таблица, выбранная на вкладке калибровки 2
        public Calib2Type SibCalib2TypSaved
        {
            get { return _sibCalib2TypSaved; }
            set { _sibCalib2TypSaved = value; }
        }

        // Канал, выбранный на вкладке телеметрии
        public TelemType SibTelemTypeSaved
        {
            get { return _sibTelemTypeSaved; }
            set { _sibTelemTypeSaved = value; }
        }

        // Задача, выбранная на вкладке задач
        public TaskType TaskTypeSaved
        {
            get { return _taskTypeSaved; }
            set { _taskTypeSaved = value; }
        }

        public DeviceTreeStructure()
        {
            _stiExpanded = true;
            _stiTabName = "";
            _ifacesTabName = "";
            _diagnosticsTabName = "";
            _moduleSelected = new bool[MODULE_COUNT];
            _razdelExpanded = new bool[RAZDEL_COUNT];
            _razdelSelected = new bool[RAZDEL_COUNT];
            _objNameRazdel = new string[RAZDEL_COUNT];
            _razdelTabName = new string[RAZDEL_COUNT];
            _rcdTabName = new string[RAZDEL_COUNT * RCD_IN_RAZDEL_COUNT];
            _stiTypeSaved = StiType.Unknown;
            _stiTypeSavedForSlot = StiType.Unknown;
            _sibAnalogInTypSaved = SibAnalogInTyp.Internal;
            _sibCalib2TypSaved = Calib2Type.Table1;
            _sibTelemTypeSaved = TelemType.Temperature;
            this.CheckAfterDeserialize();
        }

        public void StiSelectedChange(bool isSelected)
        {
            _stiSelected = isSelected;
        }

        public void IfacesSelectedChange(bool isSelected)
        {
            _ifacesSelected = isSelected;
        }

        public void DiagnosticsSelectedChange(bool isSelected)
        {
            _diagnosticsSelected = isSelected;
        }

        /// <summary>
        /// Адрес модуля 129 или 130; другие адреса не запоминаются
        /// </summary>
        public void ModuleSelectedChange(int addr, bool isSelected)
        {
            int idx = addr - MODULE_ADDR_FIRST;
            if (idx >= 0 && idx < _moduleSelected.Length)
                _moduleSelected[idx] = isSelected;
        }

        /// <summary>
        /// После загрузки из XML: массивы приводятся к полной длине (файл мог хранить их короче
        /// или не хранить вовсе), пустые строки заменяются на "".
        /// </summary>
        public void CheckAfterDeserialize()
        {
            _moduleSelected = Fit(_moduleSelected, MODULE_COUNT);
            _razdelExpanded = Fit(_razdelExpanded, RAZDEL_COUNT);
            _razdelSelected = Fit(_razdelSelected, RAZDEL_COUNT);
            _objNameRazdel = FitText(_objNameRazdel, RAZDEL_COUNT);
            _razdelTabName = FitText(_razdelTabName, RAZDEL_COUNT);
            _rcdTabName = FitText(_rcdTabName, RAZDEL_COUNT * RCD_IN_RAZDEL_COUNT);
            if (_stiTabName == null) _stiTabName = "";
            if (_ifacesTabName == null) _ifacesTabName = "";
            if (_diagnosticsTabName == null) _diagnosticsTabName = "";
        }

        private static bool[] Fit(bool[] array, int length)
        {
            if (array == null)
                array = new bool[length];
            if (array.Length < length)
                Array.Resize(ref array, length);
            return array;
        }

        private static string[] FitText(string[] array, int length)
        {
            if (array == null)
                array = new string[length];
            if (array.Length < length)
                Array.Resize(ref array, length);
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == null)
                    array[i] = "";
            }
            return array;
        }
    }
}
