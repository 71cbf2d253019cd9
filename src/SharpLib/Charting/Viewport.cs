using System.Windows;

namespace SharpLib.Charting
{
    /// <summary>
    /// Видимая область графика в координатах данных: Visible.X..Visible.Right по горизонтали,
    /// Visible.Y..Visible.Bottom по вертикали (Y данных растёт вверх). Новая область сразу
    /// перерисовывает график.
    /// </summary>
    public class Viewport
    {
        private readonly Chart _owner;
        private Rect _visible;

        internal Viewport(Chart owner)
        {
            _owner = owner;
            _visible = new Rect(0, 0, 1, 1);
        }

        public Rect Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                _owner.InvalidateVisual();
            }
        }
    }
}
