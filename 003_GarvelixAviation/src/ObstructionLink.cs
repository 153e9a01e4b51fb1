namespace Garvelix.Aviation
{
	/// <summary>
	/// The connection (a cable or line) from one obstruction to the next, as the obstruction data
	/// links them (Obstruction.ConnectedTo).
	/// </summary>
	public class ObstructionLink
	{
		public ObstructionLink(Obstruction previous, Obstruction next)
		{
			Previous = previous;
			Next = next;
		}

		/// <summary>The obstruction the link leaves from.</summary>
		public Obstruction Previous { get; }

		/// <summary>The obstruction the link goes to.</summary>
		public Obstruction Next { get; }

		/// <summary>What the link is: the type of the obstruction it leaves from (a power line, a cableway, ...).</summary>
		public ObstructionType Type
		{
			get { return Previous.Type; }
		}

		/// <summary>True when the height of either end is known.</summary>
		public bool HasMaximumHeight
		{
			get { return Previous.HasHeight || Next.HasHeight; }
		}

		/// <summary>
		/// The greatest height above ground of the link in feet: that of its higher end, which
		/// the line hangs from.
		/// </summary>
		public int MaximumHeightFeet
		{
			get { return System.Math.Max(Previous.GetHeightForClipping(), Next.GetHeightForClipping()); }
		}

		public static string GetFriendlyLinkType(ObstructionType type)
		{
			return Obstruction.GetFriendlyEnum(typeof(ObstructionType), type);
		}
	}
}
