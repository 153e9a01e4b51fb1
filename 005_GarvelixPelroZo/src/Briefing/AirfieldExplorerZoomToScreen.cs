/*
 * Builds a tappable list of zoom targets for one airfield and, when an item is tapped, closes the
 * list and asks the explorer to zoom its map there. The list holds a ground features entry, a
 * circuits entry when the airfield has something worth showing, thresholds of precise runways,
 * visual reporting points and named holds and taxiways. Each item carries its target in Tag, which
 * the matching click handler reads back. The static ShouldDrawMappedEntityOnNativeMap filter works
 * on its own and uses no screen state.
 */
#region Using directives

using System;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;

using Android.Content;
using Android.Graphics;

#endregion

namespace Garvelix.PelroZo.Briefing
{
	internal class AirfieldExplorerZoomToScreen : SimpleTableViewController
	{
		/// <summary>
		/// Supplies the map view, the data manager and the zoom operations that every click handler
		/// hands its target to.
		/// </summary>
		AirfieldExplorer explorer;
		Aerodrome airfield;

		public AirfieldExplorerZoomToScreen(AirfieldExplorer explorer, Aerodrome airfield)
		{
			this.explorer = explorer;
			this.airfield = airfield;

			this.Title = airfield.FriendlyNameAndIdentifier;
		}

		/// <summary>
		/// The six listed entity kinds always qualify, and spot entities qualify only for the
		/// building, holding, parking and utility types. Anything else returns false, so a spot
		/// entity of any other type is not drawn. No instance state is read, so the method can be
		/// called without a screen.
		/// </summary>
		public static bool ShouldDrawMappedEntityOnNativeMap(Garvelix.Mapping.Entity entity)
		{
			if (entity is AirfieldTrafficGuidance ||
				entity is AirfieldNoiseSensitiveArea ||
				entity is AirfieldLineLabel ||
				entity is AirfieldTaxiwayCentreline ||
				entity is AirfieldHold ||
				entity is AirfieldMainPerimeter)
				return true;

			if (entity is AirfieldSpotEntity)
			{
				AirfieldSpotEntity spot = (AirfieldSpotEntity)entity;
				switch (spot.Type)
				{
					case AirfieldSpotEntityType.Building:
					case AirfieldSpotEntityType.Holding:
					case AirfieldSpotEntityType.Parking:
					case AirfieldSpotEntityType.Utility:
						return true;
				}
			}

			return false;
		}

		/// <inheritdoc />
		protected override TableViewItemSource PopulateCore()
		{
			// Each category gets a null header. Categories that would be empty are left out,
			// except the first, which always holds the ground features item.
			List<TableViewCategory> cats = new List<TableViewCategory>();

			List<TableViewItem> items = new List<TableViewItem>();

			items.Add(new TableViewItem("Ground Features"));
			items[items.Count - 1].Clicked += OnZoomToGroundFeatures;

			if (this.OfferZoomToCircuits())
			{
				items.Add(new TableViewItem("Circuits, Traffic, Noise Abatement"));
				items[items.Count - 1].Clicked += OnZoomToCircuitsAndApproach;
			}

			cats.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			// Only runway ends whose runway is precise get a threshold item. The RunwayEnd goes in
			// Tag for OnZoomToRunwayClicked to cast back.
			foreach (RunwayEnd end in this.airfield.RunwayEnds)
			{
				if (!end.Runway.IsPrecise)
					continue;

				items.Add(new TableViewItem("Runway " + end.Identifier + " Threshold") { Tag = end });
				items[items.Count - 1].Clicked += OnZoomToRunwayClicked;
			}
			if (items.Count != 0)
				cats.Add(new TableViewCategory(null, items));

			// Visual reporting points are listed only when the airfield has an IcaoEntity. Each
			// gets an icon sized to 5 mm by ScaledRendering.
			if (this.airfield.IcaoEntity != null)
			{
				items = new List<TableViewItem>();
				foreach (VisualReportingPoint point in this.airfield.GetVisualReportingPoints(this.explorer.DataManager.WaypointManager.VisualReportingPointManager))
				{
					AddZoomToItem(items, point, point.FriendlyNameAndIdentifier);
					items[items.Count - 1].Image = Mapping.ExampleMapImages.GetImageForTableView(point, (int)ScaledRendering.MM(5.0F));
				}
				if (items.Count != 0)
					cats.Add(new TableViewCategory(null, items));
			}

			items = new List<TableViewItem>();
			// Holds and taxiway centrelines whose Text is empty are skipped, since their label
			// would carry no name.
			foreach (Garvelix.Mapping.Entity entity in this.airfield.MappedEntities)
			{
				AirfieldHold hold = entity as AirfieldHold;
				if (hold != null && hold.Text.Length != 0)
					AddZoomToItem(items, hold, "Hold " + hold.Text);

				AirfieldTaxiwayCentreline tx = entity as AirfieldTaxiwayCentreline;
				if (tx != null && tx.Text.Length != 0)
					AddZoomToItem(items, tx, "Taxiway " + tx.Text);
			}
			if (items.Count != 0)
			{
				// Holds and taxiways share one category and are sorted by their full label. For
				// example, 'Hold A2' and 'Hold B' both come before 'Taxiway A'.
				items.Sort(delegate (TableViewItem s1, TableViewItem s2)
				{
					return s1.Text.CompareTo(s2.Text);
				});
				cats.Add(new TableViewCategory(null, items));
			}

			return new TableViewItemSource(cats);
		}

		private void AddZoomToItem(List<TableViewItem> items, Garvelix.Mapping.Entity entity, string name)
		{
			items.Add(new TableViewItem(name) { Tag = entity });
			items[items.Count - 1].Clicked += OnZoomToItemClicked;
		}

		/// <summary>
		/// Every zoom handler closes this screen first and then hands the target to the explorer.
		/// The Tag cast relies on the item having been built by AddZoomToItem.
		/// </summary>
		private void OnZoomToItemClicked(object sender, EventArgs e)
		{
			base.Close();
			Garvelix.Mapping.Entity entity = (Garvelix.Mapping.Entity)((TableViewItem)sender).Tag;
			this.explorer.MapView.ZoomToEntity(entity, true);
		}

		private void OnZoomToRunwayClicked(object sender, EventArgs e)
		{
			base.Close();
			RunwayEnd end = (RunwayEnd)((TableViewItem)sender).Tag;
			this.explorer.ZoomToRunwayThreshold(end, true);
		}

		private bool OfferZoomToCircuits()
		{
			// Offer 'zoom to circuit and approach' if there is any traffic guidance with a non-trivial type,
			// or any noise-sensitive area
			foreach (Garvelix.Mapping.Entity entity in this.airfield.MappedEntities)
			{
				AirfieldTrafficGuidance guide = entity as AirfieldTrafficGuidance;
				if (guide != null)
				{
					// A guidance of Unknown type that is also orientation-only is the one guidance
					// case that does not count. The scan stops at the first entity that qualifies.
					if (guide.GuidanceType != AirfieldTrafficGuidanceType.Unknown ||
						!guide.IsOrientationOnlyCircuit)
						return true;
				}

				if (entity is AirfieldNoiseSensitiveArea)
					return true;
			}
			return false;
		}

		private void OnZoomToCircuitsAndApproach(object sender, EventArgs e)
		{
			base.Close();
			this.explorer.ZoomToCircuitsAndApproach(this.airfield, true);
		}

		private void OnZoomToGroundFeatures(object sender, EventArgs e)
		{
			base.Close();
			this.explorer.ZoomToGroundFeatures(this.airfield, true);
		}
	}
}
