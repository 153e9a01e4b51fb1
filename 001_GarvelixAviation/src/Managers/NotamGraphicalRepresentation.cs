using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a NOTAM that has some visual, well-defined effect in 2D space, as a graphical feature.
	/// </summary>
	public abstract class NotamGraphicalRepresentation : NotamRepresentation
	{
		private GraphicalNotamOriginalAction originalAction;

		/// <summary>
		/// originalAction tells the map whether to hide, keep, or outline the original NOTAM
		/// drawing alongside this representation.
		/// </summary>
		protected NotamGraphicalRepresentation(Notam notam, GraphicalNotamOriginalAction originalAction)
			: base(notam)
		{
			this.originalAction = originalAction;
		}

		public GraphicalNotamOriginalAction OriginalAction
		{
			get { return originalAction; }
		}
	}
}
