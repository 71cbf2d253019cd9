/*
 * Immutable pair of bounds of any type, with value equality built on T.Equals; no ordering between
 * Min and Max is enforced.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SharpLib.Charting
{
  [System.Diagnostics.DebuggerDisplay("{Min} — {Max}")]
  [Serializable]
  public struct Range<T> : IEquatable<Range<T>>
  {
    private readonly T min;
    private readonly T max;

    public T Min
    {
      get
      {
				return min;
      }
    }

    public T Max
    {
      get
      {
				return max;
      }
    }

    public bool IsEmpty
    {
			// True when both bounds are equal by T.Equals, such as a range from 5 to 5.
			get { return min.Equals(max); }
		}

		public Range(T min, T max)
    {
      this.min = min;
      this.max = max;
    }

		public static bool operator ==(Range<T> first, Range<T> second)
		{
			return first.min.Equals(second.min) && first.max.Equals(second.max);
		}

		public static bool operator !=(Range<T> first, Range<T> second)
    {
			return !first.min.Equals(second.min) || !first.max.Equals(second.max);
    }

		public override bool Equals(object obj)
    {
      if (obj is Range<T>)
      {
				Range<T> other = (Range<T>)obj;
				return min.Equals(other.min) && max.Equals(other.max);
      }
      return false;
    }

    public override int GetHashCode()
    {
      // XOR of the two bound hashes, so a range and its swapped twin share a hash code while being
      // unequal.
      return min.GetHashCode() ^ max.GetHashCode();
    }

		public override string ToString()
		{
			return string.Format("{0} — {1}", min, max);
		}

		public bool Equals(Range<T> other)
		{
			// Delegates to the operator, so both equality paths compare the same two bounds.
			return this == other;
		}
  }
}
