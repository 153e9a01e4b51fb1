/*
 * Draws the point entities that the route passes, namely obstructions, spot elevations, visual
 * reporting points, towns and aerodromes, onto the virtual radar profile. Draw walks the radar's
 * spot entity results and drops any entity that lies too far off track for its type. Each type
 * branch maps the distance along the route and an altitude to local coordinates, thins the
 * entities through the rendering context's AllowSpotEntity, and draws only what meets the clip.
 * Labels are queued into the shared label context. The rectangle of each drawn entity is stored so
 * HitTest can find it until the next Draw. Option change events, subscribed while the layer is
 * attached, invalidate the layer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    internal class VirtualRadarSpotEntityLayer : VirtualRadarLayer
    {
		private DataManager dataManager;
		private MappingOptions mappingOptions;
		private WarningThresholdOptions warningThresholdOptions;
		/// <summary>
		/// Pairs drawn rectangles with their entities; rebuilt on every Draw, so HitTest sees only
		/// the last pass.
		/// </summary>
		private List<KeyValuePair<RectangleF, object>> inspectionObjects;

		public VirtualRadarSpotEntityLayer(DataManager dataManager, MappingOptions mappingOptions, WarningThresholdOptions warningThresholdOptions)
		{
			this.dataManager = dataManager;
			this.mappingOptions = mappingOptions;
			this.warningThresholdOptions = warningThresholdOptions;
			this.inspectionObjects = new List<KeyValuePair<RectangleF, object>>();
            this.DrawingOrder = 30;
		}

        protected internal override void Draw(VirtualRadarRenderingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
        {
			// Cleared first so rectangles from a previous pass cannot be hit.
			this.inspectionObjects.Clear();
			// The clip is rounded to an integer Rectangle to match the integer rectangles used in
			// the IntersectsWith tests.
			this.DrawSpotEntities(context, Rectangle.Round(clippingRectangle));
		}

		private void DrawSpotEntities(VirtualRadarRenderingContext context, Rectangle clippingRectangle)
		{
			foreach (PassedPositionedEntity entity in this.VirtualRadar.Results.SpotEntityResults)
			{
				// The absolute value applies one threshold to both sides of the track; for
				// example, a Regional town at -7 exceeds 6 and is skipped.
				if (Math.Abs(entity.DistanceFromTrack) > this.GetPassedPositionedEntityDistanceThreshold(entity.Entity))
					continue;

				try
				{
					this.DrawPassingEntity(context, entity, clippingRectangle);
				}
				catch (Exception e)
				{
					// Rethrows with the entity position in the message, keeping the original
					// exception as the inner exception.
					throw new Exception("Exception rendering entity at " + entity.Entity.Position.ToString(), e);
				}
			}
		}

		private void DrawPassingEntity(VirtualRadarRenderingContext context, PassedPositionedEntity entity, Rectangle clippingRectangle)
		{
			// Skip entities outside the horizontal clipping range
			float x = this.VirtualRadar.WorldToLocalCore(entity.DistanceAlongRoute, 0).X;
			// Altitude 0 is passed because only X is used for this test.
			if (x < clippingRectangle.X || x > clippingRectangle.Right)
				return;
			

            // The type tests are separate if statements rather than else-if, so an entity matching
            // more than one type goes through each matching branch.
            if (entity.Entity is Obstruction obstruction)
            {
                PointF point = this.VirtualRadar.WorldToLocalCore(entity.DistanceAlongRoute, obstruction.AltitudeFeet);
                // Obstructions are thinned before any clip test. The renderer returns the drawn
                // rectangle, and an empty one is not recorded for hit testing.
                if (!context.AllowSpotEntity(obstruction, point.X))
                    return;

                var renderer = ChartRenderer.Current;
                RectangleF rectangle = ObstructionRendering.RenderObstructionInVirtualRadar(this.VirtualRadar, entity, context, point, obstruction, renderer);
                if (!rectangle.IsEmpty)
                    this.inspectionObjects.Add(new KeyValuePair<RectangleF, object>(rectangle, obstruction));
            }

            if (entity.Entity is SpotElevation spotElevation)
            {
				// A spot elevation is placed at its own elevation. Its square is centred on the
				// point using integer division, so a side of 9 spans x-4 to x+5.
				Point point = this.VirtualRadar.WorldToLocalCore(entity.DistanceAlongRoute, spotElevation.ElevationFeet).Round();
				int side = (int)Math.Round(SpotEntityRendering.GetSpotElevationSizePixels() * context.WaypointScale);
				Rectangle rectangle = new Rectangle(point.X - side / 2, point.Y - side / 2, side, side);

				// AllowSpotEntity is evaluated first, so the position is recorded even when the
				// square falls outside the clip.
				if (context.AllowSpotEntity(spotElevation, point.X) && rectangle.IntersectsWith(clippingRectangle))
				{
					SpotEntityRendering.DrawSpotElevation(context.Context, point, side, ChartRenderer.Current);
					var style = ChartRenderer.Current.GetEntityLabelStyle(spotElevation);
					if (!style.IsEmpty)
					{
						string text = FormattingOptions.Default.FormatVerticalDistance(spotElevation.ElevationFeet, false);
						context.LabelContext.AddLabel(new MapRequestedLabel(text, style, MapLabelAlignmentStrategy.CreateRectangleUp(rectangle)));
					}
				}
			}

            if (entity.Entity is VisualReportingPoint vrp && !mappingOptions.ShouldCullPositionedEntity(vrp))
            {
                int side = (int)Math.Round(SpotEntityRendering.GetReportingPointSizePixels(vrp.Type) * context.WaypointScale);
                Point point;
                if (vrp.Type == ReportingPointType.Mandatory)
                {
                    // DFS waypoints have their position at the base of the symbol rather than the centre: the rest of the rectangle is inset into the coloured area of the chart rather
                    // than set in a white oval, as with other waypoints
                    point = this.VirtualRadar.WorldToLocalCore(entity.DistanceAlongRoute, 0).Round();
                    // The computed Y is replaced by the symbol size. The label code below tests
                    // point.Y == side to choose a downward label, so any point whose Y equals side
                    // is labelled downwards.
                    point.Y = side;
                }
                else
                {
                    // All other waypoints are placed at the maximum terrain elevation around them
                    var elevation = TerrainElevationProvider.SimplifyElevation(this.dataManager.TerrainElevation.GetMaximumElevationFeet(vrp.Position));
                    point = this.VirtualRadar.WorldToLocalCore(entity.DistanceAlongRoute, elevation).Round();
                }

                var rectangle = new Rectangle(point.X - side / 2, point.Y - side / 2, side, side);

                if (context.AllowSpotEntity(vrp, point.X) && rectangle.IntersectsWith(clippingRectangle))
                {
                    SpotEntityRendering.DrawReportingPointSymbol(context.Context, rectangle, vrp.Type, vrp.Flags, ChartRenderer.Current);
                    var style = ChartRenderer.Current.GetEntityLabelStyle(vrp);
                    // Entities at a leg's start or finish get no label, but their symbol is still
                    // drawn and recorded for hit testing.
                    if (!IsEntityTurningpoint(entity.Entity.Position) && !style.IsEmpty)
                    {
                        string nameText, identifierText;
                        GermanDfsChartRenderer.GetLabelTextFromReportingPoint(vrp, out nameText, out identifierText);
                        var strategy = point.Y == side ? MapLabelAlignmentStrategy.CreateRectangleDown(rectangle) : MapLabelAlignmentStrategy.CreateRectangleUp(rectangle);
                        // The identifier is supplied as alternative text alongside the name.
                        context.LabelContext.AddLabel(new MapRequestedLabel(nameText, style, strategy) { AlternativeText = identifierText });
                    }
                    this.inspectionObjects.Add(new KeyValuePair<RectangleF, object>(rectangle, vrp));
                }
            }

            if (entity.Entity is Town town && this.mappingOptions.CurrentMappingOptions.ShowTownWaypoints)
            {
                var elevation = TerrainElevationProvider.SimplifyElevation(this.dataManager.TerrainElevation.GetMaximumElevationFeet(town.Position));
                var point = this.VirtualRadar.WorldToLocalCore(entity.DistanceAlongRoute, elevation).Round();
                // Unlike the other branches, the size is truncated rather than rounded, so 10.7
                // becomes 10.
                int side = (int)(SpotEntityRendering.GetTownWaypointSizePixels(town) * context.WaypointScale);
                var rectangle = new Rectangle(point.X - side / 2, point.Y - side / 2, side, side);
                if (context.AllowSpotEntity(town, point.X) && rectangle.IntersectsWith(clippingRectangle))
                {
                    SpotEntityRendering.RenderTownSymbol(context.Context, town, rectangle, ChartRenderer.Current);
                    var style = ChartRenderer.Current.GetEntityLabelStyle(town);
                    if (!IsEntityTurningpoint(entity.Entity.Position) && !style.IsEmpty)
                    {
                        var label = new MapRequestedLabel(town.Name, style, MapLabelAlignmentStrategy.CreateRectangleUp(rectangle));
                        context.LabelContext.AddLabel(label);
                    }
                    this.inspectionObjects.Add(new KeyValuePair<RectangleF, object>(rectangle, town));
                }
            }

            if (entity.Entity is Aerodrome airfield)
            {
                var elevation = (float)airfield.GetElevation(dataManager.TerrainElevation);
                var point = this.VirtualRadar.WorldToLocalCore(entity.DistanceAlongRoute, elevation).Round();
                int side = (int)Math.Round(AirfieldSymbolRendering.GetAirfieldSizePixels(airfield, 500000d) * context.WaypointScale);
                var rectangle = new Rectangle(point.X - side / 2, point.Y - side / 2, side, side);

                if (context.AllowSpotEntity(airfield, point.X) && rectangle.IntersectsWith(clippingRectangle))
                {
                    AirfieldSymbolRendering.RenderAirfieldSymbol(context.Context, airfield, ChartRenderer.Current, rectangle, true, false, 0);
                    var style = ChartRenderer.Current.GetEntityLabelStyle(airfield);
                    if (!IsEntityTurningpoint(entity.Entity.Position) && !style.IsEmpty)
                    {
                        var strategy = MapLabelAlignmentStrategy.CreateRectangleUp(rectangle);
                        // Labelling types other than these three add no label.
                        switch (this.mappingOptions.CurrentMappingOptions.EntityLabelling.AirfieldLabelling)
                        {
                            case AirfieldLabellingType.NameOnly:
                                context.LabelContext.AddLabel(new MapRequestedLabel(airfield.Name, style, strategy));
                                break;

                            case AirfieldLabellingType.IdentifierAndName:
                                context.LabelContext.AddLabel(new MapRequestedLabel(airfield.FriendlyNameAndIdentifier, style, strategy));
                                break;

                            case AirfieldLabellingType.IdentifierOnly:
                                {
                                    // Prefers the ICAO identifier and falls back to the local
                                    // identifier; an empty result adds no label.
                                    string icao = airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : airfield.LocalIdentifier;
                                    if (icao.Length > 0)
                                        context.LabelContext.AddLabel(new MapRequestedLabel(icao, style, strategy));
                                }
                                break;
                        }
                    }
                    this.inspectionObjects.Add(new KeyValuePair<RectangleF, object>(rectangle, airfield));
                }
            }
		}

		/// <summary>
		/// True when the position equals the first leg's start or any leg's finish. With no legs
		/// the result is false.
		/// </summary>
		private bool IsEntityTurningpoint(EarthPosition earthPosition)
		{
			if (this.VirtualRadar.Results.Parameters.Legs.Length > 0)
			{
				if (this.VirtualRadar.Results.Parameters.Legs[0].Start == earthPosition)
					return true;

				foreach (var c in this.VirtualRadar.Results.Parameters.Legs)
				{
					if (c.Finish == earthPosition)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the largest absolute distance from track at which each type is still drawn. Less
		/// important towns get larger thresholds (Town 8 down to Capital 3). A threshold of 0, used
		/// for NotApplicable aerodromes, other town importances and unlisted types, passes only
		/// entities lying exactly on track.
		/// </summary>
		private double GetPassedPositionedEntityDistanceThreshold(Entity entity)
		{
            if (entity is Obstruction)
                return this.warningThresholdOptions.HorizontalObstacleClearance;

            if (entity is ReportingPoint)
                return 2d;

            if (entity is SpotElevation)
                return this.warningThresholdOptions.HorizontalTerrainClearance;

			if (entity is Aerodrome aerodrome)
            {
				if (aerodrome.TrafficType == AirfieldPrimaryTrafficType.GA)
					return 5;
				if (aerodrome.TrafficType == AirfieldPrimaryTrafficType.NotApplicable)
					return 0;
				return 3;
            }

            if (entity is Town town)
				switch (town.Importance)
                {
                    case TownImportance.Town: return 8;
                    case TownImportance.Regional: return 6;
                    case TownImportance.Major: return 4;
                    case TownImportance.Capital: return 3;
                }

            return 0;
		}

		/// <summary>
		/// Returns every recorded entity whose rectangle contains the point, in drawing order. The
		/// result is empty, never null, when nothing matches. When enlargeRectangles is set, each
		/// rectangle is passed through EnsureHitTestSize first.
		/// </summary>
		public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
        {
			var results = new List<object>();
			
            foreach (var entry in this.inspectionObjects)
            {
				var hitRectangle = enlargeRectangles ? entry.Key.EnsureHitTestSize() : entry.Key;
				if (hitRectangle.Contains(point))
					results.Add(entry.Value);
            }
			return results;
        }

		/// <summary>
		/// Both option sources feed the same handler, and OnRemovedFromVirtualRadar removes both
		/// subscriptions so a detached layer stops reacting.
		/// </summary>
		protected override void OnAddedToVirtualRadar()
		{
			this.mappingOptions.OptionsChanged += this.OnMappingOptionsChanged;
			this.warningThresholdOptions.OptionsChanged += this.OnMappingOptionsChanged;
		}
		
		protected override void OnRemovedFromVirtualRadar()
		{
			this.mappingOptions.OptionsChanged -= this.OnMappingOptionsChanged;
			this.warningThresholdOptions.OptionsChanged -= this.OnMappingOptionsChanged;
		}
		
		/// <summary>
		/// Invalidates the layer rather than drawing immediately.
		/// </summary>
		private void OnMappingOptionsChanged(object sender, EventArgs e)
        {
			this.Invalidate();
        }
    }
}
