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

		public static string GetFriendlyLinkType(ObstructionType type)
		{
			return Obstruction.GetFriendlyEnum(typeof(ObstructionType), type);
		}
	}
}
