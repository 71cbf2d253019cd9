/*
 * Holds a colour as hue, saturation, brightness and alpha doubles, and converts to and from WPF
 * Color using the standard HSV formulas. FromArgb scales each byte channel to 0..1, and ToArgb
 * scales back to bytes, so a Color can make a round trip through HsbColor. Equality and hashing
 * compare the four stored doubles exactly.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SharpLib.Charting
{
  [System.Diagnostics.DebuggerDisplay("HSBColor A={Alpha} H={Hue} S={Saturation} B={Brightness}")]
  public struct HsbColor
  {
    private double hue;

    private double saturation;

    private double brightness;

    private double alpha;

    public double Hue
    {
      get
      {
        return hue;
      }
      set
      {
        // Wraps the angle into 0..360: -30 becomes 330, and 370 becomes 10 through the modulo.
        if (value < 0)
        {
          value = 360.0 + value;
        }
        hue = value % 360;
      }
    }

    public double Saturation
    {
      get
      {
        return saturation;
      }
      set
      {
        saturation = value;
      }
    }

    public double Brightness
    {
      get
      {
        return brightness;
      }
      set
      {
        brightness = value;
      }
    }

    public double Alpha
    {
      get
      {
        return alpha;
      }
      set
      {
        alpha = value;
      }
    }

    /// <summary>
    /// Sets the hue, saturation, and brightness 
    /// values (Alpha is set to its max value of 1.0)
    /// </summary>
    public HsbColor(double hue, double saturation, double brightness)
    {
      // Fields are assigned directly, so the hue is not wrapped here; ToArgb wraps it itself when
      // converting.
      this.hue = hue;
      this.saturation = saturation;
      this.brightness = brightness;
      this.alpha = 1.0;
    }

    /// <summary>
    /// Sets the hue, saturation, and brightness 
    /// values, and also sets the Alpha
    /// </summary>
    public HsbColor(double hue, double saturation, double brightness, double alpha)
    {
      this.hue = hue;
      this.saturation = saturation;
      this.brightness = brightness;
      this.alpha = alpha;
    }

    /// <summary>
    ///  Creates a new HsbColor instance from an Argb color
    /// </summary>
		public static HsbColor FromArgb(Color color)
    {
			double max = 255.0;
			double r = color.R / max;
			double g = color.G / max;
			double b = color.B / max;

			// M and m are the largest and smallest channels and c is their spread; value is M and
			// saturation is c/M.
			double M = Math.Max(Math.Max(r, g), b);
			double m = Math.Min(Math.Min(r, g), b);
			double c = M - m;

			double H; // Hue
			double S; // Saturation
			double V; // Value

			V = M;

			// Black (M is 0) and any grey (c is 0) have no defined hue, so hue and saturation are
			// both 0, which also avoids dividing by zero.
			if (M == 0 || c == 0)
			{
				H = S = 0;
			}
			else
			{
				S = c / M;

				// The largest channel picks the sextant: red gives -1..1, green 1..3 and blue
				// 3..5, before the multiplication by 60. Example: R=255, G=128, B=0 gives r=1,
				// g≈0.502, c=1, so H≈0.502 and the hue is about 30.1.
				if (r == M)
				{
					H = (g - b) / c;
				}
				else if (g == M)
				{
					H = 2 + (b - r) / c;
				}
				else
				{
					H = 4 + (r - g) / c;
				}
			}

			H *= 60;
			// A red-dominant colour with blue above green gives a negative H, e.g. -30.1, which
			// becomes 329.9.
			if (H < 0)
			{
				H += 360;
			}

			var result = new HsbColor();
			result.hue = H;
			result.saturation = S;
			result.brightness = V;
			result.alpha = color.A / max;

			return result;
    }

    /// <summary>
    /// Returns a Color instance
    /// </summary>
    public Color ToArgb()
    {
			// % keeps the sign of a negative hue, so adding 360 and taking the modulo again brings
			// it into 0..360.
			var h = this.hue % 360.0;
			if (h < 0)
			{
				h = (h + 360.0) % 360.0;
			}
			double r = 0;
			double g = 0;
			double b = 0;

			if (this.saturation == 0)
			{
				r = this.brightness;
				g = this.brightness;
				b = this.brightness;
			}
			else
			{
				// u is the sextant 0..5 and f the fraction within it; h1, h2 and h3 are the low,
				// falling and rising channel levels. Example: hue 30, saturation 1, brightness 1
				// gives u=0, f=0.5, h1=0, h3=0.5, so case 0 yields 1, 0.5, 0, i.e. bytes 255, 128,
				// 0.
				double i = h / 60.0;
				int u = (Int32)Math.Floor(i);
				double f = i - u;
				double h1 = this.brightness * (1.0 - this.saturation);
				double h2 = this.brightness * (1.0 - this.saturation * f);
				double h3 = this.brightness * (1.0 - this.saturation * (1.0 - f));

				switch (u)
				{
					case 0:
						r = this.brightness;
						g = h3;
						b = h1;
						break;
					case 1:
						r = h2;
						g = this.brightness;
						b = h1;
						break;
					case 2:
						r = h1;
						g = this.brightness;
						b = h3;
						break;
					case 3:
						r = h1;
						g = h2;
						b = this.brightness;
						break;
					case 4:
						r = h3;
						g = h1;
						b = this.brightness;
						break;
					case 5:
						r = this.brightness;
						g = h1;
						b = h2;
						break;
				}
			}

			// Each channel in 0..1 is scaled to 0..255 and rounded before the byte cast.
			byte a = (byte)Math.Round(this.alpha * 255);
			byte rr = (byte)Math.Round((r * 255));
			byte gg = (byte)Math.Round((g * 255));
			byte bb = (byte)Math.Round((b * 255));

			return Color.FromArgb(a, rr, gg, bb);
		}

		public override bool Equals(object obj)
		{
			if (obj is HsbColor)
			{
				HsbColor other = (HsbColor)obj;
				return other.alpha == alpha && other.brightness == brightness && other.hue == hue && other.saturation == saturation;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return alpha.GetHashCode() ^ brightness.GetHashCode() ^ hue.GetHashCode() ^ saturation.GetHashCode();
		}

		public static bool operator ==(HsbColor first, HsbColor second)
		{
			return first.alpha == second.alpha && first.brightness == second.brightness && first.hue == second.hue && first.saturation == second.saturation;
		}

		public static bool operator !=(HsbColor first, HsbColor second)
		{
			return first.alpha != second.alpha || first.brightness != second.brightness || first.hue != second.hue || first.saturation != second.saturation;
		}
	}
}
