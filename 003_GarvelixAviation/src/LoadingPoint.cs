using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Capacity and the user value share the same unit, volume or weight, as set by the aircraft's
	/// FuelMeasurementType.
	/// </summary>
	public class FuelLoadingPoint : LoadingPointBase
	{
		private double capacity;
		private double unusable;

		public FuelLoadingPoint(string name, double leverArmLon, double leverArmLat, double defaultValue, double capacity, double unusable = 0)
			: base(name, leverArmLon, leverArmLat, defaultValue)
		{
			this.capacity = capacity;
			this.unusable = unusable;
		}

		public double Capacity
		{
			get { return capacity; }
			set
			{
				if (value != capacity)
				{
					capacity = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// The part of the capacity that cannot be used, in the same units.
		/// </summary>
		public double Unusable
		{
			get { return unusable; }
			set
			{
				if (value != unusable)
				{
					unusable = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets the weight of the loading point given a user value.
		/// </summary>
		public override double GetWeight(double userValue)
		{
			// With no owning aircraft, the value is taken as a weight.
			if (Aircraft == null)
				return userValue;

			double result;
			// Throws NotSupportedException for fuel types that GetFuelWeight does not list.
			if (Aircraft.FuelMeasurementType == FuelMeasurementType.Volume)
				result = WeightBalanceFuel.GetFuelWeight(userValue, Aircraft.FuelType);
			else
				result = userValue;

			return result;
		}

		///<summary>
		/// Clone the loading point.
		/// </summary>
		public override LoadingPointBase Clone()
		{
			return new FuelLoadingPoint(Name, LeverArmLon, LeverArmLat, DefaultValue, Capacity, Unusable);
		}


	}
	public class WeightLoadingPoint : LoadingPointBase
	{
		public WeightLoadingPoint(string name, double leverArmLon, double leverArmLat, double defaultValue)
			: base(name, leverArmLon, leverArmLat, defaultValue)
		{
		}

		public override double GetWeight(double userValue)
		{
			return userValue;
		}

		///<summary>
		/// Clone the loading point.
		/// </summary>
		public override LoadingPointBase Clone()
		{
			return new WeightLoadingPoint(Name, LeverArmLon, LeverArmLat, DefaultValue);
		}
	}
	public abstract class LoadingPointBase
	{
		private Aircraft aircraft;
		private string name;
		private double leverArmLon;
		private double leverArmLat;
		private double defaultValue;

		/// <summary>
		/// Gets the weight of the loading point given a user value.
		/// </summary>
		public abstract double GetWeight(double userValue);

		///<summary>
		/// Clone the loading point.
		/// </summary>
		public abstract LoadingPointBase Clone();

		public LoadingPointBase(string name, double leverArmLon, double leverArmLat, double defaultValue)
		{
			this.name = name;
			this.leverArmLon = leverArmLon;
			this.leverArmLat = leverArmLat;
			this.defaultValue = defaultValue;
		}

		/// <summary>
		/// Gets the <see cref="Aircraft"/> object that this loading point belongs to.
		/// </summary>
		public Aircraft Aircraft
		{
			get { return aircraft; }
			internal set { aircraft = value; }
		}

		/// <summary>
		/// Setters call this only when the value actually changes.
		/// </summary>
		protected void NotifyPropertyChanged()
		{
			if (Aircraft != null)
				Aircraft.NotifySubPropertyChanged();
		}

		public string Name
		{
			get { return name; }
			set
			{
				if (value != name)
				{
					name = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double LeverArmLon
		{
			get { return leverArmLon; }
			set
			{
				if (value != leverArmLon)
				{
					leverArmLon = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double LeverArmLat
		{
			get { return leverArmLat; }
			set
			{
				if (value != leverArmLat)
				{
					leverArmLat = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double DefaultValue
		{
			get { return defaultValue; }
			set
			{
				// Negative defaults are stored as zero.
				value = Math.Max(value, 0.0);
				if (value != defaultValue)
				{
					defaultValue = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
