/*
 * Shows aircraft to pick from and raises AircraftSelected with the tapped one; it never changes
 * the trip or closes itself. Rows cover library aircraft sorted by name and registration, the
 * trip's aircraft when it is outside the library and not a placeholder, and optionally the default
 * aircraft. A static per-symbol-type bitmap cache, also used by the management screen, supplies
 * the row icons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Graphics;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	internal class AircraftSelectionScreen : SimpleTableViewController
	{
		private Trip trip;
		private Aircraft selectedAircraft;
		private AircraftManager aircraftManager;

		/// <summary>
		/// Defaults to true; when false the "Other" category with Aircraft.Default is omitted.
		/// </summary>
		public bool ShowSimpleAircraft { get; set; } = true;

		public event EventHandler<AircraftEventArgs> AircraftSelected;

		/// <summary>
		/// Only the manager is required; trip may be null, and PopulateCore checks for that.
		/// </summary>
		public AircraftSelectionScreen(Trip trip, AircraftManager aircraftManager, Aircraft selectedAircraft)
		{
			if (aircraftManager == null)
				throw new ArgumentNullException("aircraftManager");

			this.trip = trip;
			this.aircraftManager = aircraftManager;
			this.selectedAircraft = selectedAircraft;

			Title = LanguageStrings.ButtonAircraft;
		}

		protected virtual void OnAircraftSelected(AircraftEventArgs e)
		{
			if (AircraftSelected != null)
				AircraftSelected(this, e);
		}

		/// <summary>
		/// These static fields are shared by every caller, and all cached bitmaps have the single
		/// size held in cachedImageSize.
		/// </summary>
		private static int cachedImageSize;
		private static Dictionary<AircraftSymbolType, Android.Graphics.Bitmap> cachedImages;

		/// <summary>
		/// A request at a new size disposes and clears every cached bitmap, so a bitmap returned
		/// earlier at another size is disposed by then. cachedImageSize starts at 0, so the first
		/// nonzero request only clears the empty cache.
		/// </summary>
		public static Android.Graphics.Bitmap GetOrCreateImageForAirframeType(AircraftSymbolType airframeType, int imageSize)
		{
            if (cachedImages == null)
            {
                cachedImages = new Dictionary<AircraftSymbolType, Android.Graphics.Bitmap>();
            }
			if (imageSize != cachedImageSize)
			{
				foreach (Android.Graphics.Bitmap image in cachedImages.Values)
				{
					image.Dispose();
				}
				cachedImages.Clear();
				cachedImageSize = imageSize;
			}

			Android.Graphics.Bitmap result;
			if (!cachedImages.TryGetValue(airframeType, out result))
			{
				result = DrawingContext.ToAndroidBitmap(ExampleMapImages.CreateExampleImage(imageSize, imageSize, delegate(DrawingContext context, System.Drawing.Rectangle bounds)
				{
					const float MarkVerticalPlacementAmount = (float)0.9;

					// Despite its name, this holds the image edge in millimetres: a 96-pixel image
					// at 160 dots per inch gives 96 / 160 × 25.4 = 15.24, so the symbol size
					// becomes 13.716 mm.
					float dpi = (float)imageSize / ScaledRendering.DotsPerInch * 25.4f;
					AircraftDisplayOptions aircraftOptions = new AircraftDisplayOptions
					{
						ConstrainSize = false,
						SymbolSizeMM = dpi * MarkVerticalPlacementAmount,
						ShadowDetails = System.Drawing.RectangleF.Empty,
					};
					// The centre uses integer division, so a 95-pixel image is drawn at (47, 47).
					AircraftRendering.DrawPlanAircraft(context, airframeType, aircraftOptions, new System.Drawing.PointF(imageSize / 2, imageSize / 2), 20);
				}), 255);
				cachedImages[airframeType] = result;
			}

			return result;
		}

		protected override TableViewItemSource PopulateCore()
		{
			var items = new System.Collections.Generic.List<TableViewCategory>();

			List<TableViewItem> categoryItems = new List<TableViewItem>();
			List<Aircraft> aircraft = new List<Aircraft>(this.aircraftManager.ValidAircraft);
			aircraft.Sort((Aircraft s1, Aircraft s2) => s1.FriendlyNameAndRegistration.CompareTo(s2.FriendlyNameAndRegistration));
			foreach (Aircraft craft in aircraft)
			{
				categoryItems.Add(CreateAircraftItem(craft));
			}
			if (categoryItems.Count != 0)
			{
				items.Add(new TableViewCategory(LanguageStrings.HeadingAircraftInMyLibrary, categoryItems));
			}

			// The null check on trip lets this screen be used without a trip.
			if (trip != null && !this.trip.Aircraft.IsPlaceholder && !this.aircraftManager.Contains(this.trip.Aircraft))
			{
				categoryItems = new List<TableViewItem>();

				categoryItems.Add(CreateAircraftItem(this.trip.Aircraft));

				items.Add(new TableViewCategory(LanguageStrings.HeadingCurrentRoute, categoryItems));
			}

			if (ShowSimpleAircraft)
			{
				categoryItems = new List<TableViewItem>();

				categoryItems.Add(CreateAircraftItem(Aircraft.Default));

				items.Add(new TableViewCategory(LanguageStrings.HeadingOther, categoryItems));
			}

			return new TableViewItemSource(items);
		}

        private TableViewItem CreateAircraftItem(Aircraft aircraft)
        {
            TableViewDetailItem item = new TableViewDetailItem(aircraft.Name, (aircraft.Registration.Length != 0 || aircraft.IsPlaceholder ? aircraft.Registration : "No Registration"));
            var icon = GetOrCreateImageForAirframeType(aircraft.AirframeType, SimpleTableViewController.IdealImageHeight);
			item.Image = icon;
			// The checkmark follows the aircraft passed to the constructor, not the trip's
			// aircraft.
			item.Accessory = ((this.selectedAircraft == aircraft) ? TableCellAccessory.Checkmark : TableCellAccessory.None);
			item.Tag = aircraft;
            item.Clicked += this.OnAircraftClicked;
            return item;
        }

        /// <summary>
        /// The screen only raises the event; handlers decide what the selection means.
        /// </summary>
        private void OnAircraftClicked(object sender, EventArgs e)
        {
            TableViewItem item = (TableViewItem)sender;
            Aircraft aircraft = (Aircraft)item.Tag;
			OnAircraftSelected(new AircraftEventArgs(aircraft));
        }
    }
}
