namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Base for representation of a NOTAM that involve or depend on representing its airspace in
	/// map or to the ATC provider.
	/// </summary>
	public abstract class NotamGraphicalRepresentation : NotamRepresentation
	{
		/// <summary>
		/// The original action tells how the original notice is drawn next to this representation:
		/// hidden, shown, or shown as an outline only.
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

		private GraphicalNotamOriginalAction originalAction;
	}
}
