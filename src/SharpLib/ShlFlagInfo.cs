/*
 * Carries one loop's device type, index, two loop-type values and two precomputed Visibility
 * values as plain settable properties. It has no logic and raises no change notifications, so
 * readers see only what the caller assigned before handing the object over. Nothing ties the
 * visibility values to the other fields; each is set independently.
 */
using System.Windows;

namespace SharpLib
{
    /// <summary>
    /// Данные шлейфа для конвертеров видимости признаков (ShlTypVisibleConverter,
    /// ShlTypVisibleConverterFire)
    /// </summary>
    public class ShlFlagInfo
    {
        private MirevelDeviceTyp _deviceTyp;
        private int _idx;
        private MirevelShlTyp _shlTyp;
        private MirevelShlTypDetailed _shlTypDetailed;
        /// <summary>
        /// Both visibility fields start as Visibility.Visible, the enum's zero value, until a
        /// caller assigns them, so an unset instance shows rather than hides.
        /// </summary>
        private Visibility _scheduleVisible;
        private Visibility _pcnFireInvertAutoVisible;

        public MirevelDeviceTyp DeviceTyp
        {
            get { return _deviceTyp; }
            set { _deviceTyp = value; }
        }

        // Номер шлейфа в устройстве
        public int Idx
        {
            get { return _idx; }
            set { _idx = value; }
        }

        public MirevelShlTyp ShlTyp
        {
            get { return _shlTyp; }
            set { _shlTyp = value; }
        }

        public MirevelShlTypDetailed ShlTypDetailed
        {
            get { return _shlTypDetailed; }
            set { _shlTypDetailed = value; }
        }

        public Visibility ScheduleVisible
        {
            get { return _scheduleVisible; }
            set { _scheduleVisible = value; }
        }

        public Visibility PcnFireInvertAutoVisible
        {
            get { return _pcnFireInvertAutoVisible; }
            set { _pcnFireInvertAutoVisible = value; }
        }
    }
}
