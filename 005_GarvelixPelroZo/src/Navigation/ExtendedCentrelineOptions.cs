using Garvelix.Aviation.Managers;
using System;

namespace Garvelix.PelroZo.Navigation
{
	#region ExtendedCentrelineOptions class

	/// <summary>
	/// Contains variables serving as settings as to how the centreline guard should
	/// work.
	/// </summary>
	public class ExtendedCentrelineOptions : BufferedOptions
	{
		#region Fields

		private bool enableExtendedCentrelines = true;
		private double glideslope = 4.0;
		private double approachToolsDistance = 20;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating when the runway extended ground track
		/// features should activate automatically, based on how close the aircraft
		/// is to the planned destination, in nautical miles. Default = 20.
		/// </summary>
		public double ApproachToolsDistance
		{
			get { return this.approachToolsDistance; }
			set 
			{
				// The value is clamped to the 5 to 40 nautical mile range, so out-of-range input
				// never throws. A change notification is sent only when the stored value actually
				// changes.
				value = Math.Max(value, 5);
				value = Math.Min(value, 40);

				if (value != this.approachToolsDistance)
				{
					this.approachToolsDistance = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates whether to extend the runway centerlines
		/// authomatically on the navigation display.
		/// </summary>
		public bool EnableExtendedCentrelines
		{
			get { return this.enableExtendedCentrelines; }
			set
			{
				if (value != this.enableExtendedCentrelines)
				{
					this.enableExtendedCentrelines = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates the glideslope to be drawn by the
		/// interception centreline, in degrees.
		/// </summary>
		public double Glideslope
		{
			get { return this.glideslope; }
			set
			{
				// A sensible range is 2.5 to 6 degrees.
				value = Math.Min(value, 6.0);
				value = Math.Max(value, 2.5);

				if (value != this.glideslope)
				{
					this.glideslope = value;
					NotifyPropertyChanged();
				}
			}
		}
		#endregion
	}
	#endregion
}
