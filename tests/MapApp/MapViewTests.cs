/*
 * Checks the Mercator projection that the map draws with: a region built from two towns shows both
 * on screen, a screen point turns back into the same position, halving the scale doubles the
 * pixels per mile, and a centre set on bounds offset from the origin lands in their middle. It
 * also checks the point-to-point ruler's change events and its refusal of an unknown end.
 */
using System;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.MapApp
{
    public class MapViewTests
    {
        /// <summary>
        /// EarthPosition takes longitude first, then latitude.
        /// </summary>
        static readonly EarthPosition Oxford = new EarthPosition(-1.32, 51.84);
        static readonly EarthPosition Cambridge = new EarthPosition(0.18, 52.20);

        [Fact]
        public void ZoomingToARegionShowsItAndZoomingInMagnifies()
        {
            var region = new SphereRegion(new[] { Oxford, Cambridge });
            MercatorProjection projection = MercatorProjection.CreateProjectionFor(region, 5, new SizeF(800, 600), 96);

            RectangleF screen = projection.GetClientBoundsInPlatformCoordinates();
            // Both towns project inside the client bounds of the 800 by 600 view made for their
            // region.
            Assert.True(screen.Contains(projection.WorldToLocalPlatform(Oxford)));
            Assert.True(screen.Contains(projection.WorldToLocalPlatform(Cambridge)));

            // A tap turns back into the position that was drawn there.
            PointF tapped = projection.WorldToLocalPlatform(Cambridge);
            // Projecting to a screen point and back lands within 0.01 nautical miles of the start.
            Assert.True(GreatCircle.CalculateDistance(projection.LocalToWorldPlatform(tapped), Cambridge) < 0.01);

            // Halving the scale number doubles the pixels a mile takes.
            double pixelsPerMile = projection.RoughPixelsPerNauticalMile;
            projection.Scale /= 2;
            // A smaller scale number means a closer view, so the ratio must fall between 1.99 and
            // 2.01.
            Assert.InRange(projection.RoughPixelsPerNauticalMile / pixelsPerMile, 1.99, 2.01);
        }

        [Fact]
        public void ACentreSetOnBoundsAwayFromTheOriginIsDrawnAtTheirMiddle()
        {
            // As a printed page's projection is made: bounds inside the page's margins, then its centre.
            var projection = new MercatorProjection(96) { ClientBounds = new RectangleF(100, 50, 400, 300), Scale = 500000 };
            projection.CentrePoint = Oxford;

            PointF drawn = projection.WorldToLocalPlatform(Oxford);
            // The bounds start at (100, 50) and measure 400 by 300, so their middle is 100 + 200 =
            // 300 across and 50 + 150 = 200 down, give or take a pixel.
            Assert.InRange(drawn.X, 299, 301);
            Assert.InRange(drawn.Y, 199, 201);
            Assert.True(GreatCircle.CalculateDistance(projection.CentrePoint, Oxford) < 0.1);
        }

        [Fact]
        public void TheRulerNeedsTwoRealEnds()
        {
            var inspector = new PointToPointInspector();
            int changes = 0;
            inspector.InspectionChanged += (s, e) => changes++;

            inspector.Inspect(Oxford, Cambridge);
            // Each completed inspection raises InspectionChanged once.
            Assert.Equal(1, changes);
            Assert.Equal(Cambridge, inspector.Position2);

            // Dragging an end is reported once, when it stops.
            inspector.NotifyDragStarted();
            // Starting a drag raises nothing, and stopping it raises exactly one more change.
            Assert.Equal(1, changes);
            inspector.NotifyDragStopped();
            Assert.Equal(2, changes);

            // An unknown end throws ArgumentException, and clearing leaves Position1 invalid.
            Assert.Throws<ArgumentException>(() => inspector.Inspect(Oxford, EarthPosition.Unknown));
            inspector.ClearInspection();
            Assert.False(EarthPosition.IsValid(inspector.Position1));
        }
    }
}
