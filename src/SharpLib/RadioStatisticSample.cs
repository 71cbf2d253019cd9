using System;

namespace SharpLib
{
    /// <summary>
    /// Отсчет статистики радиоканала с моментом получения
    /// </summary>
    public class RadioStatisticSample
    {
        private DateTime _dt;

        public DateTime Dt
        {
            get { return _dt; }
            set { _dt = value; }
        }

        public RadioStatisticSample()
        {
            _dt = DateTime.Now;
        }
    }
}
