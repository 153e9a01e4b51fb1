#nullable enable annotations
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Handles select of FIS frequencies.
	/// </summary>
	internal class FisFrequencySelectionOverlay : VirtualRadarOverlay
	{
		/// <summary>
		/// The highlighting service.
		/// </summary>
		private MapHighlightingService highlightingService;

		/// <summary>
		/// Creates a FIS Frequency Digits VR Overlay.
		/// </summary>
		/// <param name="highlightingService"></param>
		public FisFrequencySelectionOverlay(MapHighlightingService highlightingService)
		{
			this.highlightingService = highlightingService;
		}

		/// <summary>
		/// Returns the radio service whose label lies at the provided location, or <b>null</b> if
		/// there is no such label.
		/// </summary>
		/// <param name="location">The tap position.</param>
		/// <returns>The radio service, or <b>null</b> if no radio service label is at the
		/// location.</returns>
		private RadioService? RadioServiceFromPoint(Point location)
		{
			// The first label whose hit area holds the point and is tagged with a radio service
			// wins; other labels under the point are skipped.
			foreach (MapRequestedLabel label in VirtualRadar.BackgroundLayerLabels)
			{
				var alignment = label.Alignment.AlignmentBounds;
				if (!alignment.IsEmpty)
				{
					// Label bounds are enlarged to the minimum hit-test size, so small labels
					// remain tappable.
					var bounds = ScaledRendering.EnsureHitTestSize(alignment);
					if (bounds.Contains(location))
					{
						RadioService? service = label.Tag as RadioService;
						if (service != null)
						{
							return service;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Highlights the user's tap.
		/// </summary>
		/// <remarks>
		///  Callers must ensure that the point transformer is initialized
		/// before calling.
		/// </remarks>
		/// <param name="point">The tap location.</param>
		public override void TouchTap(PointF point)
		{
			// The base tap handling always runs first; a highlight is requested only when a
			// frequency label was hit.
			base.TouchTap(point);
			RadioService? service = RadioServiceFromPoint(Point.Round(point));
			if (service != null)
			{
				highlightingService.RequestHighlight(service);
			}
		}

		/// <summary>
		/// Provides an opportunity for the map to find out whether this
		/// overlay would like to consume a gesture.
		/// </summary>
		/// <param name="type">The type of gesture.</param>
		/// <param name="location">The location of the gesture in normalised
		/// coordinates.</param>
		/// <param name="data">Any associated data with the gesture.</param>
		/// <returns><c>true</c> if the gesture originating at this point and
		/// with this gesture type should be consumed, otherwise <c>false</c>.</returns>
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object? data)
		{
			// Only taps on a frequency label are claimed, so other taps still reach the remaining
			// overlays.
			if (type == MapGestureType.Tap && RadioServiceFromPoint(Point.Round(location)) != null)
			{
				return true;
			}
			return base.WouldLikeGesture(type, location, data);
		}
	}
}
