/*
 * Holds the name and bank number pair that GetJournals creates for each device journal; the
 * properties are plain settable fields and accept any values the caller passes.
 */
namespace SharpLib
{
    /// <summary>
    /// Журнал устройства: название и номер банка журнала в устройстве
    /// </summary>
    public class MirevelDeviceModelConstJournal
    {
        private string _name;
        private int _bank;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Bank
        {
            get { return _bank; }
            set { _bank = value; }
        }

        public MirevelDeviceModelConstJournal(string name, int bank)
        {
            _name = name;
            _bank = bank;
        }
    }
}
