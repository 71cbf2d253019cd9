using System.Linq;
using SharpLib.Charting;
using Xunit;

namespace DriveConfigurator.Tests
{
    public class ChartTests
    {
        [Fact]
        public void FitToViewCoversEverySourcePointWithMargin()
        {
            // Как у вкладки калибровки: X — номер точки, слоты после последней точки повторяют её.
            LineDataSource data = new LineDataSource(5);
            double[] ys = { 10, -30, 50, 50, 50 };
            for (int i = 0; i < 5; i++)
            {
                data.X[i] = i < 3 ? i + 1 : 3;
                data.Y[i] = ys[i];
            }

            Range<double> x, y;
            Assert.True(ChartMath.FitToView(data.Source, out x, out y));
            Assert.Equal(1 - 0.1, x.Min, 9);
            Assert.Equal(3 + 0.1, x.Max, 9);
            Assert.Equal(-30 - 4, y.Min, 9);
            Assert.Equal(50 + 4, y.Max, 9);

            // Значения, записанные после получения Source, видны при следующем обходе.
            var source = data.Source;
            data.Y[4] = 130;
            Assert.True(ChartMath.FitToView(source, out x, out y));
            Assert.Equal(130 + 8, y.Max, 9);

            // Пустая калибровка (все нули) даёт невырожденную область вокруг нуля.
            LineDataSource zeros = new LineDataSource(64);
            Assert.True(ChartMath.FitToView(zeros.Source, out x, out y));
            Assert.Equal(-1.1, x.Min, 9);
            Assert.Equal(1.1, y.Max, 9);

            // Без конечных точек подгонять не к чему; NaN в остальных точках не учитывается.
            Assert.False(ChartMath.FitToView(new LineDataSource(0).Source, out x, out y));
            LineDataSource withNaN = new LineDataSource(3);
            withNaN.X[0] = 0; withNaN.Y[0] = 0;
            withNaN.X[1] = double.NaN; withNaN.Y[1] = 1000;
            withNaN.X[2] = 10; withNaN.Y[2] = 20;
            Assert.True(ChartMath.FitToView(withNaN.Source, out x, out y));
            Assert.Equal(21, y.Max, 9);
        }

        [Fact]
        public void PointsMapOntoThePlotAreaWithYUpward()
        {
            // Область трекера: x от -5 до 210, y от -5 до 135, на поле 430 x 280 пикселов со
            // сдвигом (48; 8).
            Range<double> vx = new Range<double>(-5, 210);
            Range<double> vy = new Range<double>(-5, 135);

            Assert.Equal(48, ChartMath.ToScreenX(-5, vx, 48, 430), 9);
            Assert.Equal(478, ChartMath.ToScreenX(210, vx, 48, 430), 9);
            Assert.Equal(48 + 215, ChartMath.ToScreenX(102.5, vx, 48, 430), 9);

            // Верх области данных — верх поля, низ — низ поля.
            Assert.Equal(8, ChartMath.ToScreenY(135, vy, 8, 280), 9);
            Assert.Equal(288, ChartMath.ToScreenY(-5, vy, 8, 280), 9);
            Assert.Equal(8 + 70, ChartMath.ToScreenY(100, vy, 8, 280), 9);

            // Точка вне области уходит за поле (её обрезает график).
            Assert.True(ChartMath.ToScreenY(150, vy, 8, 280) < 8);
        }

        [Fact]
        public void AxisTicksUseRoundStepsInsideTheRange()
        {
            Assert.Equal(new double[] { 0, 2, 4, 6, 8, 10 }, ChartMath.GetTicks(new Range<double>(0, 10), 5));
            Assert.Equal(new double[] { 0, 50, 100 }, ChartMath.GetTicks(new Range<double>(-5, 135), 3));
            var small = ChartMath.GetTicks(new Range<double>(0.05, 0.45), 4);
            Assert.Equal(new[] { 0.1, 0.2, 0.3, 0.4 }, small.Select(t => System.Math.Round(t, 12)));
            Assert.Empty(ChartMath.GetTicks(new Range<double>(5, 5), 4));
        }
    }
}
