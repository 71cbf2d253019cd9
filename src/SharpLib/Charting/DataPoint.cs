namespace SharpLib.Charting
{
    /// <summary>
    /// Точка графика в координатах данных: пара X, Y, которую LineDataSource.Source отдаёт серии.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{X}; {Y}")]
    public struct DataPoint
    {
        private readonly double _x;
        private readonly double _y;

        public double X
        {
            get { return _x; }
        }

        public double Y
        {
            get { return _y; }
        }

        public DataPoint(double x, double y)
        {
            _x = x;
            _y = y;
        }
    }
}
