using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// A multi-line text cell for flight plan fields: what is typed is made AFTN-friendly before
	/// it is written to the bound property.
	/// </summary>
	internal class AftnTextViewItem : TableViewBoundTextViewItem
	{
		public AftnTextViewItem(float height, object classInstance, string propertyName)
			: base(height, classInstance, propertyName)
		{
		}

		protected override void PushEditorValue(string value)
		{
			base.PushEditorValue(FlightPlan.MakeAftnFriendly(value));
		}
	}
}
