using System;
using System.Collections.Generic;

using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Provides centralised services for computing and storing navigation information.
	/// </summary>
	internal class NavigationData
	{
		private bool navigating;

		private PositionDataSource positionSource;
		private Dictionary<double, PositionDataMonitor> positionMonitors;

		private FloatDataSource speedSource;
		private FloatDataSource trackSource;
		private FloatDataSource altitudeSource;
		private FloatDataSource verticalSpeedSource;
		private FloatDataSource verticalAccuracySource;
		private FloatDataSource horizontalAccuracySource;

		private Dictionary<float, FloatDataMonitor> speedMonitors;
		private Dictionary<float, FloatDataMonitor> trackMonitors;
		private Dictionary<float, FloatDataMonitor> altitudeMonitors;
		private Dictionary<float, FloatDataMonitor> verticalSpeedMonitors;
		private Dictionary<float, FloatDataMonitor> verticalAccuracyMonitors;
		private Dictionary<float, FloatDataMonitor> horizontalAccuracyMonitors;

		private IndependentTimer derivativeTimer;
		private GpsFixState gpsFixState;

		/// <summary>
		/// Occurs when the GPS fix state changes.
		/// </summary>
		public event EventHandler GpsFixStateChanged;

		/// <summary>
		/// Occurs when the navigating state changes.
		/// </summary>
		public event EventHandler NavigatingChanged;

		/// <summary>
		/// Initialises a new instance of the Garvelix.SkyDemon.Navigation.NavigationData class.
		/// </summary>
		public NavigationData()
		{
			// Holds 50 one-second samples, about 50 seconds of altitude history, as a circular
			// buffer indexed by altitudeIndex.
			altitudeReadings = new DataReading[50];

			derivativeTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000));
			derivativeTimer.Tick += OnDerivativeTimerTick;
			// The timer starts at once and runs whether or not navigation is active, so vertical
			// speed is derived every second.
			derivativeTimer.Start();

			positionSource = new PositionDataSource();
			positionMonitors = new Dictionary<double, PositionDataMonitor>();
			speedSource = new FloatDataSource();
			speedMonitors = new Dictionary<float, FloatDataMonitor>();
			trackSource = new FloatDataSource();
			trackMonitors = new Dictionary<float, FloatDataMonitor>();
			altitudeSource = new FloatDataSource();
			altitudeMonitors = new Dictionary<float, FloatDataMonitor>();
			verticalSpeedSource = new FloatDataSource();
			verticalSpeedMonitors = new Dictionary<float, FloatDataMonitor>();
			verticalAccuracySource = new FloatDataSource();
			verticalAccuracyMonitors = new Dictionary<float, FloatDataMonitor>();
			horizontalAccuracySource = new FloatDataSource();
			horizontalAccuracyMonitors = new Dictionary<float, FloatDataMonitor>();
		}

		/// <summary>
		/// Creates a useful navigation data object for debugging purposes/
		/// </summary>
		/// <returns>A navigation data object.</returns>
		public static NavigationData CreateTest()
		{
			return new NavigationData()
			{
				Position = EarthPosition.Parse("N820000.00 E0130000.00"),
				Track = 5377f,
				Speed = 3337.581f,
				Altitude = 3000f
			};
		}

		protected virtual void OnNavigatingChanged(EventArgs e)
		{
			if (NavigatingChanged != null)
				NavigatingChanged(this, e);
		}

		/// <summary>
		/// Gets or sets a value indicating whether navigation data is being updated.
		/// </summary>
		public bool Navigating
		{
			get { return navigating; }
			set
			{
				if (value != navigating)
				{
					navigating = value;
					// Altitude history is cleared whenever navigation starts or stops, so climb
					// rate is never derived from data across a gap.
					ResetAltitudeReadings();
					OnNavigatingChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Empties the altitude readings.
		/// </summary>
		public void ResetAltitudeReadings()
		{
			altitudeReadings = new DataReading[50];
		}

		/// <summary>
		/// Gets a value indicating whether all the data necessary for navigation is valid.
		/// </summary>
		public bool AllValid
		{
			// Position and all four float values must be known. Each float source starts as NaN,
			// and Position starts Unknown.
			get { return Position != EarthPosition.Unknown && !float.IsNaN(Speed) && !float.IsNaN(Track) && !float.IsNaN(Altitude) && !float.IsNaN(VerticalSpeed); }
		}

		/// <summary>
		/// Retrieves a position data source.
		/// </summary>
		public PositionDataSource PositionSource
		{
			get { return positionSource; }
		}


		/// <summary>
		/// Retrieves a position data monitor.
		/// </summary>
		/// <param name="threshold">The distance change that will cause a value update.</param>
		public PositionDataMonitor GetPositionMonitor(double threshold)
		{
			PositionDataMonitor existingMonitor;

			// Monitors are cached per threshold, so callers asking for the same threshold share
			// one instance and one event.
			if (!positionMonitors.TryGetValue(threshold, out existingMonitor))
			{
				existingMonitor = new PositionDataMonitor(positionSource, threshold);
				positionMonitors[threshold] = existingMonitor;
			}

			return existingMonitor;
		}

		/// <summary>
		/// Retrieves a vertical accuracy monitor.
		/// </summary>
		/// <param name="threshold">The feet change that will cause a value update.</param>
		public FloatDataMonitor GetVerticalAccuracyMonitor(float threshold)
		{
			FloatDataMonitor existingMonitor;

			if (!verticalAccuracyMonitors.TryGetValue(threshold, out existingMonitor))
			{
				existingMonitor = new FloatDataMonitor(verticalAccuracySource, threshold);
				verticalAccuracyMonitors[threshold] = existingMonitor;
			}

			return existingMonitor;
		}

		/// <summary>
		/// Retrieves a horizontal accuracy monitor.
		/// </summary>
		/// <param name="threshold">The metrage change that will cause a value update.</param>
		public FloatDataMonitor GetHorizontalAccuracyMonitor(float threshold)
		{
			FloatDataMonitor existingMonitor;

			if (!horizontalAccuracyMonitors.TryGetValue(threshold, out existingMonitor))
			{
				existingMonitor = new FloatDataMonitor(horizontalAccuracySource, threshold);
				horizontalAccuracyMonitors[threshold] = existingMonitor;
			}

			return existingMonitor;
		}

		/// <summary>
		/// Retrieves a speed monitor.
		/// </summary>
		/// <param name="threshold">The speed change that will cause a value update.</param>
		public FloatDataMonitor GetSpeedMonitor(float threshold)
		{
			FloatDataMonitor existingMonitor;

			if (!speedMonitors.TryGetValue(threshold, out existingMonitor))
			{
				existingMonitor = new FloatDataMonitor(speedSource, threshold);
				speedMonitors[threshold] = existingMonitor;
			}

			return existingMonitor;
		}

		/// <summary>
		/// Retrieves a track monitor.
		/// </summary>
		/// <param name="threshold">The track change that will cause a value update.</param>
		public FloatDataMonitor GetTrackMonitor(float threshold)
		{
			FloatDataMonitor existingMonitor;

			if (!trackMonitors.TryGetValue(threshold, out existingMonitor))
			{
				existingMonitor = new FloatDataMonitor(trackSource, threshold);
				trackMonitors[threshold] = existingMonitor;
			}

			return existingMonitor;
		}

		/// <summary>
		/// Retrieves an altitude monitor.
		/// </summary>
		/// <param name="threshold">The altitude change that will cause a value update.</param>
		public FloatDataMonitor GetAltitudeMonitor(float threshold)
		{
			FloatDataMonitor existingMonitor;

			if (!altitudeMonitors.TryGetValue(threshold, out existingMonitor))
			{
				existingMonitor = new FloatDataMonitor(altitudeSource, threshold);
				altitudeMonitors[threshold] = existingMonitor;
			}

			return existingMonitor;
		}

		/// <summary>
		/// Retrieves a vertical speed monitor.
		/// </summary>
		/// <param name="threshold">The vertical speed change that will cause a value update.</param>
		public FloatDataMonitor GetVerticalSpeedMonitor(float threshold)
		{
			FloatDataMonitor existingMonitor;

			if (!verticalSpeedMonitors.TryGetValue(threshold, out existingMonitor))
			{
				existingMonitor = new FloatDataMonitor(verticalSpeedSource, threshold);
				verticalSpeedMonitors[threshold] = existingMonitor;
			}

			return existingMonitor;
		}

		private void OnDerivativeTimerTick(object sender, EventArgs e)
		{
			TakeAltitudeReading();
			ProcessVerticalSpeed();
		}

		private void TakeAltitudeReading()
		{
			// The index moves forward before writing, so altitudeIndex always points at the newest
			// reading. Slot 0 is written first only after a wrap.
			altitudeIndex++;
			if (altitudeIndex == altitudeReadings.Length)
				altitudeIndex = 0;

			// Environment.TickCount is in milliseconds and wraps around after roughly 24.9 days of
			// uptime.
			altitudeReadings[altitudeIndex] = new DataReading(Altitude, Environment.TickCount);
		}



		/// <summary>
		/// The reading closest to n seconds ago.
		/// </summary>
		/// <param name="secondsAgo">The number of seconds ago to test.</param>
		private float GetHistoricalAltitude(int secondsAgo)
		{
			// Find the best value to return.
			double bestDistance = double.MaxValue;
			// Empty slots and slots with zero or NaN altitude are skipped. An altitude of exactly
			// 0 is therefore treated as no reading.
			DataReading best = altitudeReadings[0];

			// Test each value in the array for the one closest to the requested time.
			foreach (DataReading reading in altitudeReadings)
			{
				if (float.IsNaN(reading.Reading) || reading.Reading == 0)
					continue;

				// Integer division truncates the age to whole seconds. For example, 14,900 ms
				// gives 14.
				double readingSecondsAgo = (Environment.TickCount - reading.Time) / 1000;
				if (Math.Abs(readingSecondsAgo - secondsAgo) < bestDistance)
				{
					bestDistance = Math.Abs(readingSecondsAgo - secondsAgo);
					best = reading;
				}
			}

			// Verify that the reading is close enough to the requested time.
			if (bestDistance < 2)
				return (float)best.Reading;
			else
				return float.NaN;
		}

		/// <summary>
		/// Gets the average altitude between the specified times.
		/// </summary>
		/// <param name="minimumSecondsAgo">The minimum time in seconds ago.</param>
		/// <param name="maximumSecondsAgo">The maximum time in seconds ago.</param>
		private float GetAverageAltitudeBetween(int minimumSecondsAgo, int maximumSecondsAgo)
		{
			float acc = 0f;
			int n = 0;

			// The scan starts one slot before the newest and goes backwards, stopping on reaching
			// the newest. The newest reading itself is never included.
			int index = altitudeIndex == 0 ? altitudeReadings.Length - 1 : altitudeIndex - 1;
			while (index != altitudeIndex)
			{
				if (!float.IsNaN(altitudeReadings[index].Reading) && altitudeReadings[index].Reading != 0)
				{
					double readingAge = (Environment.TickCount - altitudeReadings[index].Time) / 1000;
					if (readingAge >= minimumSecondsAgo && readingAge <= maximumSecondsAgo)
					{
						acc += altitudeReadings[index].Reading;
						n++;
					}
				}

				index = index == 0 ? altitudeReadings.Length - 1 : index - 1;
			}

			// NaN when no reading falls in the window, for example in the first 20 seconds after a
			// reset.
			return n == 0 ? float.NaN : (acc / n);
		}


		/// <summary>
		/// Updates the value of VerticalSpeed from derivation of altitude.
		/// </summary>
		private void ProcessVerticalSpeed()
		{
			if (float.IsNaN(Altitude))
			{
				VerticalSpeed = float.NaN;
			    return;
			}

            // Each band pairs a feet tolerance with a look-back of half as many seconds: 30 ft
            // over 15 s, 20 over 10, 10 over 5, 5 over 2. If any pair holds, vertical speed is
            // zero, which filters out noise in level flight.
            foreach (int band in new int[] { 30, 20, 10, 5 })
			{
				float historical = GetHistoricalAltitude(band / 2);
				if (!float.IsNaN(historical) && Math.Abs(historical - Altitude) <= band)
				{
					VerticalSpeed = 0;
				    return;
				}
			}

			// Compare the altitude to the historical value.
			float older = GetAverageAltitudeBetween(20, 30);
			float newer = GetAverageAltitudeBetween(00, 10);

			if (!float.IsNaN(older) && !float.IsNaN(newer) && !float.IsInfinity(older) && !float.IsInfinity(newer))
			{
				// The two window averages are centred about 20 seconds apart (25 s and 5 s ago),
				// so a difference times 3 gives a change per minute. For example, a 200 ft rise
				// gives 600 per minute.
				float derivative = (newer - older) * 3;
				// The result is clamped to plus or minus 10,000 to limit spikes from bad samples.
				derivative = Math.Min(derivative, 10000);
				derivative = Math.Max(derivative, -10000);

				VerticalSpeed = derivative;
			}
			else
			{
				// Not enough history is reported as zero, not NaN, so AllValid can still be true
				// early on.
				VerticalSpeed = 0;
			}
		}


		protected virtual void OnGpsFixStateChanged(EventArgs e)
		{
			if (GpsFixStateChanged != null)
				GpsFixStateChanged(this, e);
		}

		/// <summary>
		/// Gets or sets the current fix state.
		/// </summary>
		public GpsFixState GpsFixState
		{
			get { return gpsFixState; }
			set
			{
				if (value != gpsFixState)
				{
					gpsFixState = value;
					OnGpsFixStateChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the current position.
		/// </summary>
		public EarthPosition Position
		{
			get { return positionSource.Position; }
			set
			{
				// Validate the point to ensure it's not been corrupted.
				if (value == EarthPosition.Unknown || EarthPosition.IsValid(value))
					positionSource.FeedData(value);
			}
		}

		/// <summary>
		/// Gets or sets the vertical accuracy in feet.
		/// </summary>
		public float VerticalAccuracyFeet
		{
			get { return verticalAccuracySource.Value; }
			set { verticalAccuracySource.FeedData(value); }
		}

		/// <summary>
		/// Gets or sets the horizontal metrage accuracy.
		/// </summary>
		public float HorizontalAccuracyMetres
		{
			get { return horizontalAccuracySource.Value; }
			set { horizontalAccuracySource.FeedData(value); }
		}

		/// <summary>
		/// Gets or sets the current track.
		/// </summary>
		public float Track
		{
			get { return trackSource.Value; }
			set { trackSource.FeedData(value); }
		}

		/// <summary>
		/// Gets or sets the current altitude.
		/// </summary>
		public float Altitude
		{
			get { return altitudeSource.Value; }
			set { altitudeSource.FeedData(value); }
		}

		/// <summary>
		/// Gets or sets the current speed.
		/// </summary>
		public float Speed
		{
			get { return speedSource.Value; }
			// Negative speeds are clamped to zero. NaN passes through unchanged, because Math.Max
			// returns NaN.
			set { speedSource.FeedData(Math.Max(value, 0)); }
		}

		/// <summary>
		/// Gets or sets the current vertical speed.
		/// </summary>
		public float VerticalSpeed
		{
			get { return verticalSpeedSource.Value; }
			set { verticalSpeedSource.FeedData(value); }
		}

		/// <summary>
		/// Gets or sets the time at which the data was last updated.
		/// </summary>
		public DateTime LastUpdated { get; set; }

		private DataReading[] altitudeReadings;
		private int altitudeIndex;

		private struct DataReading
		{
			public float Reading;
			public int Time;

			public DataReading(float reading, int time)
			{
				Reading = reading;
				Time = time;
			}

			public override string ToString()
			{
				return "Time: " + Time + ", Reading: " + Reading.ToString("f1");
			}
		}
	}

	/// <summary>
	/// Represents a data source for arbitrary float values.
	/// </summary>
	internal class FloatDataSource
	{
		/// <summary>
		/// Occurs when the value is changed.
		/// </summary>
		public event EventHandler ValueChanged;

		/// <summary>
		/// Gives the current value of the data being represented.
		/// </summary>
		private float value = float.NaN;

		/// <summary>
		/// Feeds the object a new value.
		/// </summary>
		/// <param name="value">Value with which to feed.</param>
		public void FeedData(float value)
		{
			// NaN never equals itself, so feeding NaN while already NaN raises ValueChanged every
			// time.
			if (value != this.value)
			{
				this.value = value;
				OnValueChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Calls event handlers subscribed to an update in the value of the represented value.
		/// </summary>
		/// <param name="e">Event parameters.</param>
		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}

		/// <summary>
		/// Gets the current value of the represented value.
		/// </summary>
		public float Value
		{
			get { return value; }
		}
	}

	/// <summary>
	/// Represents a monitor on a range of numeric values.
	/// </summary>
	internal class FloatDataMonitor
	{
		private FloatDataSource dataSource;
		private float threshold;

		/// <summary>
		/// Occurs when the value being monitored has been updated.
		/// </summary>
		public event EventHandler ValueChanged;

		/// <summary>
		/// The last value of the data source before it was updated.
		/// </summary>
		private float lastValue = float.NaN;

		/// <summary>
		/// Creates a new instance of the FloatDataMonitor.
		/// </summary>
		/// <param name="dataSource">The data source to monitor.</param>
		/// <param name="threshold">The minimum change in value required to generate a value updated event.</param>
		public FloatDataMonitor(FloatDataSource dataSource, float threshold)
		{
			this.dataSource = dataSource;
			this.threshold = threshold;
			dataSource.ValueChanged += new EventHandler(OnSourceValueChanged);
			// Compares against the NaN start, so a monitor on a source that already has a value
			// raises ValueChanged at once, before any handler can subscribe.
			UpdateValue();
		}

		/// <summary>
		/// Updates the value.
		/// </summary>
		private void UpdateValue()
		{
			// Going between NaN and a number always signals. Between two numbers, the change must
			// reach the threshold measured from the last value signalled, not the last value fed.
			// Small drifts therefore add up until one fires.
			if ((float.IsNaN(dataSource.Value) && !float.IsNaN(lastValue)) ||
				(!float.IsNaN(dataSource.Value) && float.IsNaN(lastValue)) ||
				Math.Abs(lastValue - dataSource.Value) >= threshold)
			{
				// Signal the change
				lastValue = dataSource.Value;
				OnValueChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Handles notifications that fire when the value changes.
		/// </summary>
		/// <param name="e">The arguments associated with the value change.</param>
		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}

		/// <summary>
		/// Called when the source signals a change in data.
		/// </summary>
		/// <param name="sender">The sender of the notification.</param>
		/// <param name="e">The arguments associated with the notification.</param>
		private void OnSourceValueChanged(object sender, EventArgs e)
		{
			UpdateValue();
		}

	}


	/// <summary>
	/// Represents a data source for position values.
	/// </summary>
	internal class PositionDataSource
	{
		/// <summary>
		/// Occurs when ther position has been updated.
		/// </summary>
		public event EventHandler ValueChanged;

		/// <summary>
		/// The position upon which to monitor.
		/// </summary>
		private EarthPosition position = EarthPosition.Unknown;

        /// <summary>
        /// Initialises a new instance of the PositionDataSource class.
        /// </summary>
		public PositionDataSource() { }

		/// <summary>
		/// Feeds a new position to the assigned position monitors.
		/// </summary>
		/// <param name="position">The new position.</param>
		public void FeedData(EarthPosition position)
		{
			if (position != this.position)
			{
				this.position = position;
				OnValueChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Notifies that the position data has changed.
		/// </summary>
		/// <param name="e">Event parameters.</param>
		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}

		/// <summary>
		/// Gets the position data.
		/// </summary>
		public EarthPosition Position
		{
			get { return position; }
		}

	}


	/// <summary>
	/// Represents a monitor on a range of position values.
	/// </summary>
	internal class PositionDataMonitor
	{
		private PositionDataSource dataSource;
		private double threshold;

		/// <summary>
		/// Occurs when the monitored data was updated.
		/// </summary>
		public event EventHandler ValueChanged;

		/// <summary>
		/// The last position before updating.
		/// </summary>
		private EarthPosition lastPosition = EarthPosition.Unknown;
		/// <summary>
		/// Initialises a new instance of the PositionDataMonitor class.
		/// </summary>
		/// <param name="dataSource">The data source to monitor.</param>
		/// <param name="threshold">The distance representing the lower limit for positional change needed to produce an update event.</param>
		public PositionDataMonitor(PositionDataSource dataSource, double threshold)
		{
			this.dataSource = dataSource;
			this.threshold = threshold;
			dataSource.ValueChanged += new EventHandler(OnSourceValueChanged);
			UpdateValue();
		}

		/// <summary>
		/// Updates the value.
		/// </summary>
		private void UpdateValue()
		{
			// Going to or from Unknown always signals. Otherwise the great circle distance from
			// the last signalled position must reach the threshold.
			if ((dataSource.Position == EarthPosition.Unknown && lastPosition != EarthPosition.Unknown) ||
				(dataSource.Position != EarthPosition.Unknown && lastPosition == EarthPosition.Unknown) ||
				GreatCircle.CalculateDistance(lastPosition, dataSource.Position) >= threshold)
			{
				// Signal the change
				lastPosition = dataSource.Position;
				OnValueChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Notifies that a position has been updated.
		/// </summary>
		/// <param name="e">Event parameters.</param>
		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}

		/// <summary>
		/// Notifies that a position has been updated and passes the notification on.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The arguments of the event.</param>
		private void OnSourceValueChanged(object sender, EventArgs e)
		{
			UpdateValue();
		}

	}
}
