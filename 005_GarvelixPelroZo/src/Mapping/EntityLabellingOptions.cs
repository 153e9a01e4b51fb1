using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Options controlling the labelling of chart entities.
	/// </summary>
	public class EntityLabellingOptions : BufferedOptions
	{
		private AirfieldLabellingType airfieldLabelling;

		#region Public Properties

		/// <summary>
		/// Gets or sets a value that controls the condition under which airfield names are drawn in the chart view.
		/// </summary>
		public AirfieldLabellingType AirfieldLabelling
		{
			get
			{
				return airfieldLabelling;
			}
			set
			{
				// Notifies only on a real change, so setting the same value raises nothing.
				if (value != airfieldLabelling)
				{
					airfieldLabelling = value;
					NotifyPropertyChanged();
				}
			}
		}
		#endregion
	}
}
