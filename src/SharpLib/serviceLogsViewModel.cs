/*
 * Wraps one device log block as a list row: it shows the block's name and exposes that block's log
 * level as text for a combo box. The level is read from and written to whichever block-log profile
 * ApplyViewModel last supplied. A row starts with no profile, so ApplyViewModel must run before
 * LogLevel is read or set.
 */
using System.Collections.Generic;

namespace SharpLib
{
    public class ServiceLogsViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// Profile whose level table this row edits. It stays null until ApplyViewModel supplies
        /// one and is replaced whenever the window switches profiles.
        /// </summary>
        private DeviceBlockLog _blockLog;
        private MirevelBlock _mirevelBlock;

        public string Name { get { return Attributes.ToText(_mirevelBlock); } }

        public string LogLevel
        {
            // The block's enum value, cast to byte, indexes the profile's level table, so each row
            // touches only its own slot.
            get { return Attributes.ToText(_blockLog.Mods[(byte)_mirevelBlock]); }
            set
            {
                // Text that matches none of the six level names falls back to Off.
                MirevelDeviceLogLevel level = MirevelDeviceLogLevel.Off;
                if (value == Attributes.ToText(MirevelDeviceLogLevel.Off))
                {
                    level = MirevelDeviceLogLevel.Off;
                }
                else if (value == Attributes.ToText(MirevelDeviceLogLevel.Error))
                {
                    level = MirevelDeviceLogLevel.Error;
                }
                else if (value == Attributes.ToText(MirevelDeviceLogLevel.Warning))
                {
                    level = MirevelDeviceLogLevel.Warning;
                }
                else if (value == Attributes.ToText(MirevelDeviceLogLevel.Info))
                {
                    level = MirevelDeviceLogLevel.Info;
                }
                else if (value == Attributes.ToText(MirevelDeviceLogLevel.Debug))
                {
                    level = MirevelDeviceLogLevel.Debug;
                }
                else if (value == Attributes.ToText(MirevelDeviceLogLevel.Max))
                {
                    level = MirevelDeviceLogLevel.Max;
                }
                // IsDirty is raised only on a real change, so picking the level already stored
                // leaves the profile clean.
                if (_blockLog.Mods[(byte)_mirevelBlock] != level)
                {
                    _blockLog.Mods[(byte)_mirevelBlock] = level;
                    _blockLog.IsDirty = true;
                }
            }
        }

        public List<string> LogLevelItems { get; set; }

        public bool ComboEnabled { get; set; }

        public ServiceLogsViewModel(MirevelBlock mirevelBlock)
        {
            _blockLog = null;
            _mirevelBlock = mirevelBlock;

            // The items come from the same ToText calls the setter compares against, so every
            // choice in the list maps back to a level.
            LogLevelItems = new List<string>();
            LogLevelItems.Add(Attributes.ToText(MirevelDeviceLogLevel.Off));
            LogLevelItems.Add(Attributes.ToText(MirevelDeviceLogLevel.Error));
            LogLevelItems.Add(Attributes.ToText(MirevelDeviceLogLevel.Warning));
            LogLevelItems.Add(Attributes.ToText(MirevelDeviceLogLevel.Info));
            LogLevelItems.Add(Attributes.ToText(MirevelDeviceLogLevel.Debug));
            LogLevelItems.Add(Attributes.ToText(MirevelDeviceLogLevel.Max));

            ComboEnabled = false;
        }

        public void ApplyViewModel(DeviceBlockLog blockLog, bool comboEnabled)
        {
            _blockLog = blockLog;

            ComboEnabled = comboEnabled;

            // Notifications go out only when a profile is attached, because the LogLevel getter
            // reads through the profile.
            if (_blockLog != null)
            {
                OnPropertyChanged("LogLevel");
                OnPropertyChanged("ComboEnabled");
            }
        }
    }
}
