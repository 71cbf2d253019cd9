using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Данные одного выхода, общие для выходов всех устройств; DeviceBlockOutput переадресует к
    /// ним свои свойства и сохраняется в XML через этот объект. Видимость элементов и список
    /// тактик - состояние экрана, в XML не сохраняются.
    /// </summary>
    public class CommonBlockOutput
    {
        private int _index;
        private string _name;
        private OutputTactic _tactic;
        private List<string> _tacticItems;
        private byte _invert;
        // Visibility is kept as its number, so the class loads where WPF is absent; only the
        // Visibility properties need PresentationCore.
        private int _invertVisible;
        private byte _control;
        private int _controlVisible;
        private uint _termoIndex;
        private uint _termoGid;
        private uint _termoIndexEx;
        private bool _isTelemExSupported;
        private short _termoMin;
        private short _termoMax;
        private uint _delaySec;
        private bool _isOutSirenOnExit;
        private bool _isOutSirenOnEntrance;

        /// <summary>
        /// Номер выхода в блоке, с 0
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public OutputTactic Tactic
        {
            get { return _tactic; }
            set { _tactic = value; }
        }

        [XmlIgnore]
        public List<string> TacticItems
        {
            get { return _tacticItems; }
            set { _tacticItems = value; }
        }

        /// <summary>
        /// 0 - прямой выход, 1 - инверсный
        /// </summary>
        public byte Invert
        {
            get { return _invert; }
            set { _invert = value; }
        }

        [XmlIgnore]
        public Visibility InvertVisible
        {
            get { return (Visibility)_invertVisible; }
            set { _invertVisible = (int)value; }
        }

        public byte Control
        {
            get { return _control; }
            set { _control = value; }
        }

        [XmlIgnore]
        public Visibility ControlVisible
        {
            get { return (Visibility)_controlVisible; }
            set { _controlVisible = (int)value; }
        }

        public uint TermoIndex
        {
            get { return _termoIndex; }
            set { _termoIndex = value; }
        }

        public uint TermoGid
        {
            get { return _termoGid; }
            set { _termoGid = value; }
        }

        public uint TermoIndexEx
        {
            get { return _termoIndexEx; }
            set { _termoIndexEx = value; }
        }

        [XmlIgnore]
        public bool IsTelemExSupported
        {
            get { return _isTelemExSupported; }
            set { _isTelemExSupported = value; }
        }

        public short TermoMin
        {
            get { return _termoMin; }
            set { _termoMin = value; }
        }

        public short TermoMax
        {
            get { return _termoMax; }
            set { _termoMax = value; }
        }

        /// <summary>
        /// Задержка, с; 0, 0xFFFFFFFE и 0xFFFFFFFF - особые отметки (см. DeviceBlockOutput)
        /// </summary>
        public uint DelaySec
        {
            get { return _delaySec; }
            set { _delaySec = value; }
        }

        public bool IsOutSirenOnExit
        {
            get { return _isOutSirenOnExit; }
            set { _isOutSirenOnExit = value; }
        }

        public bool IsOutSirenOnEntrance
        {
            get { return _isOutSirenOnEntrance; }
            set { _isOutSirenOnEntrance = value; }
        }

        public CommonBlockOutput()
        {
            _name = "";
            _tacticItems = new List<string>();
            _invertVisible = (int)Visibility.Collapsed;
            _controlVisible = (int)Visibility.Collapsed;
            _delaySec = uint.MaxValue;
        }
    }
}
