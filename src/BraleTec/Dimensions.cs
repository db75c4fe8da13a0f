/*
 * Holds a width and height with orientation tests, and a resize that scales the larger side to a
 * given value while keeping the aspect ratio.
 */
namespace BraleTec
{
	public class Dimensions
	{
		public int Width;
		public int Height;

		public bool IsLandscape => Width > Height;
		public bool IsPortrait => Height > Width;
		public bool IsSquare => Height == Width;

		/// <summary>
		/// Integer math truncates: 4000x3000 to 1000 gives 1000x750, and 3000x4001 gives 749x1000.
		/// </summary>
		public static Dimensions Resize(Dimensions from, int largerSizeFinalValue)
		{
			if (from.IsLandscape)
			{
				int w = largerSizeFinalValue;
				int h = from.Height * largerSizeFinalValue / from.Width;
				return new Dimensions() { Width = w, Height = h };
			}
			else if (from.IsSquare)
			{
				return new Dimensions() { Width = largerSizeFinalValue, Height = largerSizeFinalValue };
			}
			else
			{
				int h = largerSizeFinalValue;
				int w = from.Width * largerSizeFinalValue / from.Height;
				return new Dimensions() { Width = w, Height = h };
			}
		}

		public static Dimensions Empty => new Dimensions() { };
	}
}
