#nullable enable annotations
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The airspace underlay for the in-flight virtual radar.
	/// </summary>
	internal class NavigationVirtualRadarAirspaceUnderlay : VirtualRadarAirspaceLayer
	{
		/// <summary>
		/// Creates a new in-flight airspace underlay.
		/// </summary>
		public NavigationVirtualRadarAirspaceUnderlay(DataManager dataManager, MappingOptions mappingOptions, NotamMappingOptions notamMappingOptions)
			: base(dataManager, mappingOptions, notamMappingOptions)
		{
		}

		/// <summary>
		/// Determines whether an airspace should be displayed. FIS airspaces are
		/// always displayed.
		/// </summary>
		/// <param name="airspace">The airspace to consider.</param>
		/// <returns><b>true</b> if the specified airspace should be displayed,
		/// <b>false</b> otherwise.</returns>
		protected override bool ShouldDisplayAirspace(AirspaceEntity airspace)
		{
			if (IsFlightInformationService(airspace))
			{
				return true;
			}

			return base.ShouldDisplayAirspace(airspace);
		}

		/// <summary>
		/// Test method; is it an FIS?
		/// </summary>
		private static bool IsFlightInformationService(AirspaceEntity airspace)
		{
			// An FIS must carry type FIS, subtype "FIS" and exactly one radio station, since the
			// label reads station 0 and casts it to a radio service.
			return airspace.Type == AirspaceType.FIS && airspace.SubType == "FIS" && airspace.RadioStations.Length == 1;
		}
		
		/// <summary>
		/// Draws (or prepares for drawing) an airspace.
		/// </summary>
		/// <remarks>
		/// Preconditions: The polygon must be in pixel coordinates.
		/// </remarks>
		/// <param name="context">The rendering context.</param>
		/// <param name="airspace">The airspace instance that is to be
		/// rendered.</param>
		/// <param name="polygon">A polygon in map pixel coordinates bounding the
		/// area that must fill.</param>
		/// <param name="edgeDrawMode">How the edges of the airspace should be
		/// drawn.</param>
		/// <param name="terrainElevationPoint">Height above sea level of the
		/// highest point of terrain within the airspace, in network pixels.</param>
		protected override void DrawAirspace(VirtualRadarRenderingContext context, AirspaceEntity airspace, PointF[] polygon, AirspaceEdgeDrawMode edgeDrawMode, float terrainElevationPoint)
		{
			// The airspace is always drawn by the base; the checks below only decide whether it
			// also gets a label.
			base.DrawAirspace(context, airspace, polygon, edgeDrawMode, terrainElevationPoint);
			// Aggregated airspaces get no labels.
			if (edgeDrawMode == AirspaceEdgeDrawMode.IsBeingAggregated)
			{
				return;
			}
			// If the radar is really small, leave out the labels lest they be too difficult to read.
			if (VirtualRadar.HorizontalPixels < ScaledRendering.MM(57))
			{
				return;
			}
			SkyDemonLabelStyle style = ChartRenderer.Current.GetEntityLabelStyle(airspace);
			if (style.IsEmpty)
			{
				return;
			}
			Rectangle polygonBounds = DrawingExtensions.Round(PolygonUtilities.GetPolygonBounds(polygon));
			// Work with "sensible" bounds (Top of CTR is often buried under the VR top bounds, rendering the FIS useless)
			int aboveTop = -polygonBounds.Y;
			if (aboveTop > 0)
			{
				polygonBounds.Y += aboveTop;
				polygonBounds.Height -= aboveTop;
			}
			AirspaceRendering.GetAirspaceLabelText(airspace, out string text, out string alternativeText);
			if (IsFlightInformationService(airspace))
			{
				TextHAlign alignment;
				// An FIS starting at or left of the aircraft is labelled right-aligned within the
				// planned route distance shown.
				if (polygonBounds.X <= VirtualRadar.XOffset)
				{
					alignment = TextHAlign.Right;
					// Limit the label bounds to the planned distance visible on the radar.
					float wrapPxls = Math.Min((float)VirtualRadar.Results!.Parameters.TotalDistance / VirtualRadar.MilesPerPixel, VirtualRadar.HorizontalPixels);
					// The width is trimmed only when some width remains, so the bounds never
					// become zero or negative.
					int overshoot = polygonBounds.Right - (int)wrapPxls;
					if (overshoot > 0 && polygonBounds.Width > overshoot)
					{
						polygonBounds.Width -= overshoot;
					}
				}
				else
				{
					alignment = TextHAlign.Left;
					// An FIS starting ahead is labelled left-aligned with a wide fixed width so
					// the label is not squeezed by a narrow polygon.
					polygonBounds.Width = 999;
				}
				text = "FIS " + RadioService.FormatFrequency(((RadioService)airspace.RadioStations[0]).FrequencyMhz, false);
				style.FontSizeMultiplier = 1;
				style.BackColor = Color.White;
				var request = new MapRequestedLabel(text, style, MapLabelAlignmentStrategy.CreateRectangleVRAirspace(polygonBounds, (int)ScaledRendering.MM(0.5F), (int)ScaledRendering.MM(0.5f), alignment))
				{
					// The tag carries the radio service so a tap on the label can highlight the
					// frequency.
					Tag = airspace.RadioStations[0]
				};
				context.LabelContext.AddLabel(request);
			}
			else
			{
				// Failsafe: If there's just no visible bounding area, don't display it!
				int behind = (int)VirtualRadar.XOffset - polygonBounds.X;
				if (behind > 0)
				{
					polygonBounds.X += behind;
					polygonBounds.Width -= behind;
				}
				if (polygonBounds.Width <= 0)
				{
					return;
				}
				var request = new MapRequestedLabel(text, style, MapLabelAlignmentStrategy.CreateRectangleVRAirspace(polygonBounds, (int)ScaledRendering.MM(0.5F), 0, TextHAlign.Left))
				{
					// An alternative text equal to the main text is dropped, so no duplicate is
					// offered.
					AlternativeText = (alternativeText == text) ? null : alternativeText
				};
				context.LabelContext.AddLabel(request);
			}
		}
	}
}
