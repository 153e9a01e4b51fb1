/*
 * Holds page setup for printed output (page size, margins in millimetres, font size, colour and
 * layout flags) and derives the paper and printable rectangles from it. BriefingPackOptions adds
 * one switch per briefing pack section, all on by default, which CreateBriefingPackDocument reads.
 * Margins are clamped on assignment, and page dimensions come from fixed A4 and A5 sizes.
 */
using System;
using System.Linq;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation.Managers;
using System.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	public class PrintedOutputOptions : BufferedOptions
	{
		#region Fields
		StandardPageSize pageSize = StandardPageSize.A4Landscape;
		int leftMarginMM = 7;
		int rightMarginMM = 7;
		int topMarginMM = 7;
		int bottomMarginMM = 7;
		float fontSizeMM = 4.5f;
		bool useRichColors = true;
		bool twoPerPage = true;
		/// <summary>
		/// Not consulted by GetPaperRectMM, which takes orientation from pageSize alone.
		/// </summary>
		bool landscape = true;
		#endregion

		public PrintedOutputOptions() {}

	#region Properties
		public bool Landscape
		{
			get { return landscape; }
			set { landscape = value; }
		}

		public bool TwoPerPage
		{
			get { return twoPerPage; }
			set { twoPerPage = value; }
		}

		public bool UseRichColors
		{
			get { return useRichColors; }
			set { useRichColors = value; }
		}

		/// <summary>
		/// Stored as given, without the range check the margins get.
		/// </summary>
		public float FontSizeMM
		{
			get { return fontSizeMM; }
			set { fontSizeMM = value; }
		}

		/// <summary>
		/// Clamped to 0–25 mm, so -3 stores 0 and 40 stores 25; the other three margins behave the
		/// same way.
		/// </summary>
		public int LeftMarginMM
		{
			get { return leftMarginMM; }
			set
			{
				value = Math.Max(value, 0);
				value = Math.Min(value, 25);
				leftMarginMM = value;
			}
		}

		public int RightMarginMM
		{
			get { return rightMarginMM; }
			set
			{
				value = Math.Max(value, 0);
				value = Math.Min(value, 25);
				rightMarginMM = value;
			}
		}

		public int TopMarginMM
		{
			get { return topMarginMM; }
			set
			{
				value = Math.Max(value, 0);
				value = Math.Min(value, 25);
				topMarginMM = value;
			}
		}

		public int BottomMarginMM
		{
			get { return bottomMarginMM; }
			set
			{
				value = Math.Max(value, 0);
				value = Math.Min(value, 25);
				bottomMarginMM = value;
			}
		}

		public StandardPageSize PageSize
		{
			get { return pageSize; }
			set { pageSize = value; }
		}

		public static Size A4PortraitSizeMM
		{
			get { return new Size(210, 297); }
		}

		public static Size A5PortraitSizeMM
		{
			get { return new Size(148, 210); }
		}

		#endregion

		public RectangleF GetPrintableRectMM()
		{
			// The paper rectangle shrunk by the margins: A4 landscape with 7 mm margins gives
			// origin (7, 7) and 283 × 196 mm.
			RectangleF paperRectMM = this.GetPaperRectMM();
			paperRectMM.X += this.LeftMarginMM;
			paperRectMM.Y += this.TopMarginMM;
			paperRectMM.Width -= this.LeftMarginMM + this.RightMarginMM;
			paperRectMM.Height -= this.TopMarginMM + this.BottomMarginMM;
			return paperRectMM;
		}

		public RectangleF GetPaperRectMM()
		{
			// The origin stays at (0, 0); only the size depends on PageSize.
			RectangleF result = new RectangleF(0, 0, 0, 0);
			SizeF wh = GetPageSizeMM(this.PageSize);
			result.Width = wh.Width;
			result.Height = wh.Height;
			return result;
		}

		public static SizeF GetPageSizeMM(StandardPageSize pageSize)
		{
			switch (pageSize)
			{
				case StandardPageSize.A4Portrait:
					return A4PortraitSizeMM;
				// Landscape swaps the A4 portrait sides to give 297 × 210 mm.
				case StandardPageSize.A4Landscape:
					return new Size(A4PortraitSizeMM.Height, A4PortraitSizeMM.Width);
				case StandardPageSize.A5Portrait:
					return A5PortraitSizeMM;
				// Any other page size value throws, and GetPaperRectMM and GetPrintableRectMM
				// throw with it.
				default:
					throw new NotSupportedException();
			}
		}
	}
	
	public class BriefingPackOptions : PrintedOutputOptions 
	{
		#region Fields
		bool includePlog = true;
		bool includeEnrouteCharts = true;
		bool includeVirtualRadar = true;
		bool includeAirfieldInformation = true;
		bool includeWeather = true;
		bool includeNotam = true;
		bool includeWeightBalance = true;
		#endregion

		public BriefingPackOptions() {}

		#region Properties
		public bool IncludePlog
		{
			get { return includePlog; }
			set { includePlog = value; }
		}

		public bool IncludeEnrouteCharts
		{
			get { return includeEnrouteCharts; }
			set { includeEnrouteCharts = value; }
		}

		public bool IncludeVirtualRadar
		{
			get { return includeVirtualRadar; }
			set { includeVirtualRadar = value; }
		}

		public bool IncludeAirfieldInformation
		{
			get { return includeAirfieldInformation; }
			set { includeAirfieldInformation = value; }
		}

		public bool IncludeWeather
		{
			get { return includeWeather; }
			set { includeWeather = value; }
		}

		public bool IncludeNotam
		{
			get { return includeNotam; }
			set { includeNotam = value; }
		}

		public bool IncludeWeightBalance
		{
			get { return includeWeightBalance; }
			set { includeWeightBalance = value; }
		}
		#endregion
	}
}
