/*
 * Event data carrying a single settable FontCache reference to whichever handlers receive it.
 */
using System;

namespace Garvelix.PelroZo.Mapping
{
	internal class MapFontsEventArgs : EventArgs
	{
		
		private FontCache mapFonts;

		
		public FontCache MapFonts
		{
			
			get
			{
				return this.mapFonts;
			}
			
			set
			{
				this.mapFonts = value;
			}
		}
	}
}
