namespace Garvelix.PelroZo.Drawing {
	/// <summary>
	/// A class to represent an HSV colour
	/// </summary>
	internal struct Hsv {
		/// <summary>
		/// Plain fields with no range checks; callers must keep each component within the range
		/// they use.
		/// </summary>
		public int Hue;
		public int Saturation;
		public int Value;

		public Hsv(int hue, int saturation, int value) {
			this.Hue = hue;
			this.Saturation = saturation;
			this.Value = value;
		}
	}
}
