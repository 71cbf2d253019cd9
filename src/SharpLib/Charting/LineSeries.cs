using System.Collections.Generic;
using System.Windows.Media;

namespace SharpLib.Charting
{
    /// <summary>
    /// Линия графика: точки из DataSource соединяются ломаной цвета LineBrush толщиной
    /// LineThickness, Title подписывается в легенде. Chart читает свойства при отрисовке.
    /// </summary>
    public class LineSeries
    {
        private IEnumerable<DataPoint> _dataSource;
        private Brush _lineBrush;
        private double _lineThickness;
        private string _title;

        public LineSeries()
        {
            _lineBrush = Brushes.Black;
            _lineThickness = 1.0;
            _title = "";
        }

        public IEnumerable<DataPoint> DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        public Brush LineBrush
        {
            get { return _lineBrush; }
            set { _lineBrush = value; }
        }

        public double LineThickness
        {
            get { return _lineThickness; }
            set { _lineThickness = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
    }
}
