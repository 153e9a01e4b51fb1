/*
 * Holds the settings for a printed briefing pack: which sections to include, the page size, and
 * four margins in millimetres that are clamped to 0–25. Callers get the drawable area from
 * GetPrintableRectMM. That method takes the full sheet from GetPaperRectMM, which looks up the
 * sheet's dimensions through GetPageSizeMM, and then shrinks it by the margins. Every section flag
 * starts as true, so a new instance includes all sections.
 */
using System;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Contains briefing pack options, such as page size, margins and included sections.
	/// </summary>
	class BriefingPackOptions : Aviation.Managers.BufferedOptions
	{
		private StandardPageSize pageSize;
		private bool includeEnrouteCharts = true;
		private bool includeVirtualRadar = true;
		private bool includePlog = true;
		private bool includeWeather = true;
		private bool includeNotam = true;
		private bool includeWeightBalance = true;
		private int leftMarginMM = 7;
		private int rightMarginMM = 7;
		private int topMarginMM = 7;
		private int bottomMarginMM = 7;

		public int LeftMarginMM
		{
			get { return leftMarginMM; }
			set
			{
				// Clamps the value to 0–25 mm before storing it, so 30 becomes 25 and -3 becomes
				// 0. The same clamp in all four setters means opposite margins together remove at
				// most 50 mm from a dimension.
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

		public bool IncludePlog
		{
			get { return includePlog; }
			set { includePlog = value; }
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

		public StandardPageSize PageSize
		{
			get { return pageSize; }
			set { pageSize = value; }
		}

		#region Page utilities
		public static Size A4PortraitSizeMM
		{
			get { return new Size(210, 297); }
		}

		public static Size A5PortraitSizeMM
		{
			get { return new Size(148, 210); }
		}

		/// <summary>
		/// Take the paper rect and inset it by the relevant margins
		/// </summary>
		public RectangleF GetPrintableRectMM()
		{
			// Worked example: A4 portrait with the default 7 mm margins gives X 7, Y 7, width 210
			// - 14 = 196 and height 297 - 14 = 283.
			var paperRect = GetPaperRectMM();
			paperRect.X += LeftMarginMM;
			paperRect.Y += TopMarginMM;
			paperRect.Width -= (LeftMarginMM + RightMarginMM);
			paperRect.Height -= (TopMarginMM + BottomMarginMM);
			return paperRect;
		}

		public RectangleF GetPaperRectMM()
		{
			// The origin stays at 0,0, so the printable rect's X and Y end up equal to the left
			// and top margins.
			var pageRect = new RectangleF(0F, 0F, 0F, 0F);

			var pageSizeMM = GetPageSizeMM(PageSize);
			pageRect.Width = pageSizeMM.Width;
			pageRect.Height = pageSizeMM.Height;
			return pageRect;
		}

		public static SizeF GetPageSizeMM(StandardPageSize pageSize)
		{
			switch (pageSize)
			{
				case StandardPageSize.A4Portrait:
					return A4PortraitSizeMM;
				case StandardPageSize.A4Landscape:
					// Landscape swaps portrait A4's width and height, giving 297 × 210 mm. The
					// Size is converted implicitly to the SizeF return type.
					return new Size(A4PortraitSizeMM.Height, A4PortraitSizeMM.Width);
				case StandardPageSize.A5Portrait:
					return A5PortraitSizeMM;
				default:
					// Any page size not listed here throws, and so do GetPaperRectMM and
					// GetPrintableRectMM for such a value.
					throw new NotSupportedException();
			}
		}
		#endregion
	}
}
