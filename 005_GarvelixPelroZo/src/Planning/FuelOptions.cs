/*
 * Holds five fuel prices as options, each with a default value, and every setter filters input the
 * same way before storing it. A setter ignores NaN or infinite values and clamps the rest into
 * 0.01 to 100. It stores the result and calls NotifyPropertyChanged only when that result differs
 * from the current price.
 */
using System;
using System.Linq;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Planning
{
	public class FuelOptions : BufferedOptions
	{
		public FuelOptions()
		{
		}

		double avGasPrice = 1.9;
		public double AvGasPrice
		{
			get { return avGasPrice; }
			set
			{
				// Rejected outright because Math.Max passes NaN through unchanged, and infinity
				// would otherwise be stored as one of the bounds.
				if (double.IsNaN(value) || double.IsInfinity(value))
					return;

				// Example: 0 or -5 stores 0.01 and 250 stores 100, so a zero or negative price
				// never reaches the field.
				value = Math.Max(value, 0.01);
				value = Math.Min(value, 100d);

				// The comparison runs after clamping, so setting 150 while the price is already
				// 100 raises no notification.
				if (value != avGasPrice)
				{
					avGasPrice = value;
					NotifyPropertyChanged();
				}
			}
		}

		double mogasPrice = 1.5;
		public double MogasPrice
		{
			get { return mogasPrice; }
			set
			{
				if (double.IsNaN(value) || double.IsInfinity(value))
					return;

				value = Math.Max(value, 0.01);
				value = Math.Min(value, 100d);

				if (value != mogasPrice)
				{
					mogasPrice = value;
					NotifyPropertyChanged();
				}
			}
		}

		double jetAPrice = 1.1;
		public double JetAPrice
		{
			get { return jetAPrice; }
			set
			{
				if (double.IsNaN(value) || double.IsInfinity(value))
					return;

				value = Math.Max(value, 0.01);
				value = Math.Min(value, 100d);

				if (value != jetAPrice)
				{
					jetAPrice = value;
					NotifyPropertyChanged();
				}
			}
		}

		double ul91price = 1.9;
		public double UL91Price
		{
			get { return ul91price; }
			set
			{
				if (double.IsNaN(value) || double.IsInfinity(value))
					return;

				value = Math.Max(value, 0.01);
				value = Math.Min(value, 100d);

				if (value != ul91price)
				{
					ul91price = value;
					NotifyPropertyChanged();
				}
			}
		}

		double dieselPrice = 1.2;
		public double DieselPrice
		{
			get { return dieselPrice; }
			set
			{
				if (double.IsNaN(value) || double.IsInfinity(value))
					return;

				value = Math.Max(value, 0.01);
				value = Math.Min(value, 100d);

				if (value != dieselPrice)
				{
					dieselPrice = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
