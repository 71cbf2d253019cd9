using System.Collections.Generic;

namespace SharpLib.Charting
{
    /// <summary>
    /// Данные одной линии графика: массивы X и Y одинаковой длины, заполняемые вызывающим кодом
    /// по индексу. Source отдаёт пары (X[i], Y[i]) и читает массивы в момент обхода, поэтому
    /// график показывает значения на момент отрисовки.
    /// </summary>
    public class LineDataSource
    {
        private readonly double[] _x;
        private readonly double[] _y;

        public LineDataSource(int count)
        {
            _x = new double[count];
            _y = new double[count];
        }

        public double[] X
        {
            get { return _x; }
        }

        public double[] Y
        {
            get { return _y; }
        }

        /// <summary>
        /// Точки для LineSeries.DataSource, по одной на индекс.
        /// </summary>
        public IEnumerable<DataPoint> Source
        {
            get { return GetPoints(); }
        }

        private IEnumerable<DataPoint> GetPoints()
        {
            for (int i = 0; i < _x.Length; i++)
            {
                yield return new DataPoint(_x[i], _y[i]);
            }
        }
    }
}
