/*
 * Draws line series inside a rectangle inset from the control's edges: axes with labelled ticks on
 * the left and bottom, polylines clipped to that rectangle, and a legend in its top-right corner.
 * Mapping data to screen points and choosing ticks go through ChartMath, with the viewport's
 * Visible rectangle used as the X and Y data ranges. AddSeries and Clear invalidate the control so
 * it redraws, and FitToView sets Viewport.Visible from the bounds of every series' points.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SharpLib.Charting
{
    /// <summary>
    /// Простой график: серии LineSeries рисуются ломаными в видимой области Viewport.Visible,
    /// слева и снизу оси с подписанными делениями, справа вверху легенда из заголовков серий.
    /// Данные не отслеживаются: вызывающий код перестраивает серии (Clear, AddSeries) и задаёт
    /// область (FitToView или Viewport.Visible).
    /// </summary>
    public class Chart : Control
    {
        // Поля вокруг области построения, пикселы: слева подписи оси Y, снизу подписи оси X.
        private const double PLOT_LEFT = 48;
        private const double PLOT_TOP = 8;
        private const double PLOT_RIGHT = 12;
        private const double PLOT_BOTTOM = 22;
        /// <summary>
        /// Tick marks stick out of the plot frame by this length; X labels start just below the
        /// tick, and Y labels end 2 pixels to the left of it.
        /// </summary>
        private const double TICK_LENGTH = 4;

        /// <summary>
        /// Series are drawn, and listed in the legend, in the order they were added.
        /// </summary>
        private readonly List<LineSeries> _series;
        private readonly Viewport _viewport;

        public Chart()
        {
            _series = new List<LineSeries>();
            _viewport = new Viewport(this);
        }

        [NotNull]
        public Viewport Viewport
        {
            get { return _viewport; }
        }

        public void AddSeries(LineSeries series)
        {
            _series.Add(series);
            InvalidateVisual();
        }

        public void Clear()
        {
            _series.Clear();
            InvalidateVisual();
        }

        /// <summary>
        /// Подгоняет видимую область под точки всех серий. Без точек область не меняется.
        /// </summary>
        public void FitToView()
        {
            // Series without a data source are skipped. The points are enumerated lazily inside
            // ChartMath.FitToView, and its return value says whether bounds were found.
            IEnumerable<DataPoint> points = _series.Where(s => s.DataSource != null).SelectMany(s => s.DataSource);
            Range<double> x, y;
            if (ChartMath.FitToView(points, out x, out y))
            {
                // The Rect is built from the minimum corner plus the extents, so Left and Top hold
                // the minimums and Right and Bottom the maximums, which OnRender reads back as the
                // ranges.
                _viewport.Visible = new Rect(x.Min, y.Min, x.Max - x.Min, y.Max - y.Min);
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            double width = ActualWidth;
            double height = ActualHeight;
            // The background covers the whole control, white when no brush is set, and is painted
            // before the size check so a control too small to plot is still cleared.
            dc.DrawRectangle(Background ?? Brushes.White, null, new Rect(0, 0, width, height));

            // Example: the side margins add up to 48 + 12 = 60 pixels, so a control 60 pixels wide
            // or narrower has no plot area and shows only the background.
            if (width <= PLOT_LEFT + PLOT_RIGHT || height <= PLOT_TOP + PLOT_BOTTOM)
                return;
            Rect plot = new Rect(PLOT_LEFT, PLOT_TOP, width - PLOT_LEFT - PLOT_RIGHT, height - PLOT_TOP - PLOT_BOTTOM);

            Rect visible = _viewport.Visible;
            Range<double> rx = new Range<double>(visible.Left, visible.Right);
            // Here Top and Bottom of the visible rectangle are the data Y minimum and maximum, not
            // screen positions; they are passed on as the Y range.
            Range<double> ry = new Range<double>(visible.Top, visible.Bottom);
            Brush foreground = Foreground ?? Brushes.Black;
            Pen axisPen = new Pen(foreground, 1);
            // The pixels-per-DIP value lets FormattedText measure text for the display's DPI.
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            dc.DrawRectangle(null, axisPen, plot);

            // Оси: деления и подписи примерно через 70 пикселов по X и 30 по Y.
            foreach (double tick in ChartMath.GetTicks(rx, System.Math.Max(1, (int)(plot.Width / 70))))
            {
                // One tick is asked for per 70 pixels, with a minimum of 1; for example, a
                // 350-pixel-wide plot asks for 5 X ticks.
                double sx = ChartMath.ToScreenX(tick, rx, plot.Left, plot.Width);
                dc.DrawLine(axisPen, new Point(sx, plot.Bottom), new Point(sx, plot.Bottom + TICK_LENGTH));
                FormattedText text = MakeText(tick.ToString("G10", CultureInfo.CurrentCulture), foreground, pixelsPerDip);
                // X labels are centred horizontally under their tick.
                dc.DrawText(text, new Point(sx - text.Width / 2, plot.Bottom + TICK_LENGTH));
            }
            foreach (double tick in ChartMath.GetTicks(ry, System.Math.Max(1, (int)(plot.Height / 30))))
            {
                double sy = ChartMath.ToScreenY(tick, ry, plot.Top, plot.Height);
                dc.DrawLine(axisPen, new Point(plot.Left - TICK_LENGTH, sy), new Point(plot.Left, sy));
                FormattedText text = MakeText(tick.ToString("G10", CultureInfo.CurrentCulture), foreground, pixelsPerDip);
                // Y labels are right-aligned against the tick and centred vertically on it.
                dc.DrawText(text, new Point(plot.Left - TICK_LENGTH - 2 - text.Width, sy - text.Height / 2));
            }

            // Серии: ломаная по точкам, обрезанная областью построения. Точки NaN и бесконечности
            // пропускаются.
            dc.PushClip(new RectangleGeometry(plot));
            foreach (LineSeries series in _series)
            {
                // A series with no data or no brush draws no line; without a brush it is also left
                // out of the legend.
                if (series.DataSource == null || series.LineBrush == null)
                    continue;
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    bool started = false;
                    foreach (DataPoint p in series.DataSource)
                    {
                        Point sp = new Point(ChartMath.ToScreenX(p.X, rx, plot.Left, plot.Width),
                                             ChartMath.ToScreenY(p.Y, ry, plot.Top, plot.Height));
                        // A point that maps to NaN or infinity is skipped, and the line joins its
                        // neighbours across the gap instead of breaking.
                        if (double.IsNaN(sp.X) || double.IsNaN(sp.Y) || double.IsInfinity(sp.X) || double.IsInfinity(sp.Y))
                            continue;
                        if (!started)
                        {
                            // The figure is neither filled nor closed, so the result is an open
                            // polyline: the first usable point starts it and each later point adds
                            // a stroked LineTo segment.
                            ctx.BeginFigure(sp, false, false);
                            started = true;
                        }
                        else
                        {
                            ctx.LineTo(sp, true, true);
                        }
                    }
                }
                // Freezing makes the geometry read-only, so WPF does not have to track changes to
                // it while rendering.
                geometry.Freeze();
                dc.DrawGeometry(null, new Pen(series.LineBrush, series.LineThickness), geometry);
            }

            // Легенда: образец линии и заголовок каждой серии, столбиком в правом верхнем углу.
            double legendY = plot.Top + 4;
            foreach (LineSeries series in _series)
            {
                if (string.IsNullOrEmpty(series.Title) || series.LineBrush == null)
                    continue;
                FormattedText text = MakeText(series.Title, foreground, pixelsPerDip);
                // Example: with a title 40 pixels wide, the text starts 44 pixels left of the
                // plot's right edge, and the line sample runs from 20 to 4 pixels further left.
                double textX = plot.Right - 4 - text.Width;
                double lineY = legendY + text.Height / 2;
                dc.DrawLine(new Pen(series.LineBrush, series.LineThickness), new Point(textX - 20, lineY), new Point(textX - 4, lineY));
                dc.DrawText(text, new Point(textX, legendY));
                // Entries stack downward by each title's height, and the clip still in force trims
                // any that run past the bottom of the plot.
                legendY += text.Height;
            }
            // This pops the clip pushed before the series, so the legend was clipped to the plot
            // area as well.
            dc.Pop();
        }

        /// <summary>
        /// Legend and tick label text use the control's own font settings and the current culture,
        /// the same culture the tick values are formatted with.
        /// </summary>
        private FormattedText MakeText(string text, Brush brush, double pixelsPerDip)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, brush, pixelsPerDip);
        }
    }
}
