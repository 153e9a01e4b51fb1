using System;
using System.Drawing;
using Garvelix.PelroZo;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Drawing {
	/// <summary>
	/// Defines the style of a label on display.
	/// </summary>
	internal struct PelroZoLabelStyle {
		/// <summary>
		/// A zero valued style definition
		/// </summary>
		public static readonly PelroZoLabelStyle Empty;
		
		/// <summary>
		/// Font size multiplier for a small font.
		/// </summary>
		public static readonly float SmallFontSize = 0.85f;
		
		/// <summary>
		/// Bits 0-7 hold the font size code, bits 8-15 the layer, bit 16 bold and bit 17 italic.
		/// </summary>
		private uint data;
		
		/// <summary>
		/// The colour to render the label in.
		/// </summary>
		public Color ForeColor;
		
		/// <summary>
		/// The back colour of the label. Default is Color.Empty for no backcolour
		/// </summary>
		public Color BackColor;
		
		/// <summary>
		/// The colour of the outline for grey backgrounded labels 
		/// </summary>
		public Color OutlineColor;

		public PelroZoLabelStyle(Color foreColor, byte layer, float fontSizeMultiplier) {
			// The properties below read data, so it must be assigned before they are set.
			this.data = 0;
			this.ForeColor = foreColor;
			this.OutlineColor = Color.Empty;
			this.BackColor = Color.Empty;
			this.Layer = layer;
			this.FontSizeMultiplier = fontSizeMultiplier;			
		}

		/// <summary>
		/// Multiply the standard font size with this to get custom size
		/// </summary>
		public float FontSizeMultiplier {
			get {
				// Codes from 100 up mean shrinking, so code 103 reads as 1 - 3 * 0.05 = 0.85.
				if (FontSizeMultiplierInternal >= 100)
				{
					return 1 + (((float)100 - FontSizeMultiplierInternal) * 0.05f);
				}
				else
				{
					return 1 + ((float)FontSizeMultiplierInternal * 0.05f);
				}
			}
			set {
				if (value == 1)
					FontSizeMultiplierInternal = 0;
				else if (value > 1) {
					// Steps are 0.05 and the rounded percentage is truncated by integer division,
					// so 1.5 gives 50 / 5 = 10 and reads back as 1.5, while 1.07 gives 7 / 5 = 1
					// and reads back as 1.05.
					int ret = (int)Math.Round((value - 1) * 100) / 5;
					FontSizeMultiplierInternal = (byte)ret;
					
				} else if (value >= 0.5) {
					// Values below 0.5 match no branch and leave the stored code unchanged. For
					// example, 0.85 gives 15 / 5 = 3 and is stored as 103.
					int ret = (int)Math.Round((1 - value) * 100) / 5;
					FontSizeMultiplierInternal = (byte)(ret + 100);
				}
			}
		}
		
		/// <summary>
		/// Use a bold typeface.
		/// </summary>
		public bool Bold {
			get {
				return (data & 0x10000) == 0x10000;
			}
			set {
				data = (data & 0xfffeffff) | (uint)(value ? 0x10000 : 0);
			}
		}
		
		/// <summary>
		/// Use an italic typeface.
		/// </summary>
		public bool Italic {
			get {
				return (data & 0x20000) == 0x20000;
			}
			set {
				data = (data & 0xfffdffff) | (uint)(value ? 0x20000 : 0);
			}
		}
		
		/// <summary>
		/// Internal storage of font size modifier. This can range from
		/// 0 to 99 for larger fonts (representing 1->5.95 multiplier)
		/// and 100 to 199 for sub-font-sizes through to 0.5
		/// </summary>
		private byte FontSizeMultiplierInternal {
			get {
				return (byte)(data & 0xff);
			}
			set {
				data = (data & 0xffffff00) | (uint)value;
			}
		}

		/// <summary>
		/// The priority layer of this label. 
		/// </summary>
		public byte Layer {
			get {
				return (byte)((data >> 8) & 0xff);
			}
			set {
				data = (data & 0xffff00ff) | (((uint)value) << 8);
			}
		}
		
		/// <summary>
		/// Determines if this style is empty.
		/// </summary>
		public bool IsEmpty {
			get {
				// Only ForeColor decides emptiness; the packed data is ignored.
				return ForeColor.IsEmpty;
			}
		}
	}
}
