/*
 * Holds terrain drawing settings: land fill and border colours, elevation-to-colour pairs and
 * display switches. Plain small-scale colours and relief shading default to on; country edges and
 * textured oceans default to off.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	class TerrainRenderingStyle
	{
		public Color LandFillColor
		{
			get;
			set;
		}

		public Color LandBorderColor
		{
			get;
			set;
		}

		public bool ShouldUsePlainColoursAtSmallScale
		{
			get;
			set;
		} = true;

		public bool ShouldDrawCountryEdges
		{
			get;
			set;
		}

		public bool ShouldDrawTexturedOceans
		{
			get;
			set;
		}

		public bool ShadeRelief
		{
			get;
			set;
		} = true;

		public KeyValuePair<int, Color>[] ElevationColors
		{
			get;
			set;
		}
	}
}
