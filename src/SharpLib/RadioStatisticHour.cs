/*
 * Holds one statistics interval as plain begin and end times plus a list of samples. Nothing here
 * checks that DtBeg precedes DtEnd or that samples fall inside the interval.
 */
using System;
using System.Collections.ObjectModel;

namespace SharpLib
{
    /// <summary>
    /// Часовой интервал статистики радиоканала [DtBeg, DtEnd) с отсчетами по времени
    /// </summary>
    public class RadioStatisticHour
    {
        private DateTime _dtBeg;
        private DateTime _dtEnd;
        private ObservableCollection<RadioStatisticSample> _radioStatColl;

        public DateTime DtBeg
        {
            get { return _dtBeg; }
            set { _dtBeg = value; }
        }

        public DateTime DtEnd
        {
            get { return _dtEnd; }
            set { _dtEnd = value; }
        }

        public ObservableCollection<RadioStatisticSample> RadioStatColl
        {
            get { return _radioStatColl; }
        }

        public RadioStatisticHour()
        {
            // The collection is created once and has no setter, so callers add or clear samples on
            // this same instance.
            _radioStatColl = new ObservableCollection<RadioStatisticSample>();
        }
    }
}
