/*
 * Holds the settings of one tactic block output, namely the chosen OutputTactic, an invert flag
 * and a time value, as plain get and set properties with no checks or conversion.
 */
namespace SharpLib
{
    /// <summary>
    /// Выход блока тактики
    /// </summary>
    public class DeviceBlockSibTacticOut
    {
        private OutputTactic _tactic;
        private bool _invert;
        /// <summary>
        /// The time is stored as given, and no range is checked here.
        /// </summary>
        private ushort _time;

        public OutputTactic Tactic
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
        /// Значение OutputDuration (десятые доли секунды)
        /// </summary>
        public ushort Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public DeviceBlockSibTacticOut()
        {
        }
    }
}
