/*
 * A distance stepper in whole metres, bound to a property and limited to 0 to 100000.
 */
using System;

using Android.Graphics;
using Android.Content;
using Android.App;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.UI
{
	#region Classes

	class HorizontalSmallDistanceStepper : TableViewBoundStepperItem
	{
		public HorizontalSmallDistanceStepper( string text, double increment, object classInstance, string propertyName ) : 
			base( text, 0.0, 100000.0, increment, classInstance, propertyName )
		{
		}

		protected override string FormatEditorValue( double editorValue )
		{
			// Convert.ToInt32 rounds half to even, so 12.5 shows "12 m" and 13.5 shows "14 m".
			return Convert.ToInt32( editorValue ).ToString( System.Globalization.CultureInfo.CurrentCulture ) + " m";
		}
	}

	#endregion
}
