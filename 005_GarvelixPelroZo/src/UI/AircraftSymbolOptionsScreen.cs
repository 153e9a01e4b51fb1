/*
 * Builds a settings screen for how the user's aircraft, other aircraft and the flight trail are
 * drawn, with a live preview as the table header. Rows bind by property name either directly to
 * the shared AircraftDisplayOptions or to this screen's int properties, which convert between a
 * palette index and the colour stored in the options. The preview subscribes to the options'
 * OptionsChanged event, so an edit made through a row can lead to a redraw, and it unsubscribes
 * when disposed. Choosing a trail type rebuilds the table so the checkmark moves.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using AircraftDisplayOptions = Garvelix.PelroZo.Drawing.AircraftDisplayOptions;
using AircraftSymbolType = Garvelix.Aviation.AircraftSymbolType;

namespace Garvelix.PelroZo.UI
{
	internal class AircraftSymbolOptionsScreen : SimpleTableViewController
	{
		/// <summary>
		/// The same instance is handed to the preview, so the preview draws the values edited here.
		/// </summary>
		private AircraftDisplayOptions options;
		private AircraftSymbolDisplayPreview preview;

		public AircraftSymbolOptionsScreen(AircraftSymbolType symbol, AircraftDisplayOptions options)
		{
			this.options = options;
			Title = LanguageStrings.ButtonAircraftSymbolAndColours;
			preview = new(symbol, options);
			HeaderView = preview;
		}

		protected override TableViewItemSource PopulateCore()
		{
			var catitems = new System.Collections.Generic.List<TableViewCategory>();
			var items = new System.Collections.Generic.List<TableViewItem>();
			// Symbol size runs from 2 to 50 in steps of 1 and is formatted with no decimals, so 12
			// shows as 12mm.
			items.Add(new TableViewBoundStepperItem(LanguageStrings.LabelSize, 2, 50, 1, options, nameof(options.SymbolSizeMM)) { FormatString = "{0:n0}mm" });
			// Colour rows bind to this screen's index properties rather than to the options,
			// because a stepper works with numbers. The range 0 to ExampleColors.Length - 1
			// matches the palette's valid indices.
			items.Add(new TableViewBoundStepperItem("Colour 1", 0, AircraftRendering.ExampleColors.Length - 1, 1, this, nameof(FillColour)) { FormatString = string.Empty });
			items.Add(new TableViewBoundStepperItem("Colour 2", 0, AircraftRendering.ExampleColors.Length - 1, 1, this, nameof(OutlineColour)) { FormatString = string.Empty });
			items.Add(new TableViewBoundSwitchItem("Fill", options, nameof(options.SolidFill)));
			catitems.Add(new("Symbol", items));

			items = new();
			items.Add(new TableViewBoundStepperItem(LanguageStrings.LabelColour, 0, AircraftDisplayColours.OtherAircraftColours.Length - 1, 1, options, nameof(options.OtherAircraftColoursIndex)) { FormatString = string.Empty });
			// Other-aircraft size is a fraction of the main symbol size, from 0.25 to 0.75 in 0.05
			// steps, shown as a percentage, so 0.5 reads as 50%.
			items.Add(new TableViewBoundStepperItem(LanguageStrings.LabelSize, 0.25, 0.75, 0.05, options, nameof(options.OtherAircraftSizeMultiplier)) { FormatString = "{0:p0}" });
			catitems.Add(new(LanguageStrings.HeadingOtherAircraft, items));

			items = new();
			// Each trail-type row carries its enum value in Tag, which OnTrailTypeChosen reads
			// back. The checkmark goes on the row that matches the current setting.
			items.Add(new("Breadcrumbs") { Accessory = options.TrailType == AircraftTrailType.Breadcrumbs ? TableCellAccessory.Checkmark : TableCellAccessory.None, Tag = AircraftTrailType.Breadcrumbs });
			items[items.Count - 1].Clicked += OnTrailTypeChosen;
			items.Add(new("Line") { Accessory = options.TrailType == AircraftTrailType.Line ? TableCellAccessory.Checkmark : TableCellAccessory.None, Tag = AircraftTrailType.Line });
			items[items.Count - 1].Clicked += OnTrailTypeChosen;
			items.Add(new TableViewBoundStepperItem("Colour", 0, AircraftRendering.ExampleColors.Length - 1, 1, this, nameof(TrailColour)) { FormatString = string.Empty });
			catitems.Add(new("Trail", items));

			return new(catitems);
		}

		void OnTrailTypeChosen(object sender, EventArgs e)
		{
			AircraftTrailType type = (AircraftTrailType)((TableViewItem)sender).Tag;
			options.TrailType = type;
			// Populate is called so the rows are built again and the checkmark follows the new
			// choice.
			Populate();
		}

		public int FillColour
		{
			get
			{
				// IndexOf gives -1 when the stored colour is not in the palette. Math.Max turns
				// that into 0, so the stepper shows the first palette entry instead of an
				// out-of-range value.
				return Math.Max(Array.IndexOf(AircraftRendering.ExampleColors, options.FillColor), 0);
			}
			set
			{
				// This indexes the palette directly, so value must be a valid index. The bound
				// stepper's range of 0 to Length - 1 supplies one.
				options.FillColor = AircraftRendering.ExampleColors[value];
			}
		}

		public int OutlineColour
		{
			get
			{
				return Math.Max(Array.IndexOf(AircraftRendering.ExampleColors, options.OutlineColor), 0);
			}
			set
			{
				options.OutlineColor = AircraftRendering.ExampleColors[value];
			}
		}

		public int TrailColour
		{
			get {
				return Math.Max(Array.IndexOf(AircraftRendering.ExampleColors, options.TrailColor), 0);
			}
			set {
				options.TrailColor = AircraftRendering.ExampleColors[value];
			}
		}
	}

	internal class AircraftSymbolDisplayPreview : BasicView
	{
		private AircraftSymbolType symbol;
		private AircraftDisplayOptions options;

		public AircraftSymbolDisplayPreview(AircraftSymbolType symbol, AircraftDisplayOptions options)
		{
			this.symbol = symbol;
			this.options = options;
			SetBackgroundColor(ColorUtility.White);
			// The view redraws whenever the options report a change, which is how edits on the
			// settings screen reach the preview.
			options.OptionsChanged += OnDependentItemChanged;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				// Removing the handler stops the options object from keeping this disposed view
				// reachable and invalidating it.
				options.OptionsChanged -= OnDependentItemChanged;
			}
			base.Dispose(disposing);
		}
		
		void OnDependentItemChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			return new(availableWidth, ScaledRendering.MM(25));
		}

		protected override void Draw(Drawing.DrawingContext context)
		{
			Rectangle r = Bounds;

			using (var font = FontSizing.CreateReadingFont(SdFontSize.ExtraSmall)) {
				var size = context.MeasureText(LanguageStrings.HelpAircraftSymbol, font, r.Width);
				context.DrawText(LanguageStrings.HelpAircraftSymbol, font, r, TextHAlign.Center, TextVAlign.Bottom, true, ColorUtility.Gray);
				// The help text is drawn along the bottom, and the working rectangle shrinks by
				// the text's measured height so the symbols are drawn above it.
				r.Height -= size.Height;
			}

			PointF start = new(r.X, r.Y + r.Height / 2);
			PointF end = new(r.X + r.Width * 0.8f, r.Y + r.Height / 2);
			// The trail runs from the left edge to 80% of the width. It is pulled back where
			// needed so that half the symbol size stays inside the right edge; for example, a 10
			// mm symbol keeps the end at least 5 mm from the edge.
			end.X = Math.Min(end.X, r.Right - ScaledRendering.MM(options.SymbolSizeMM) / 2);
			float width = end.X - start.X;

			// There is one point per 5 mm of trail width, with at least 3 points so that Length -
			// 1 below is non-zero and points[1] exists. A 42 mm trail gives 8 points.
			PointF[] points = new PointF[(int)Math.Max(width / ScaledRendering.MM(5), 3)];
			for (int i = 0; i < points.Length; ++i) {
				float t = (float)i / (points.Length - 1);
				// t runs from 0 at the aircraft to 1 at the trail's start, and x moves leftward as
				// it grows. The y offset is a sine from 180 to 400 degrees scaled to 30% of the
				// height. At t = 0, sin 180 is 0, so the first point sits exactly at end. At t =
				// 1, sin 400 is about 0.64, so the last point lies about 0.19 of the height toward
				// smaller y.
				points[i] = new PointF(end.X - width * t, end.Y - (float)Math.Sin((t * 220 + 180) * (Math.PI / 180)) * r.Height * 0.3f);
			}
			
			BreadcrumbOverlay.DrawTrailExample(context, points, options);
			// The heading is taken from points[1] toward points[0], so the symbol faces along the
			// last trail segment into its own position.
			AircraftRendering.DrawPlanAircraft(context, symbol, options, end, PolygonUtilities.GetAngleBetween(points[1], points[0]));

			// Other aircraft
			AircraftDisplayOptions options2 = new() {
				FillColor = options.OtherAircraftColours.FillColor,
				OutlineColor = options.OtherAircraftColours.BorderColor,
				SolidFill = true,
				SymbolSizeMM = options.SymbolSizeMM
			};
			// Other aircraft use the main symbol size times the multiplier, so a 20 mm symbol at
			// 0.5 gives 10 mm.
			options2.SymbolSizeMM *= options.OtherAircraftSizeMultiplier;
			// The sample aircraft are placed at fixed fractions of the trail end point, so they
			// move with the preview's size.
			AircraftRendering.DrawPlanAircraft(context, AircraftSymbolType.A320, options2, new PointF(end.X * 0.75F, end.Y * 0.8F), 80);
			AircraftRendering.DrawPlanAircraft(context, AircraftSymbolType.Concorde, options2, new PointF(end.X * 0.43F, end.Y * 0.7F), 100);
			AircraftRendering.DrawPlanAircraft(context, AircraftSymbolType.Balloon, options2, new PointF(end.X * 0.1F, end.Y * 1.3F), 60);
		}
	}
}
