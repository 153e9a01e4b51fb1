/*
 * Checks map lookups without a view. A clipping manager picks the entities inside a projected
 * region, including entities added after the manager was made. Hit tests are built for an area and
 * for a polyline. Both rest on a Mercator projection around one field, with a SphereRegion of 10,
 * sized for a 400 by 300 screen at 96 dpi.
 */
using System.Drawing;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.MapApp
{
    public class MapHitTestTests
    {
        /// <summary>
        /// Longitude first, then latitude.
        /// </summary>
        static readonly EarthPosition Field = new EarthPosition(-1.32, 51.84);

        static MercatorProjection View(EarthPosition centre)
        {
            return MercatorProjection.CreateProjectionFor(new SphereRegion(centre, 10), 0, new SizeF(400, 300), 96);
        }

        [Fact]
        public void TheMapTakesOnlyEntitiesInViewAndSeesChartsLoadedLater()
        {
            var mapData = new MapDataManager();
            var here = new Aerodrome("Oxford", Field, null, "EGTK");
            var away = new Aerodrome("Nice", new EarthPosition(7.2, 43.66), null, "LFMN");
            mapData.AddEntitiesWithEvent(new Entity[] { here, away });

            using (var clipping = new EarthClippingManager(mapData))
            {
                SphereRegion region = View(Field).ClippingRegion;
                // The far aerodrome lies outside the region around the field, so only the near one
                // may be returned.
                var found = clipping.GetEntities(region, 500000, 1, 0.01f).ToList();
                Assert.Contains(here, found);
                Assert.DoesNotContain(away, found);

                // A chart loaded while the map shows the same view is drawn on the next render.
                var later = new Aerodrome("Abingdon", GreatCircle.CalculatePosition(Field, 180, 3), null, "EGUD");
                mapData.AddEntitiesWithEvent(new Entity[] { later });
                // The same manager and region must now return an entity added through
                // AddEntitiesWithEvent after the manager was made.
                Assert.Contains(later, clipping.GetEntities(region, 500000, 1, 0.01f));
            }
        }

        [Fact]
        public void ATapHitsAnAreaInsideItAndALineNearIt()
        {
            MercatorProjection projection = View(Field);
            var zone = new AirspaceEntity(AirspaceType.ControlZone, AirspaceClassification.D, AirspaceActive.Active,
                AirspaceApplicability.Unspecified, "Oxford CTR", "EGTK", string.Empty, string.Empty, string.Empty, string.Empty,
                new CircleGeometry(Field, 5), new VerticalGeometry(VerticalPosition.Height(0), VerticalPosition.Altitude(2000)));

            // The circle has radius 5, so points 3 east (inside) and 8 east (outside) bracket its
            // edge.
            EntityRenderResult area = EntityRenderResult.CreateHitTestAreaGeometry(zone, zone.Geometry);
            EarthPosition inside = GreatCircle.CalculatePosition(Field, 90, 3);
            EarthPosition outside = GreatCircle.CalculatePosition(Field, 90, 8);
            // HitTest gives NaN for a miss and a number for a hit, so each case is checked by its
            // NaN state.
            Assert.False(double.IsNaN(area.HitTest(new EntityHitTestEventArgs(projection, inside, projection.WorldToLocalPlatform(inside)))));
            Assert.True(double.IsNaN(area.HitTest(new EntityHitTestEventArgs(projection, outside, projection.WorldToLocalPlatform(outside)))));

            // A line is hit within half a finger's width of where it was drawn.
            var line = new PolylineGeometry(GreatCircle.CalculatePosition(Field, 270, 5), GreatCircle.CalculatePosition(Field, 90, 5));
            EntityRenderResult road = EntityRenderResult.CreateHitTestPolylineGeometry(zone, line);
            PointF onLine = projection.WorldToLocalPlatform(Field);
            double distance;
            // The hit function gets its stored data and the projection and reports the screen
            // distance: under one pixel at the field, and a miss 100 pixels below it.
            Assert.True(road.HitTestFunction(onLine, road.HitTestData, projection, out distance));
            Assert.True(distance < 1);
            Assert.False(road.HitTestFunction(new PointF(onLine.X, onLine.Y + 100), road.HitTestData, projection, out distance));
        }
    }
}
