/*
 * Small value types for chart axes: MinorTickInfo pairs a numeric position with a tick of any
 * type, and MayorLabelsInfo carries an arbitrary object together with a label count.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace SharpLib.Charting
{
	[DebuggerDisplay("{Value} @ {Tick}")]
	public struct MinorTickInfo<T>
  {
    private readonly double value;
    private readonly T tick;

		public double Value
    {
      get
      {
        return value;
      }
    }

		public T Tick
    {
      get
      {
        return tick;
      }
    }

    /// <summary>
    /// Internal, so only code in this assembly creates these; both fields are readonly after
    /// construction.
    /// </summary>
    internal MinorTickInfo(double value, T tick)
    {
      this.value = value;
      this.tick = tick;
    }

    public override string ToString()
    {
			return string.Format("{0} @ {1}", value, tick);
		}
	}

	internal struct MayorLabelsInfo
	{
		public object Info
		{
			get; set;
		}
		public int MayorLabelsCount
		{
			get; set;
		}
	}

}
