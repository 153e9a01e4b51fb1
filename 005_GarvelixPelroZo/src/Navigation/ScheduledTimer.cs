/*
 * Holds a repeating notice's text, interval in minutes and display style, plus a counter of
 * elapsed minutes. A caller zeroes the counter, bumps it once per minute with IncrementCounter,
 * and gets true only on the tick where it reaches Duration. Until it is reset, later increments
 * return false while Due stays true.
 */
using System;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
	internal class ScheduledTimer
	{
		public ScheduledTimer(string text, int durationMinutes, ScheduledTimerDisplayType displayType)
		{
			this.text = text;
			this.durationMinutes = durationMinutes;
			this.displayType = displayType;
		}

		public void ResetCounter()
		{
			this.counter = 0;
		}

		public bool IncrementCounter()
		{
			this.counter++;
			return this.counter == this.Duration;
		}

		public bool Due()
		{
			return this.counter >= this.Duration;
		}

		public string Text 
		{
			get { return this.text; } 
			set 
			{ 
				if (value == null)
					throw new ArgumentNullException();
				if (value.Length == 0)
					throw new ArgumentException();
				this.text = value; 
			} 
		}

		public int Duration 
		{
			get { return this.durationMinutes; }
			set 
			{
				// Values below 1 become 1, so setting 0 or -5 stores 1.
				value = Math.Max(value, 1);

				if (value != this.durationMinutes)
				{
					this.durationMinutes = value;
				}
			}
		}

		public ScheduledTimerDisplayType DisplayType 
		{
			get { return this.displayType; }
			set 
			{ 
				this.displayType = value; 
			}
		}

		string text;
		int durationMinutes;
		ScheduledTimerDisplayType displayType;
		int counter;
	}

}
