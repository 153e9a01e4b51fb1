/*
 * Holds planning preferences as options whose setters store a new value and call
 * NotifyPropertyChanged only when it differs from the current one. Only the map scale is
 * range-checked.
 */
using System;
using System.Linq;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Planning
{
	public class PlanningOptions : BufferedOptions
	{
		public PlanningOptions()
		{
		}

		bool ifr;
		public bool Ifr
		{
			get { return ifr; }
			set
			{
				if (value != ifr)
				{
					ifr = value;
					NotifyPropertyChanged();
				}
			}
		}

		double preferredMapScale = 500000;
		public double PreferredMapScale
		{
			get { return preferredMapScale; }
			set
			{
				// Clamps into 50000 to 2000000: 10000 stores 50000 and 3000000 stores 2000000.
				value = Math.Max(value, 50000);
				value = Math.Min(value, 2000000);

				if (value != preferredMapScale)
				{
					preferredMapScale = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Starts as EarthPosition.Unknown until a home position is set; the != test relies on
		/// EarthPosition's own equality operator.
		/// </summary>
		EarthPosition homeAirfieldPosition = EarthPosition.Unknown;
		public EarthPosition HomeAirfieldPosition
		{
			get { return homeAirfieldPosition; }
			set
			{
				if (value != homeAirfieldPosition)
				{
					homeAirfieldPosition = value;
					NotifyPropertyChanged();
				}
			}
		}

		bool autoSaveToCloud = true;
		public bool AutoSaveToCloud
		{
			get { return autoSaveToCloud; }
			set
			{
				if (value != autoSaveToCloud)
				{
					autoSaveToCloud = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
