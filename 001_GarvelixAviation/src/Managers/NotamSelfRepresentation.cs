using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Indicates that the NOTAM should be shown as the original NOTAM/message only.
	/// The program can use this as a deliberate squelch to stop other representations coming to the fore.
	/// </summary>
	public class NotamSelfRepresentation : NotamGraphicalRepresentation
	{
		/// <summary>
		/// The one and only NotamSelfRepresentation.
		/// </summary>
		public readonly static NotamSelfRepresentation Instance = new NotamSelfRepresentation();

		/// <summary>
		/// Passes a null NOTAM, so Notam is null for this representation.
		/// </summary>
		public NotamSelfRepresentation()
			: base(null, GraphicalNotamOriginalAction.HideOriginal)
		{ }

		public override string Description
		{
			get { return "Self"; }
		}
	}
}
