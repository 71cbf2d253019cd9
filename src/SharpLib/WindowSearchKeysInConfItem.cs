/*
 * Holds one key found in a configuration, with its text, owner, device serial and partition
 * number. It also builds a display label for the device and partition from private names that only
 * the full constructor sets.
 */
namespace SharpLib
{
    public class WindowSearchKeysInConfItem
    {
        public int Index { get; set; }
        /// <summary>
        /// One-based form of Index, so Index 0 shows as 1.
        /// </summary>
        public int KeyIndex => Index + 1;
        public string KeyText { get; set; }
        public string KeyOwner { get; set; }

        public string KeyDevice
        {
            get
            {
                // Without an object name the serial leads, so serial 123 and model M give "[123] -
                // M ", trailing space included.
                var deviceName = _objName != "" ? _objName + " [" + Serial + "]" : $"[{Serial}] - {_modelName} ";

                // The shown partition number is offset by the start value, so Razdel 2 with start
                // 1 shows as 3.
                var rIdx = Razdel + _razdelStart;

                var razdelName = _razdelName != "" ? _razdelName + " [" + rIdx + "]" : "Раздел " + rIdx;
                return deviceName + " -> " + razdelName;

            }
        }

        public uint Serial { get; set; }
        public int Razdel { get; set; }
        private string _objName;
        private string _modelName;
        private string _razdelName;
        private int _razdelStart;

        public WindowSearchKeysInConfItem()
        {
        }

        /// <summary>
        /// The start value and the three names are kept privately and only feed KeyDevice.
        /// </summary>
        public WindowSearchKeysInConfItem(int index, string keyText, string keyOwner, uint serial, int razdel, int razdelStart, string objName, string modelName, string razdelName)
        {
            Index = index;
            KeyText = keyText;
            KeyOwner = keyOwner;
            Serial = serial;
            Razdel = razdel;
            _objName = objName;
            _modelName = modelName;
            _razdelName = razdelName;
            _razdelStart = razdelStart;
        }
    }
}
