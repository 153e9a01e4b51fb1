using System;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// What the moving map shows over the chart. Setting a different annotation raises
	/// OptionsChanged, on which the map controller swaps its weather overlays.
	/// </summary>
	internal class MapOptions
	{
		MapAnnotationType mapAnnotation = MapAnnotationType.None;

		public event EventHandler OptionsChanged;

		public MapAnnotationType MapAnnotation
		{
			get { return mapAnnotation; }
			set
			{
				if (value != mapAnnotation)
				{
					mapAnnotation = value;
					if (OptionsChanged != null)
						OptionsChanged(this, EventArgs.Empty);
				}
			}
		}
	}
}
