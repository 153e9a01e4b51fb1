using System;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Raised before the overlays are drawn: a handler may supply the fonts and a state object that
	/// every overlay receives in its render.
	/// </summary>
	internal class BeforeOverlayRenderEventArgs : EventArgs
	{
		public FontCache MapFonts { get; set; }

		public object State { get; set; }
	}
}
