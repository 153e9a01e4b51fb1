/*
 * Behaves like TableViewBoundSwitchItem; its constructor and OnWillAppear only pass through to the
 * base class.
 */
using Android.Graphics;

namespace Garvelix.PelroZo.UI
{
	class LongTextBoundSwitchItem : TableViewBoundSwitchItem
	{
		public LongTextBoundSwitchItem(string text, object classInstance, string propertyName)
			: base(text, classInstance, propertyName)
		{
		}
	 
		protected internal override void OnWillAppear()
		{
			base.OnWillAppear();
		}
	}
}
