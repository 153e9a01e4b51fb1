using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Presents the parameters of a request to retrieve the followable bounds of a map display.
	/// </summary>
	public class GetFollowBoundsEventArgs : System.EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GetFollowBoundsEventArgs"/> class,
		/// with client bounds set as the pixel extents of the forthcoming follow-bounds
		/// request.
		/// </summary>
		/// <param name="controlBounds">The client bounds.</param>
		public GetFollowBoundsEventArgs(Rectangle controlBounds)
		{
			this.controlBounds = controlBounds;
			// FollowBounds starts equal to the control bounds, so when no handler changes it the
			// whole area counts as followable.
			this.followBounds = controlBounds;
		}

		/// <summary>
		/// Gets the client bounds.
		/// </summary>
		/// <value>The client bounds.</value>
		public Rectangle ControlBounds
		{
			get { return this.controlBounds; }
		}

		/// <summary>
		/// Gets or sets the follow bounds.
		/// </summary>
		/// <value>The follow bounds.</value>
		public Rectangle FollowBounds
		{
			get { return this.followBounds; }
			set { this.followBounds = value; }
		}
		private Rectangle controlBounds;
		private Rectangle followBounds;
	}
}
