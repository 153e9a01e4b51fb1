/*
 * Instance represents a NOTAM as itself: it is built with no NOTAM and HideOriginal, and is
 * described as "Self".
 */
namespace Garvelix.Aviation.Managers
{
	public class NotamSelfRepresentation : NotamGraphicalRepresentation
	{
		public static readonly NotamSelfRepresentation Instance = new NotamSelfRepresentation();

		public NotamSelfRepresentation()
			: base(null, GraphicalNotamOriginalAction.HideOriginal)
		{
		}

		public override string Description
		{
			get { return "Self"; }
		}

	}
}
