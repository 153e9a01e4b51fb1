/*
 * Builds the set of pens and the brush used to draw obstructions from one colour. The fill brush
 * and detail pen take that colour, while the link, multiple, lighting and powerline pens use fixed
 * colours. Fill and detail cannot be changed after construction; the other four pens can be
 * replaced.
 */
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal class ObstructionRenderingStyle
	{
		public ObstructionRenderingStyle(Color color)
		{
			FillBrush = new SkyDemonSolidBrush(color);
			DetailPen = new SkyDemonPen(color);
			LinkPen = new SkyDemonPen(Color.FromArgb(0, 0, 0));
			MultiplePen = new SkyDemonPen(ColorUtility.FromArgb(128, 128, 128));
			LightingPen = new SkyDemonPen(Color.Red);
			PowerlinePen = new SkyDemonPen(ColorUtility.FromArgb(192, 160, 0, 0));
		}

		public SkyDemonSolidBrush FillBrush
		{
			get;
			private set;
		}

		public SkyDemonPen DetailPen
		{
			get;
			private set;
		}

		public SkyDemonPen LinkPen
		{
			get;
			set;
		}

		public SkyDemonPen MultiplePen
		{
			get;
			set;
		}

		public SkyDemonPen LightingPen
		{
			get;
			set;
		}

		public SkyDemonPen PowerlinePen
		{
			get;
			set;
		}
	}
}
