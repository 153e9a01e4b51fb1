/*
 * A briefing header view that draws a small airfield diagram (or a fallback symbol) on the left,
 * with an optional star row beneath it. To its right it draws the airfield name in an enlarged
 * font, then the elevation and, when live data carries a forthcoming-event flag, a facility icon.
 * The constructor works out the flag list and elevation text once, and both Measure and Draw read
 * them. The two methods subtract the same diagram width, paddings and border, so the measured
 * height matches what Draw lays out.
 */
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	class AirfieldNameFeedbackHeader : BasicView
	{
		Aerodrome airfield;
		AirfieldLiveData liveData;

		/// <summary>
		/// Holds at most the ForthcomingEvent flag, added in the constructor; Measure sizes the
		/// icon row from its count and Draw shows one icon when it is non-empty.
		/// </summary>
		List<AirfieldLiveDataFlags> flags;
		string text;

		int vPadding = (int)ScaledRendering.MM(1);
		int hPadding = (int)ScaledRendering.MM(1);

		static int facilitySize = (int)ScaledRendering.MM(5);
		static int diagramWidth = (int)ScaledRendering.MM(12);

		static int borderSize = (int)ScaledRendering.MM(0.4f);

		public AirfieldNameFeedbackHeader(Aerodrome airfield, AirfieldLiveData liveData)
		{
			this.airfield = airfield;
			this.liveData = liveData;

			flags = new List<AirfieldLiveDataFlags>();

			if (liveData is not null && (liveData.Flags & AirfieldLiveDataFlags.ForthcomingEvent) == AirfieldLiveDataFlags.ForthcomingEvent)
				flags.Add(AirfieldLiveDataFlags.ForthcomingEvent);

			// Airfields without an elevation get an empty string here.
			text = airfield.HasElevation ? FormattingOptions.Default.FormatVerticalDistance(airfield.Elevation) : string.Empty;

			SetBackgroundColor(ColorUtility.FromArgb(245, 245, 245));
		}

		Font CreateFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Medium);
		}

		protected override void Draw(DrawingContext context)
		{
			// The rating is divided by ten and rounded, e.g. 42 gives 4.2 and so 4 stars; zero
			// stars hides the star row and keeps the full height for the symbol.
			int starRating = liveData is null ? 0 : (int)System.Math.Round(liveData.Rating / 10f);

			int starHeight = diagramWidth / 5;

			Rectangle bounds = Bounds;

			// The border strip is painted along the bottom and then taken out of the bounds so
			// content never overlaps it; Measure adds borderSize for the same strip.
			context.DrawRectangle(new Rectangle(bounds.X, bounds.Bottom - borderSize, bounds.Width, borderSize), new PelroZoSolidBrush(ColorUtility.FromArgb(207, 206, 208)), null);
			bounds.Height -= borderSize;

			bounds.Inflate(-hPadding, -vPadding);

			// With stars shown, the symbol area shrinks by the star row plus half a standard
			// padding so the stars fit below it.
			DrawSymbol(context, new Rectangle(bounds.X, bounds.Y, diagramWidth, bounds.Height - (starRating > 0 ? starHeight + UIElementSize.StandardPadding / 2 : 0)));

			if (starRating > 0)
				AirfieldFeedbackOverlay.DrawStars(context, new Rectangle(bounds.X, bounds.Bottom - starHeight, diagramWidth, starHeight), starHeight, starRating);

			// The text column starts after the diagram and two standard paddings, the same width
			// Measure subtracts.
			bounds.X += diagramWidth + UIElementSize.StandardPadding * 2;
			bounds.Width -= diagramWidth + UIElementSize.StandardPadding * 2;

			using (Font nameFont = CreateFont())
			{
				using (Font font = FontSizing.CreateFontVariant(nameFont, false, false, 1.2f))
				{
					Size headerSize = IndependentText.MeasureText(airfield.FriendlyNameAndIdentifier, font, bounds.Width);
					context.DrawText(airfield.FriendlyNameAndIdentifier,
						font, new Rectangle(bounds.X, bounds.Y, bounds.Width, headerSize.Height), TextHAlign.Left, TextVAlign.Middle, true, ColorUtility.Black);
					// Moving the top edge past the name leaves the rest of the area for the
					// elevation line and icon.
					bounds.Y += headerSize.Height;
					bounds.Height -= headerSize.Height;
				}

				if (liveData is not null && flags.Count > 0)
				{
					// The icon is right-aligned and vertically centred in the space left below the
					// name.
					context.DrawImage(
						PelroZoGraphicResources.KnifeForkImage,
						new Rectangle(bounds.Right - 
						              (facilitySize),
						              bounds.Y + bounds.Height / 2 - facilitySize / 2, facilitySize, facilitySize));
				}
				
				context.DrawText(text, nameFont, bounds, TextHAlign.Left, TextVAlign.Middle, false, ColorUtility.Black);
			}
		}

		void DrawSymbol(DrawingContext context, Rectangle bounds)
		{
			AirfieldMainPerimeter mainPerimeter = null;

			// Every mapped entity is scanned, so if several are main perimeters the last one is
			// drawn.
			foreach (Entity entity in airfield.MappedEntities)
			{
				if (entity is AirfieldMainPerimeter)
					mainPerimeter = (AirfieldMainPerimeter)entity;
			}

			if (mainPerimeter is not null)
			{
				// Save and Restore wrap the translation so the projection draws in local
				// coordinates starting at the symbol's corner.
				context.Save();
				context.Translate(bounds.X, bounds.Y);

				MercatorProjection projection = MercatorProjection.CreateProjectionFor(mainPerimeter.Geometry.ClippingRegion, 0, bounds.Size, ScaledRendering.DotsPerInch);
				AirfieldDetailRendering.DrawMainPerimeter(context, null, projection, mainPerimeter, false);

				AirfieldDetailRendering.DrawRunways(context, projection, airfield, airfield.Runways, true);

				context.Restore();
			}
			else
			{
				// The fallback is a centred square of 70% of the shorter side, e.g. a 120x80 area
				// gives a 56-pixel square offset by 32 and 12.
				int min = (int)(System.Math.Min(bounds.Width, bounds.Height) * 0.7);

				bounds = new Rectangle(bounds.X + bounds.Width / 2 - min / 2, bounds.Y + bounds.Height / 2 - min / 2, min, min);

				AirfieldSymbolRendering.RenderAirfieldSymbol(context, airfield, ChartRenderer.Current, bounds, true, true, 0);
			}
		}

		public override SizeF Measure(int originalAvailableWidth, int availableHeight)
		{
			if (airfield is null)
				return SizeF.Empty;

			float availableWidth = originalAvailableWidth - hPadding * 2;
			availableWidth -= diagramWidth + UIElementSize.StandardPadding * 2;

			Size size = new Size((int)availableWidth, 0);

			using (Font nameFont = CreateFont())
			{
				using (Font font = FontSizing.CreateFontVariant(nameFont, false, false, 1.2f))
				{
					Size headerSize = IndependentText.MeasureText(airfield.FriendlyNameAndIdentifier, font, (int)availableWidth);
					size.Height += headerSize.Height;
				}
				
				Size rightSize = Size.Empty;

				// One facility-sized square is reserved per flag; the second row takes the taller
				// of this and the elevation text.
				if (liveData is not null)
				{
					if (flags.Count == 0)
						rightSize = Size.Empty;
					else
						rightSize = new Size(flags.Count * facilitySize, facilitySize);
				}

				Size elevationSize = IndependentText.MeasureText(text, nameFont, (int)availableWidth);

				size.Height += System.Math.Max(elevationSize.Height, rightSize.Height);
			}
			
			size.Width += hPadding * 2;
			size.Height += vPadding * 2 + borderSize;

			// The full available width is reported; only the height depends on content, adding
			// both vertical paddings and the border.
			return new SizeF(originalAvailableWidth, size.Height);
		}
	}
}
