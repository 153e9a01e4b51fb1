/*
 * Sets the colours and styles for two chart renderers, one stressing elevation and one stressing
 * ground cover, both built on an abstract legacy terrain renderer. Each concrete renderer answers
 * GetTerrainRendering, which picks a TerrainRenderingStyle holding land, border, ocean and
 * elevation colour settings for a scale, and GetGroundCoverBrush, which picks a fill brush and
 * optional border pen for a ground cover type. A ground cover lookup goes to the concrete class
 * first, then the legacy class, then the base class, and each level handles some types and passes
 * the rest down. Styles are static and shared by every instance, while brushes and the pen are
 * built per instance.
 */
using System.Collections.Generic;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
  /// <summary>
  /// Handles the urban, industrial and mine ground cover types for both concrete renderers and
  /// suppresses the tree and shrub types. Any type it does not list falls through to the base
  /// renderer.
  /// </summary>
  internal abstract class SkyDemonLegacyTerrainChartRenderer : SkyDemonBaseChartRenderer
  {
    /// <summary>
    /// Each brush and the pen is built once in the constructor and returned by reference on every
    /// lookup, so all drawing with this renderer shares the same objects.
    /// </summary>
    private SkyDemonBrush urbanBrush;
    private SkyDemonBrush industrialBrush;
    private SkyDemonBrush mineBrush;
    private SkyDemonPen urbanPen;

    protected SkyDemonLegacyTerrainChartRenderer()
    {
      urbanBrush = new SkyDemonSolidBrush(ColorUtility.FromArgb(240, 245, 227, 185));
      urbanPen = new SkyDemonPen(ColorUtility.FromArgb(201, 172, 100));

      industrialBrush = new SkyDemonSolidBrush(ColorUtility.FromArgb(240, 225, 203, 174));
      mineBrush = new SkyDemonSolidBrush(ColorUtility.FromArgb(240, 209, 184, 153));
    }

    /// <summary>
    /// The result is null when the type should not be filled. Callers must also check borderPen,
    /// which stays null unless an urban area is drawn within the mid scale band.
    /// </summary>
    public override SkyDemonBrush GetGroundCoverBrush(PortableProjection projection, GroundCoverType type, double largestDimensionNm, out SkyDemonPen borderPen)
    {
      // Sets the out parameter before the switch so that every case returning directly leaves it
      // null. The default case lets the base method assign it instead.
      borderPen = null;

      switch (type)
      {
        case GroundCoverType.Trees:
        case GroundCoverType.Shrubs:
        case GroundCoverType.TreesMiddle:
          return null; // These are covered by the Ground Cover layer

        case GroundCoverType.Urban:
          // Urban areas get an outline only when the scale is from 250,000 up to but not including
          // 1,000,000. For example, 500,000 gets the border pen, while 1,000,000 and 100,000 get
          // the fill alone.
          if (projection.Scale >= 250000 && projection.Scale < 1000000)
          {
            borderPen = urbanPen;
            return urbanBrush;
          }
          else
            return urbanBrush;

        case GroundCoverType.Industrial:
          return industrialBrush;

        case GroundCoverType.MinesDumps:
          return mineBrush;

        default:
          // Passing borderPen through lets the base class decide the pen for the types not handled
          // here.
          return base.GetGroundCoverBrush(projection, type, largestDimensionNm, out borderPen);
      }
    }
  }

	/// <summary>
	/// Renders a chart highlighting terrain
	/// </summary>
  internal class SkyDemonTerrainChartRenderer : SkyDemonLegacyTerrainChartRenderer
  {
    /// <summary>
    /// The two styles are chosen by scale in GetTerrainRendering. Both are static, so every
    /// instance of this renderer uses the same ones.
    /// </summary>
    private static TerrainRenderingStyle terrainRenderingSmallScale;

		private static TerrainRenderingStyle terrainRenderingLargeScale;

    /// <summary>
    /// Runs once before first use and fills both styles. Each elevation table is listed in
    /// ascending key order.
    /// </summary>
    static SkyDemonTerrainChartRenderer()
    {
			terrainRenderingSmallScale = new TerrainRenderingStyle();
      terrainRenderingSmallScale.LandFillColor = ColorUtility.FromArgb(241, 247, 223);
      terrainRenderingSmallScale.LandBorderColor = ColorUtility.FromArgb(0, 128, 0);
			terrainRenderingSmallScale.ShouldDrawCountryEdges = true;
			terrainRenderingSmallScale.ShouldDrawTexturedOceans = true;
			// The small scale table starts at a key of 250, finer than the large scale table,
			// which starts at 500.
			terrainRenderingSmallScale.ElevationColors = new KeyValuePair<int, System.Drawing.Color>[] {
				new KeyValuePair<int, System.Drawing.Color>(250, ColorUtility.FromArgb(250, 252, 244)),
				new KeyValuePair<int, System.Drawing.Color>(500, ColorUtility.FromArgb(247, 251, 237)),
				new KeyValuePair<int, System.Drawing.Color>(1000, ColorUtility.FromArgb(241, 247, 223)),
				new KeyValuePair<int, System.Drawing.Color>(2000, ColorUtility.FromArgb(233, 242, 206)),
				new KeyValuePair<int, System.Drawing.Color>(3000, ColorUtility.FromArgb(227, 235, 182)),
				new KeyValuePair<int, System.Drawing.Color>(4000, ColorUtility.FromArgb(238, 242, 189)),
				new KeyValuePair<int, System.Drawing.Color>(5000, ColorUtility.FromArgb(250, 247, 195)),
				new KeyValuePair<int, System.Drawing.Color>(6000, ColorUtility.FromArgb(251, 238, 189)),
				new KeyValuePair<int, System.Drawing.Color>(7000, ColorUtility.FromArgb(248, 213, 185)),
				new KeyValuePair<int, System.Drawing.Color>(8000, ColorUtility.FromArgb(234, 195, 192)),
				new KeyValuePair<int, System.Drawing.Color>(9000, ColorUtility.FromArgb(223, 193, 206)),
				new KeyValuePair<int, System.Drawing.Color>(10000, ColorUtility.FromArgb(241, 220, 227)),
				new KeyValuePair<int, System.Drawing.Color>(12000, ColorUtility.FromArgb(250, 243, 246)),
				new KeyValuePair<int, System.Drawing.Color>(14000, ColorUtility.FromArgb(255, 255, 255)),
				new KeyValuePair<int, System.Drawing.Color>(16000, ColorUtility.FromArgb(246, 248, 250)),
				new KeyValuePair<int, System.Drawing.Color>(18000, ColorUtility.FromArgb(237, 240, 245)),
				new KeyValuePair<int, System.Drawing.Color>(20000, ColorUtility.FromArgb(226, 231, 239)),
				new KeyValuePair<int, System.Drawing.Color>(22000, ColorUtility.FromArgb(216, 224, 233)),
				new KeyValuePair<int, System.Drawing.Color>(24000, ColorUtility.FromArgb(207, 216, 229)),
				new KeyValuePair<int, System.Drawing.Color>(26000, ColorUtility.FromArgb(198, 208, 223)),
			};

			// Unlike the small scale style, this one never sets ShouldDrawCountryEdges, so that
			// flag keeps whatever default TerrainRenderingStyle gives it.
			terrainRenderingLargeScale = new TerrainRenderingStyle();
			terrainRenderingLargeScale.LandFillColor = ColorUtility.FromArgb(255, 255, 255);
			terrainRenderingLargeScale.LandBorderColor = ColorUtility.FromArgb(0, 128, 0);
			terrainRenderingLargeScale.ShouldDrawTexturedOceans = true;
			terrainRenderingLargeScale.ElevationColors = new KeyValuePair<int, System.Drawing.Color>[] {
				new KeyValuePair<int, System.Drawing.Color>(500, ColorUtility.FromArgb(255, 255, 255)),
				new KeyValuePair<int, System.Drawing.Color>(1000, ColorUtility.FromArgb(244, 247, 242)),
				new KeyValuePair<int, System.Drawing.Color>(2000, ColorUtility.FromArgb(233, 242, 206)),
				new KeyValuePair<int, System.Drawing.Color>(3000, ColorUtility.FromArgb(227, 235, 182)),
				new KeyValuePair<int, System.Drawing.Color>(4000, ColorUtility.FromArgb(238, 242, 189)),
				new KeyValuePair<int, System.Drawing.Color>(5000, ColorUtility.FromArgb(250, 247, 195)),
				new KeyValuePair<int, System.Drawing.Color>(6000, ColorUtility.FromArgb(251, 238, 189)),
				new KeyValuePair<int, System.Drawing.Color>(7000, ColorUtility.FromArgb(248, 213, 185)),
				new KeyValuePair<int, System.Drawing.Color>(8000, ColorUtility.FromArgb(234, 195, 192)),
				new KeyValuePair<int, System.Drawing.Color>(9000, ColorUtility.FromArgb(223, 193, 206)),
				new KeyValuePair<int, System.Drawing.Color>(10000, ColorUtility.FromArgb(241, 220, 227)),
				new KeyValuePair<int, System.Drawing.Color>(12000, ColorUtility.FromArgb(250, 243, 246)),
				new KeyValuePair<int, System.Drawing.Color>(14000, ColorUtility.FromArgb(255, 255, 255)),
				new KeyValuePair<int, System.Drawing.Color>(16000, ColorUtility.FromArgb(246, 248, 250)),
				new KeyValuePair<int, System.Drawing.Color>(18000, ColorUtility.FromArgb(237, 240, 245)),
				new KeyValuePair<int, System.Drawing.Color>(20000, ColorUtility.FromArgb(226, 231, 239)),
				new KeyValuePair<int, System.Drawing.Color>(22000, ColorUtility.FromArgb(216, 224, 233)),
				new KeyValuePair<int, System.Drawing.Color>(24000, ColorUtility.FromArgb(207, 216, 229)),
				new KeyValuePair<int, System.Drawing.Color>(26000, ColorUtility.FromArgb(198, 208, 223)),
			};
    }

		/// <summary>
		/// Gets the terrain rendering to use at the given scale.
		/// </summary>
		public override TerrainRenderingStyle GetTerrainRendering(double scale)
		{
			// The boundary is inclusive. A scale of 2,000,000 returns the small scale style, while
			// 1,999,999 returns the large scale style.
			if (scale >= 2000000)
				return terrainRenderingSmallScale;
			else
				return terrainRenderingLargeScale;
		}

		/// <summary>
		/// Exposes the same static style that GetTerrainRendering returns for scales of 2,000,000
		/// and above.
		/// </summary>
		public static TerrainRenderingStyle TerrainRenderingSmallScale
		{
			get { return terrainRenderingSmallScale; }
		}

    public override SkyDemonBrush GetGroundCoverBrush(PortableProjection projection, GroundCoverType type, double largestDimensionNm, out SkyDemonPen borderPen)
    {
      // Ships are filtered out here before the legacy lookup. Every other type follows the legacy
      // rules, including the null return for trees and shrubs.
      if (type == GroundCoverType.Ships)
      {
        borderPen = null;
        return null;
      }
      else
        return base.GetGroundCoverBrush(projection, type, largestDimensionNm, out borderPen);
    }

    /// <summary>
    /// Serves as this renderer's short identifier and must stay distinct from the ground cover
    /// renderer's value.
    /// </summary>
    public override string ShortName
    {
      get { return "sd4"; }
    }

    public override string FriendlyName
    {
      get { return "SkyDemon Terrain"; }
    }
  }

	/// <summary>
	/// Renders a chart highlighting ground cover
	/// </summary>
	internal class SkyDemonGroundCoverChartRenderer : SkyDemonLegacyTerrainChartRenderer
	{
		/// <summary>
		/// A single static style is used at every scale, because GetTerrainRendering ignores its
		/// argument. The elevation table keeps the colours greyscale, so ground cover fills stand
		/// out against it.
		/// </summary>
		private static TerrainRenderingStyle terrainRendering;
    /// <summary>
    /// These brushes are built per instance in the constructor, unlike the static style.
    /// </summary>
    private SkyDemonBrush treesBrush;
    private SkyDemonBrush treesMiddleBrush;
    private SkyDemonBrush treesDarkerBrush;
    private SkyDemonBrush grasslandBrush;

		static SkyDemonGroundCoverChartRenderer()
		{
			terrainRendering = new TerrainRenderingStyle();
			terrainRendering.LandFillColor = ColorUtility.FromArgb(250, 250, 250);
			terrainRendering.LandBorderColor = ColorUtility.FromArgb(0, 128, 0);
			terrainRendering.ShouldDrawCountryEdges = true;
			terrainRendering.ShouldDrawTexturedOceans = true;
			terrainRendering.ElevationColors = new KeyValuePair<int, System.Drawing.Color>[] {
				new KeyValuePair<int, System.Drawing.Color>(1000, ColorUtility.FromArgb(250, 250, 250)),
				new KeyValuePair<int, System.Drawing.Color>(2000, ColorUtility.FromArgb(245, 245, 245)),
				new KeyValuePair<int, System.Drawing.Color>(3000, ColorUtility.FromArgb(240, 240, 240)),
				new KeyValuePair<int, System.Drawing.Color>(6000, ColorUtility.FromArgb(235, 235, 235)),
				new KeyValuePair<int, System.Drawing.Color>(10000, ColorUtility.FromArgb(230, 230, 230)),
				new KeyValuePair<int, System.Drawing.Color>(15000, ColorUtility.FromArgb(210, 210, 210)),
				new KeyValuePair<int, System.Drawing.Color>(20000, ColorUtility.FromArgb(190, 190, 190)),
			};
		}

    public SkyDemonGroundCoverChartRenderer()
    {
      treesBrush = new SkyDemonSolidBrush(ColorUtility.FromArgb(100, 160, 225, 50));
      treesMiddleBrush = new SkyDemonSolidBrush(ColorUtility.FromArgb(100, 144, 205, 39));
      treesDarkerBrush = new SkyDemonSolidBrush(ColorUtility.FromArgb(100, 128, 186, 29));
      grasslandBrush = new SkyDemonSolidBrush(ColorUtility.FromArgb(80, 224, 224, 51));
    }

		/// <summary>
		/// Gets the terrain rendering to use at the given scale.
		/// </summary>
		public override TerrainRenderingStyle GetTerrainRendering(double scale)
		{
			return terrainRendering;
		}

    /// <summary>
    /// Trees, middle trees, shrubs and grassland are answered here before the legacy class sees
    /// them. Because of this, the legacy class's null return for tree and shrub types never applies
    /// to this renderer.
    /// </summary>
    public override SkyDemonBrush GetGroundCoverBrush(PortableProjection projection, GroundCoverType type, double largestDimensionNm, out SkyDemonPen borderPen)
    {
      // Each of the four direct returns leaves the pen null, so no ground cover type handled here
      // gets an outline.
      borderPen = null;

      switch (type)
      {
        case GroundCoverType.Trees:
          return treesBrush;
        case GroundCoverType.TreesMiddle:
          return treesMiddleBrush;
        case GroundCoverType.Shrubs:
          return treesDarkerBrush;
        case GroundCoverType.Grassland:
          return grasslandBrush;
        default:
          // Urban, industrial and mine types reach the legacy class from here, which may set an
          // urban border pen.
          return base.GetGroundCoverBrush(projection, type, largestDimensionNm, out borderPen);
      }
    }

    /// <summary>
    /// Serves as the identifier of this renderer variant and differs from the terrain renderer's
    /// value.
    /// </summary>
    public override string ShortName
    {
      get { return "sd3"; }
    }

    public override string FriendlyName
    {
      get { return "SkyDemon Ground Cover"; }
    }
  }
}
