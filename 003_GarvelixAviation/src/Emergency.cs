using System;
using System.Globalization;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Describes information about dinghies carried on board.
	/// </summary>
	public class Dinghies
	{
		private bool cover;
		internal FlightPlan flightPlan;
		private int number = 0;
		private int capacity = 0;
		private string colour = string.Empty;

		/// <summary>
		/// The owning flight plan is required: every setter below raises its change event, so a
		/// null plan makes the first assignment throw.
		/// </summary>
		internal Dinghies(FlightPlan flightplan)
		{
			flightPlan = flightplan;
		}

		/// <summary>
		/// Gets or sets the number of dinghies carried on board.
		/// </summary>
		public int Number
		{
			get { return number; }
			set
			{
				// Out-of-range values are clamped rather than rejected, so -5 is stored as 0 and
				// 150 as 99.
				value = Math.Max(value, 0);
				value = Math.Min(value, 99);
				number = value;
				// The change event is raised even when the clamped value equals the stored one.
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the number of persons on board each dinghy.
		/// </summary>
		public int Capacity
		{
			get { return capacity; }
			set
			{
				// Clamped to 0..999, so a capacity of 1200 is stored as 999.
				value = Math.Max(value, 0);
				value = Math.Min(value, 999);
				capacity = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the dinghies are covered.
		/// </summary>
		public bool Cover
		{
			get { return cover; }
			set
			{
				cover = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the colour of the dinghies.
		/// </summary>
		public string Colour
		{
			get { return colour; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// The length is checked before upper-casing, so it is the length as given that
				// counts.
				if (value.Length > 20)
					throw new ArgumentException("Colour of dinghies must be twenty characters or fewer.");
				// Only the CR LF pair is rejected; a lone CR or LF passes this check.
				if (value.IndexOf("\r\n") != -1)
					throw new ArgumentException("Colour of dinghies cannot contain newlines.");
				// Stored upper-case with the invariant culture, so the result does not depend on
				// the user's locale.
				colour = value.ToUpper(CultureInfo.InvariantCulture);
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Describes the presence of life jackets carried on board.
	/// </summary>
	public class LifeJackets
	{
		private bool general;
		private bool light;
		private bool fluorescent;
		private bool uhf;
		private bool vhf;
		internal FlightPlan flightPlan;

		internal LifeJackets(FlightPlan flightplan)
		{
			flightPlan = flightplan;
		}

		/// <summary>
		/// Gets a value indicating whether or not any life jackets are on board.
		/// </summary>
		/// <returns><c>true</c> if life jackets are on board.</returns>
		public bool AreSpecified()
		{
			// Only life jacket flags are checked here; the dinghy, survival kit and radio settings
			// do not count.
			return
				General ||
				Light ||
				Fluorescent ||
				Uhf ||
				Vhf;
		}

		/// <summary>
		/// Gets or sets a value indicating whether there are any general life jackets on
		/// board.
		/// </summary>
		public bool General
		{
			get { return general; }
			set
			{
				general = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether there are any flashing (light
		/// emitting) life jackets life jackets on board.
		/// </summary>
		public bool Light
		{
			get { return light; }
			set
			{
				light = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether there are any fluorescent life jackets
		/// on board.
		/// </summary>
		public bool Fluorescent
		{
			get { return fluorescent; }
			set
			{
				fluorescent = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether there are any UHF facilities on board
		/// life jackets.
		/// </summary>
		public bool Uhf
		{
			get { return uhf; }
			set
			{
				uhf = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether there are any VHF facilities on board
		/// life jackets.
		/// </summary>
		public bool Vhf
		{
			get { return vhf; }
			set
			{
				vhf = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Describes the presence of survival kits carried on board.
	/// </summary>
	public class SurvivalEquipment
	{
		private bool polar;
		private bool desert;
		private bool maritime;
		private bool jungle;
		internal FlightPlan flightPlan;

		internal SurvivalEquipment(FlightPlan flightplan)
		{
			flightPlan = flightplan;
		}

		/// <summary>
		/// Gets or sets a value indicating whether a polar survival kit is on board.
		/// </summary>
		public bool Polar
		{
			get { return polar; }
			set
			{
				polar = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a desert survival kit is on board.
		/// </summary>
		public bool Desert
		{
			get { return desert; }
			set
			{
				desert = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a maritime survival kit is on board.
		/// </summary>
		public bool Maritime
		{
			get { return maritime; }
			set
			{
				maritime = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a jungle survival kit is on board.
		/// </summary>
		public bool Jungle
		{
			get { return jungle; }
			set
			{
				jungle = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Describes the emergency radio equipment carried on board.
	/// </summary>
	public class EmergencyRadio
	{
		private bool uhf;
		private bool vhf;
		private bool elba;
		internal FlightPlan flightPlan;

		internal EmergencyRadio(FlightPlan flightplan)
		{
			flightPlan = flightplan;
		}

		/// <summary>
		/// Gets or sets a value indicating whether an emergency UHF radio is on board.
		/// </summary>
		public bool Uhf
		{
			get { return uhf; }
			set
			{
				uhf = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether an emergency VHF radio is on board.
		/// </summary>
		public bool Vhf
		{
			get { return vhf; }
			set
			{
				vhf = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether an emergency Emergency Locator
		/// Beacon Aircraft is on board.
		/// </summary>
		public bool Elba
		{
			get { return elba; }
			set
			{
				elba = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}
	}
}
