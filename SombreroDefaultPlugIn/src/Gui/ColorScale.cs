using System.Drawing;

namespace Sombrero.DefaultPlugIn.Gui
{
	/// <summary>
	/// A color scale that interpolates between a series of colors. There are some prefabricate
	/// color ranges available, as for instance "Rainbow" and "BlueGreenYellowOrangeRed".
	/// </summary>
	public class ColorScale
	{
		private Color[] colors;

		/// <summary>
		/// At least two colors are needed, since each segment runs from one color to the next.
		/// </summary>
		public ColorScale(params Color[] colors)
		{
			this.colors = colors;
		}

		/// <summary>
		/// Returns the corresponding color for the value val. The val must reside in [0, 1].
		/// </summary>
		public Color GetColorForValue(float val)
		{
			int col = 0;
			int nextCol = 1;
			float lastCol = colors.Length - 1;
			for (int i=1; i<colors.Length; i++)
			{
				// Finds the segment that holds val; the last segment also takes anything past the
				// final boundary.
				if (val <= (i / lastCol) || i == colors.Length-1)
				{
					col = i-1;
					nextCol = i;
					break;
				}
			}
			// Fraction inside the segment. With 5 colors and val 0.6, the segment is from color 2
			// to 3, and percent is (0.6-0.5)*4 = 0.4.
			float percent = (val - (col/lastCol)) * lastCol;
			Color start = colors[col];
			Color end = colors[nextCol];
			int r = start.R + (int)(percent*(end.R - start.R));
			int g = start.G + (int)(percent*(end.G - start.G));
			int b = start.B + (int)(percent*(end.B - start.B));
			// Outside [0, 1], percent can leave [0, 1] and a channel can leave 0..255, which
			// Color.FromArgb rejects with an exception.
			return Color.FromArgb(r, g, b);
		}

		/// <summary>
		/// A color scale ranging from blue over green, yellow and orange to red.
		/// </summary>
		public static ColorScale BlueGreenYellowOrangeRed
		{
			get
			{
				// A new instance on each access, so callers can hold their own.
				return new ColorScale(Color.Blue, Color.Green, Color.Yellow, Color.Orange,
					Color.Red);
			}
		}

		/// <summary>
		/// A grayscale ranging from black to white.
		/// </summary>
		public static ColorScale BlackWhite
		{
			get
			{
				return new ColorScale(Color.Black, Color.White);
			}
		}

		/// <summary>
		/// A grayscale ranging from white to black.
		/// </summary>
		public static ColorScale WhiteBlack
		{
			get
			{
				return new ColorScale(Color.White, Color.Black);
			}
		}

		/// <summary>
		/// A rainbow colored scale ranging from violet to dark red.
		/// </summary>
		public static ColorScale Rainbow
		{
			get
			{
				// Twelve stops spaced evenly, so each covers 1/11 of the range.
				return new ColorScale(Color.FromArgb(255, 0, 255),
					Color.FromArgb(127, 0, 255),
					Color.FromArgb(0, 0, 255),
					Color.FromArgb(0, 127, 255),
					Color.FromArgb(0, 255, 255),
					Color.FromArgb(0, 255, 127),
					Color.FromArgb(0, 255, 0),
					Color.FromArgb(127, 255, 0),
					Color.FromArgb(255, 255, 0),
					Color.FromArgb(255, 127, 0),
					Color.FromArgb(255, 0, 0),
					Color.FromArgb(127, 0, 0));
			}
		}
	}
}
