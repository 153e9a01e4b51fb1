/*
 * Builds a drop-down menu for one waypoint, titled with its single-line text and shown with a
 * 16-pixel icon drawn by the current chart renderer. Populate runs from the constructor and picks
 * entries from the waypoint's type and from the selected journey's state at that moment. Each
 * entry's handler edits that journey, opens a feature page or launches an outside view. The menu
 * owns its icon bitmap and disposes it along with itself.
 */
using System;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using System.Drawing;

namespace Garvelix.PelroZo.UI
{
	internal class WaypointMenu : ToolStripMenuItem
	{
		private ApplicationEnvironment environment;
		private Waypoint waypoint;

		public WaypointMenu(ApplicationEnvironment environment, Waypoint waypoint) : base(waypoint.ToString(EntityInformationFormattingType.SingleLine))
		{
			this.environment = environment;
			this.waypoint = waypoint;
			CreateImage();
			this.Populate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Image.Dispose();
			}

			base.Dispose(disposing);
		}

		private void CreateImage()
		{
			// The waypoint icon is scaled into the full 16x16 bitmap with anti-aliasing. The
			// Graphics is released before the bitmap becomes the Image.
			Bitmap bitmap = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				Mapping.SpotEntityRendering.DrawScaledWaypointIconInsideBounds(
					new Drawing.DrawingContext(g),
					this.waypoint, new Rectangle(0, 0, bitmap.Width, bitmap.Height),
					Mapping.ChartRenderer.Current);
			}
			this.Image = bitmap;
		}

		private void OnInformation(object sender, EventArgs e)
		{
			// The cast holds because Populate wires this handler only for aerodromes.
			Aerodrome aerodrome = (Aerodrome)this.waypoint;

			this.environment.Interface.LaunchFeature(MajorFeature.ShowAirfieldPage, aerodrome);
		}

		private void OnStartNewRoute(object sender, EventArgs e)
		{
			// Clearing the journey and setting its start happen between BeginBulkChanges and
			// EndBulkChanges, so both are applied as one bulk change.
			environment.Trip.SelectedJourney.BeginBulkChanges();
			environment.Trip.SelectedJourney.Clear();
			environment.Trip.SelectedJourney.Start.SetPosition(this.waypoint);
			environment.Trip.SelectedJourney.EndBulkChanges();
		}

		private void OnAppendToRoute(object sender, EventArgs e)
		{
			environment.Trip.SelectedJourney.AddTurningpoint(this.waypoint.Position);
		}

		private void OnSetAlternate(object sender, EventArgs e)
		{
			// This replaces the alternate with a leg holding only this waypoint. It is offered
			// only for aerodromes, and only when the journey already has legs.
			environment.Trip.SelectedJourney.Alternate = new RhumbLineLeg(new Turningpoint(this.waypoint));
		}

		private void OnInsertInRoute(object sender, EventArgs e)
		{
			// The leg is looked up again at click time, and nothing happens if none is found.
			// Inserting at the found leg's index puts the new leg before it.
			RhumbLineLeg leg = Navigation.CourseGuard.GetNavigatingLeg(environment.Trip.SelectedJourney.Legs, this.waypoint.Position, 0f);
			if (leg != null)
			{
				int index = environment.Trip.SelectedJourney.Legs.IndexOf(leg);
				environment.Trip.SelectedJourney.Legs.Insert(index, new RhumbLineLeg(new Turningpoint(this.waypoint), leg));
			}
		}

		private void OnViewMap(object sender, EventArgs e)
		{
			// Coordinates use six decimals and the invariant culture, so the separator is always a
			// dot whatever the locale. For example, 51.5 becomes 51.500000.
			string address =
				"http://maps.google.com/?t=k&z=17&" +
				"ll=" +
				this.waypoint.Position.LatitudeInDegrees.ToString("f6", System.Globalization.CultureInfo.InvariantCulture) + "," +
				this.waypoint.Position.LongitudeInDegrees.ToString("f6", System.Globalization.CultureInfo.InvariantCulture);
			UserInterfaceServices.Instance.OpenUrl(address);
		}

		private void Populate()
		{
			// The first entry repeats the title as a disabled header line.
			this.DropDownItems.Add(new ToolStripMenuItem(this.waypoint.ToString(EntityInformationFormattingType.SingleLine)) { Enabled = false });
			this.DropDownItems.Add(new ToolStripSeparator());

			if (this.waypoint is Aerodrome)
				this.DropDownItems.Add(
					Properties.LanguageStrings.HeadingInformation,
					null,
					new EventHandler(this.OnInformation));

			if (this.waypoint is MountainPass)
				this.DropDownItems.Add(
					"View in 3D",
					null,
					new EventHandler(OnViewIn3D));
			
			this.DropDownItems.Add(
				Properties.LanguageStrings.MenuStartNewRoute,
				null,
				new EventHandler(OnStartNewRoute));

			this.DropDownItems.Add(
				Properties.LanguageStrings.MenuAppendToRoute,
				null,
				new EventHandler(OnAppendToRoute));
			// This targets the entry just added. Appending stays disabled until the journey's
			// start has a position, so Start New Route is how a route begins from this menu.
			this.DropDownItems[this.DropDownItems.Count - 1].Enabled =
				environment.Trip.SelectedJourney.Start.Position != EarthPosition.Unknown;

			if (environment.Trip.SelectedJourney.Legs.Count != 0 && this.waypoint is Aerodrome)
				this.DropDownItems.Add(
					Properties.LanguageStrings.MenuSetAlternate,
					null,
					new EventHandler(this.OnSetAlternate));

			// Insert is offered only when a leg is found for the waypoint's position, with zero as
			// the last argument.
			if (Navigation.CourseGuard.GetNavigatingLeg(environment.Trip.SelectedJourney.Legs, this.waypoint.Position, 0f) != null)
			this.DropDownItems.Add(
				Properties.LanguageStrings.MenuInsertInRoute,
				null,
				new EventHandler(this.OnInsertInRoute));
			
			// The outside map entry always comes last, after a separator.
			this.DropDownItems.Add(new ToolStripSeparator());
			this.DropDownItems.Add(
				Properties.LanguageStrings.ButtonViewOnMap,
				null,
				new EventHandler(this.OnViewMap));
		}

		private void OnViewIn3D(object sender, EventArgs e)
		{
			// The cast holds because this handler is added only for MountainPass waypoints. The
			// generated KML goes to a launcher for temporary KML files, with an empty point.
			string kmlFile = Briefing.AirfieldHtmlOutput.Generate3DViewKml(
				(MountainPass)waypoint,
				environment.DataManager);
			Briefing.AirfieldHtmlOutput.LaunchTemporaryKmlFile(
				kmlFile,
				environment.Interface,
				PointF.Empty);
		}
	}
}
