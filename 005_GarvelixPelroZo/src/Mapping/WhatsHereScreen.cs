/*
 * Lays out a "what's here" view from an optional airspace stack, a menu and an optional
 * quick-track view. The airspace stack takes a fixed-width strip on the left. The quick track
 * spans the top of what remains at its measured height, and the menu fills the rest. The window
 * title follows the menu's text. Appearance events are forwarded to the menu, with the quick track
 * started on appearing and stopped on disappearing. The desired floating size is the menu's own,
 * widened for the airspace stack and heightened for the quick track.
 */
namespace Garvelix.PelroZo.Mapping
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Garvelix.Aviation;
	using Garvelix.PelroZo.Drawing;
	using Garvelix.PelroZo.Mapping.Airspaces.Widgets;
	using Garvelix.PelroZo.Navigation;
	using Garvelix.PelroZo.Navigation.Instruments;
	using Garvelix.PelroZo.UI;
	using Garvelix.PelroZo.UI.Primitives;

	internal class WhatsHereScreen : ContainerControl, IAppearanceAwareControl, IDesiredPCWindowSize
	{
		private WhatsHereAirspace airspaceStack;
		private WhatsHereMenu menu;
		private QuickTrackView quickTrack;

		public WhatsHereScreen( WhatsHereAirspace airspaceStack, WhatsHereMenu menu, QuickTrackView quickTrack )
		{
			this.airspaceStack = airspaceStack;
			this.menu = menu;
			this.quickTrack = quickTrack;

			if ( airspaceStack != null )
			{
				this.Controls.Add( airspaceStack );
			}

			this.Controls.Add( menu );

			if ( quickTrack != null )
			{
				this.Controls.Add( quickTrack );
			}

			// Lays out against the client rectangle as it is now. OnResize repeats this whenever
			// the size changes.
			this.LayoutChildren();
			this.Text = menu.Text;
			// Keeps the title in step with later menu text changes.
			menu.TextChanged += new EventHandler( this.OnMenuTextChanged );
		}

		private void OnMenuTextChanged( Object sender, EventArgs e )
		{
			this.Text = this.menu.Text;
		}

		private void LayoutChildren()
		{
			Rectangle bounds = this.ClientRectangle;

			if ( this.airspaceStack != null )
			{
				Rectangle airspaceStackBounds = new Rectangle( bounds.X, bounds.Y, WhatsHereAirspace.WhatsHereAirspaceSize, bounds.Height );
				this.airspaceStack.Layout( airspaceStackBounds );
				bounds.X += airspaceStackBounds.Width;
				bounds.Width -= airspaceStackBounds.Width;
			}

			if ( this.quickTrack != null )
			{
				// The measured height is rounded up. For example, with a 300-pixel-high client and
				// a quick track measuring 40.6, the track gets 41 pixels and the menu starts at
				// y=41 with height 259.
				Size quickTrackSize = Size.Ceiling( this.quickTrack.Measure( bounds.Width, int.MaxValue ) );
				this.quickTrack.Layout( new Rectangle( bounds.X, bounds.Y, bounds.Width, quickTrackSize.Height ) );
				bounds.Y += quickTrackSize.Height;
				bounds.Height -= quickTrackSize.Height;
			}

			// The menu gets whatever is left after the side strip and top band are taken off.
			this.menu.SetBounds( bounds.X, bounds.Y, bounds.Width, bounds.Height );
		}

		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );
			this.LayoutChildren();
		}

		public void OnAppeared()
		{
			this.menu.OnAppeared();
		}

		public void OnAppearing()
		{
			this.menu.OnAppearing();

			if ( this.quickTrack != null )
			{
				this.quickTrack.Start();
			}
		}

		public void OnDisappeared()
		{
			this.menu.OnDisappeared();
		}

		public void OnDisappearing()
		{
			this.menu.OnDisappearing();

			if ( this.quickTrack != null )
			{
				this.quickTrack.Stop();
			}
		}

		public Size GetDesiredFloatingSize( WindowShowMethod showMethod )
		{
			Size floatingSize = this.menu.GetDesiredFloatingSize( showMethod );

			if ( this.airspaceStack != null )
			{
				floatingSize.Width += WhatsHereAirspace.WhatsHereAirspaceSize;
			}

			if ( this.quickTrack != null )
			{
				// Measured at the control's current width, and rounded up like the layout.
				Size quickTrackSize = Size.Ceiling( this.quickTrack.Measure( this.Width, int.MaxValue ) );
				floatingSize.Height += quickTrackSize.Height;
			}

			return floatingSize;
		}
	}
}
