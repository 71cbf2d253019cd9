namespace SharpLib
{
    /// <summary>
    /// Вход блока тактики
    /// </summary>
    public class DeviceBlockSibTacticIn
    {
        private InputTactic _tactic;
        private bool _invert;
        private ushort _time;

        public InputTactic Tactic
        {
            get { return _tactic; }
            set { _tactic = value; }
        }

        public bool Invert
        {
            get { return _invert; }
            set { _invert = value; }
        }

        /// <summary>
        /// Значение InputDuration (мс); для импульсного входа - число импульсов 1..999
        /// </summary>
        public ushort Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public DeviceBlockSibTacticIn()
        {
        }
    }
}
