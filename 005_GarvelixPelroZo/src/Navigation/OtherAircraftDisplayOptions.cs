/*
 * Holds the user's choices for drawing other traffic: whether callsigns and bearingless targets
 * are shown, and how far above or below own altitude traffic may be before it is hidden. Each
 * setter raises NotifyPropertyChanged only when the stored value actually changes, so writing the
 * same value again raises nothing.
 */
using System;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
	public class OtherAircraftDisplayOptions : BufferedOptions
	{
		private bool showBearinglessTargets;
		
		private int showWithinVertically = 5000;
		private bool showCallsigns;
		
		public OtherAircraftDisplayOptions() : base ()
		{
			
		}

		public bool ShowCallsigns
		{
			get
			{
				return this.showCallsigns;
			}
			set
			{
				if (value != this.showCallsigns)
				{
					this.showCallsigns = value;
					base.NotifyPropertyChanged();
				}
			}
		}
		
		public int ShowWithinVertically
		{
			get
			{
				return showWithinVertically;
			}
			set
			{
				// Clamp originally set value in case .SDG file is bad.
				value = Math.Max (value, 1000);
				// For example, 500 is raised to 1000 and 250000 is lowered to 100000 before the
				// comparison.
				value = Math.Min (value, 100000);
				
				if (value != showWithinVertically)
				{
					showWithinVertically = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool ShowBearinglessTargets
		{
			get
			{
				return showBearinglessTargets;
			}
			set
			{
				if (value != showBearinglessTargets)
				{
					showBearinglessTargets = value;
					this.NotifyPropertyChanged();
				}
			}
		}
	}
}
