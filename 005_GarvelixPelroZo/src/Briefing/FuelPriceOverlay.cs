/*
 * Draws fuel-price speech bubbles on the map and answers hit tests and taps over them.
 * DrawSpeechBubble colours each bubble by the age of its price record, marks entries for the
 * aircraft's alternate fuel with side bars, and returns the bubble body's rectangle. hitTestData
 * pairs such rectangles with their entries, and HitTest and GetEntryFromPoint both test the
 * rounded touch point against it. Bubble bitmaps are passed by ref, one per colour, so a caller
 * can keep a cache like the cached fields here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;

using Android.Graphics;
using Android.Util;
using Android.Content;

using Color = System.Drawing.Color;
using Bitmap = System.Drawing.Bitmap;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using Size = System.Drawing.Size;

namespace Garvelix.PelroZo.Briefing
{
	class FuelPriceOverlay : MapOverlay
	{
		#region Data members

		Trip trip;
		DataManager dataManager;
		ConnectivityQueue connectivity;

		/// <summary>
		/// Rectangles may overlap; HitTest reports every match, while GetEntryFromPoint prefers the
		/// item added last.
		/// </summary>
		List<KeyValuePair<Rectangle, FuelPriceEntry>> hitTestData;

		/// <summary>
		/// One bitmap per age colour, paired with the size fields below, matching the green, white
		/// and red ref pairs DrawSpeechBubble takes.
		/// </summary>
		Bitmap cachedWhiteBubble;
		Bitmap cachedGreenBubble;
		Bitmap cachedRedBubble;

		Size cachedWhiteBubbleSize;
		Size cachedGreenBubbleSize;
		Size cachedRedBubbleSize;

		#endregion

		#region Event handlers

		/// <summary>
		/// Only marks the overlay for redraw; nothing is recomputed here.
		/// </summary>
		private void OnDependentItemChanged( object sender, EventArgs e )
		{
			Invalidate();
		}

		#endregion

		#region MapOverlay overrides

		/// <summary>
		/// Returns one formatted text per rectangle containing the point, so overlapping bubbles
		/// yield several strings and an empty list means nothing was hit.
		/// </summary>
		public override IEnumerable<object> HitTest( PointF point, bool enlargeRectangles )
		{
			List<object> data = new List<object>();

			foreach ( var item in this.hitTestData )
			{
				if ( item.Key.Contains( Point.Round( point ) ) )
				{
					// The price goes through ConvertLiquidVolumeBack so it matches the unit label
					// from GetLiquidVolumeUnits, using a double round trip between decimal values.
					string format = ( WeightBalanceFuel.GetFriendlyFuelType( item.Value.FuelType ) ) + " at " +
						( item.Value.GetAerodrome( this.dataManager.WaypointManager.AerodromeManager ).ToString( default( EntityInformationFormattingType ) ) ) + Environment.NewLine +
						CurrencyInformation.FormatCurrency( item.Value.Currency, (decimal)FormattingOptions.Default.ConvertLiquidVolumeBack( (double)item.Value.Price ) ) + "/" + FormattingOptions.Default.GetLiquidVolumeUnits() + Environment.NewLine +
						"Recorded " + FormattingOptions.Default.FormatDate( item.Value.Recorded, true);
					data.Add( format );
				}
			}

			return data;
		}

		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, MercatorProjection projection, FontCache mapFonts, bool printing)
		{
		}

		/// <summary>
		/// The bubble sits above point with its spike at the bottom; the returned rectangle
		/// excludes the spike. aircraft must be non-null whenever p is.
		/// </summary>
		public static Rectangle DrawSpeechBubble( DrawingContext context, PointF point, Size bubbleSize, int spikeSize, FuelPriceEntry p, string text, Font font, Aircraft aircraft,
			ref Bitmap greenBubble, ref Size greenSize, ref Bitmap whiteBubble, ref Size whiteSize, ref Bitmap redBubble, ref Size redSize )
		{
			// Centres horizontally and ends at point.Y: point (100, 200) with an 80x50 bubble
			// gives X 60, Y 150.
			Rectangle rect = new Rectangle( (int)point.X - bubbleSize.Width / 2, (int)( point.Y - bubbleSize.Height ), bubbleSize.Width, bubbleSize.Height );
			Bitmap layer;

			// A missing entry counts as 10 days old, so it falls into the middle (white) band.
			TimeSpan age = p != null ? DateTime.UtcNow - p.Recorded : TimeSpan.FromDays( 10 );
			Color blackText;
			Color aviGasMarkerColour = ColorUtility.FromArgb( 135, 206, 235 );

			// Under 7 days is green, 7 to under 30 is white, and 30 or more uses the orange-red
			// layer.
			if ( age.TotalDays < 7 )
			{
				layer = SpeechBubbles.Instance.GetOrCreateCachedLayer( context, ref greenBubble, ref greenSize, bubbleSize, spikeSize,
						ColorUtility.FromArgb( 223, 255, 53 ),
						ColorUtility.FromArgb( 120, 201, 0 ),
						ColorUtility.FromArgb( 17, 93, 0 ) );
				blackText = ColorUtility.Black;
			}
			
			else if ( age.TotalDays < 30 )
			{
				layer = SpeechBubbles.Instance.GetOrCreateCachedLayer( context, ref whiteBubble, ref whiteSize, bubbleSize, spikeSize,
						SkyDemonColorTable.NotamItemEBackgroundColor1,
						SkyDemonColorTable.NotamItemEBackgroundColor2,
						ColorUtility.FromArgb( 75, 75, 75 ) );
				blackText = ColorUtility.Black;
			}
			else
			{

				layer = SpeechBubbles.Instance.GetOrCreateCachedLayer( context, ref redBubble, ref redSize, bubbleSize, spikeSize,
						ColorUtility.FromArgb( 250, 167, 69 ),
						ColorUtility.FromArgb( 244, 113, 0 ),
						ColorUtility.FromArgb( 131, 53, 13 ) );
				blackText = ColorUtility.Black;
			}

			// The shadow is cleared right after the bubble image so the bars and text are drawn
			// without it.
			context.Paint.SetShadowLayer( 3, 0.5f, 0.5f, Android.Graphics.Color.Argb( 192, 0, 0, 0 ) );
			context.DrawImage( layer, rect );
			context.Paint.ClearShadowLayer();

			// Shrinks to the body alone so the bars and text centre above the spike.
			rect.Height -= spikeSize;

			// Bars are 15% of body height thick and span 10% to 90% of it: a 40-pixel body gives
			// 6-pixel bars from Y+4 to Y+36, inset one pixel from each edge.
			if ( p != null && p.FuelType == aircraft.AlternateFuelType )
			{
				SkyDemonPen pen = new SkyDemonPen( aviGasMarkerColour, (int)Math.Round( rect.Height * 0.15 ) );
				context.DrawLine( pen, new PointF( rect.X + 1 + pen.Thickness / 2, rect.Y + rect.Height * 0.1f ), new PointF( rect.X + 1 + pen.Thickness / 2, rect.Y + rect.Height * 0.9f ) );
				context.DrawLine( pen, new PointF( rect.Right - 1 - pen.Thickness / 2, rect.Y + rect.Height * 0.1f ), new PointF( rect.Right - 1 - pen.Thickness / 2, rect.Y + rect.Height * 0.9f ) );
			}

			context.DrawText( text, font, rect, TextHAlign.Center, TextVAlign.Middle, false, blackText, ColorUtility.Transparent );

			return rect;
		}

		#endregion
		#region OverlayCommon overrides

		public override void TouchTap(PointF point)
		{
		}

		#endregion

		public override bool WouldLikeGesture( MapGestureType type, PointF location, object data )
		{
			// Claims taps only when a bubble lies under the point; other gestures go to the base
			// class.
			if ( type == MapGestureType.Tap && GetEntryFromPoint( location ) != null )
				return true;

			return base.WouldLikeGesture( type, location, data );
		}

		private FuelPriceEntry GetEntryFromPoint( PointF location )
		{
			// Walks backwards so the entry added last wins where rectangles overlap.
			for ( int i = this.hitTestData.Count - 1 ; i >= 0 ; --i )
			{
				if ( hitTestData[ i ].Key.Contains( Point.Round( location ) ) )
					return hitTestData[ i ].Value;
			}

			return null;
		}
	}
}
