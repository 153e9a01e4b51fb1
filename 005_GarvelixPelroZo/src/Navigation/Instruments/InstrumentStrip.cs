/*
 * Hosts six navigation instruments (distance, ground speed, altitude, time, track and wind) in one
 * strip and lays out the visible ones in a row or a column. The InstrumentOptions flags decide
 * which ones are visible, and they are read again on each measure and layout. MeasureStripSize
 * works out one cell size from the largest width and the largest height of all six instruments and
 * stores it in instrumentSize. PerformLayout then gives every visible instrument that same cell,
 * so MeasureStripSize must run before layout or the cells are 0×0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	/// <summary>
	/// Provides a strip control that contains a list of instrument displays.
	/// </summary>
	class InstrumentStrip : BasicViewWithChildSupport
	{
		private InstrumentOptions instrumentOptions;
		private InstrumentHostControl distanceHost;
		private InstrumentHostControl speedHost;
		private InstrumentHostControl altitudeHost;
		private InstrumentHostControl timeHost;
		private InstrumentHostControl trackHost;
		private InstrumentHostControl windHost;
		/// <summary>
		/// This is the shared cell size for every instrument. MeasureStripSize sets it, and until
		/// then it stays Size.Empty.
		/// </summary>
		private Size instrumentSize;

		/// <summary>
		/// Creates the strip and all of its instruments.
		/// </summary>
		public InstrumentStrip(Trip trip, DataManager dataManager, AtmosphericModelManager atmosphericModel, NavigationServices inflightServices, InstrumentOptions instrumentOptions)
		{
			this.instrumentOptions = instrumentOptions;

			// An alpha of 229 out of 255 makes the strip background slightly translucent.
			SetBackgroundColor(ColorUtility.FromArgb(229, SkyDemonColorTable.InstrumentBackColor1));

			DistanceInstrument distance = new DistanceInstrument(trip, inflightServices.CourseGuard, inflightServices.NavigationData, inflightServices.ExtendedCentrelinePlotter, instrumentOptions);
			// Each instrument gets its own host. The order in which children are added here does
			// not set the on-screen order; PerformLayout does.
			distanceHost = new InstrumentHostControl(distance);
			AddChild(distanceHost);
			GroundSpeedInstrument speed = new GroundSpeedInstrument(inflightServices.NavigationData, instrumentOptions);
			speedHost = new InstrumentHostControl(speed);
			AddChild(speedHost);
			AltitudeInstrument altitude = new AltitudeInstrument(inflightServices.NavigationData, inflightServices.GpsServices, dataManager.TerrainElevation, instrumentOptions);
			altitudeHost = new InstrumentHostControl(altitude);
			AddChild(altitudeHost);
			TimeInstrument time = new TimeInstrument(trip, inflightServices.CourseGuard, inflightServices.JourneyLogger, inflightServices.NavigationData, inflightServices.ExtendedCentrelinePlotter, instrumentOptions);
			timeHost = new InstrumentHostControl(time);
			AddChild(timeHost);
			TrackInstrument track = new TrackInstrument(inflightServices.NavigationData, dataManager.MagneticDeclination, instrumentOptions);
			trackHost = new InstrumentHostControl(track);
			AddChild(trackHost);
			WindInstrument wind = new WindInstrument(inflightServices.NavigationData, atmosphericModel, instrumentOptions);
			windHost = new InstrumentHostControl(wind);
			AddChild(windHost);
		}

		/// <summary>
		/// Provides access to the wind instrument.
		/// </summary>
		public WindInstrument WindInstrument
		{
			// The cast holds because the constructor stores a WindInstrument in windHost.
			get { return (WindInstrument)windHost.Instrument; }
		}

		/// <summary>
		/// Provides access to the altitude instrument.
		/// </summary>
		public AltitudeInstrument AltitudeInstrument
		{
			get { return (AltitudeInstrument)altitudeHost.Instrument; }
		}

		/// <summary>
		/// Determines the size of the strip.
		/// </summary>
		/// <param name="horizontal">Indicates that the strip is horizontal, hence instruments are in a row.</param>
		/// <returns>Returns the size of the strip.</returns>
		public Size MeasureStripSize(bool horizontal)
		{
			instrumentSize = MeasureLargestInstrument();
			// This sums the long-axis size of the visible instruments. Example: horizontal, with a
			// 100×60 cell and three instruments shown, gives extent 300 and a result of 300×60.
			// With none shown, the cross size is also 0, so the result is 0×0.
			int extent = 0;

			AddInstrumentSizeIfNecessary(horizontal, instrumentSize, instrumentOptions.ShowGroundspeed, ref extent);
			AddInstrumentSizeIfNecessary(horizontal, instrumentSize, instrumentOptions.ShowDistanceNext, ref extent);
			AddInstrumentSizeIfNecessary(horizontal, instrumentSize, instrumentOptions.ShowTimeNext, ref extent);
			AddInstrumentSizeIfNecessary(horizontal, instrumentSize, instrumentOptions.ShowAltitude, ref extent);
			AddInstrumentSizeIfNecessary(horizontal, instrumentSize, instrumentOptions.ShowTrack, ref extent);
			AddInstrumentSizeIfNecessary(horizontal, instrumentSize, instrumentOptions.ShowWind, ref extent);

			if (horizontal)
			{
				return new Size(extent, extent != 0 ? instrumentSize.Height : 0);
			}
			else
			{
				return new Size(extent != 0 ? instrumentSize.Width : 0, extent);
			}
		}

		private Size MeasureLargestInstrument()
		{
			instrumentSize = Size.Empty;
			// A DrawingContext with no canvas is created only so the hosts can measure themselves.
			// It is disposed once all six hosts have been measured.
			using (DrawingContext context = new DrawingContext((Android.Graphics.Canvas)null))
			{
				foreach (InstrumentHostControl host in new InstrumentHostControl[]{ distanceHost, speedHost, 
					altitudeHost, timeHost, trackHost, windHost })
				{
					// Width and height are maximised separately, and hidden instruments are
					// included. So the cell can be wider than one instrument and taller than
					// another, and its size does not depend on the visibility flags.
					Size requiredSize = host.GetRequiredSize(Size.Empty, context);
					instrumentSize.Width = Math.Max(instrumentSize.Width, requiredSize.Width);
					instrumentSize.Height = Math.Max(instrumentSize.Height, requiredSize.Height);
				}
			}
			return instrumentSize;
		}

		/// <summary>
		/// Provides access to the instrument size.
		/// </summary>
		public Size InstrumentSize
		{
			get { return instrumentSize; }
		}

		protected override void PerformLayout(Rectangle bounds)
		{
			// Bounds that are wider than they are tall give a row. Square or taller bounds give a
			// column.
			bool horizontal = bounds.Width > bounds.Height;
			// The on-screen order comes from the order of these calls: ground speed first and wind
			// last.
			List<InstrumentHostControl> showInstruments = new List<InstrumentHostControl>();
			AddOrHideInstrument(showInstruments, speedHost, instrumentOptions.ShowGroundspeed);
			AddOrHideInstrument(showInstruments, distanceHost, instrumentOptions.ShowDistanceNext);
			AddOrHideInstrument(showInstruments, timeHost, instrumentOptions.ShowTimeNext);
			AddOrHideInstrument(showInstruments, altitudeHost, instrumentOptions.ShowAltitude);
			AddOrHideInstrument(showInstruments, trackHost, instrumentOptions.ShowTrack);
			AddOrHideInstrument(showInstruments, windHost, instrumentOptions.ShowWind);
			if (horizontal)
			{
				// The instruments are sized to their ideal size. We need to take the remaining spare space and distribute
				// it across the gaps between the instruments.
				int totalWidth = instrumentSize.Width * showInstruments.Count;
				// Spare width is clamped at 0, so if the bounds are narrower than the cells, the
				// cells simply sit side by side with no gaps.
				int extraWidth = Math.Max(bounds.Width - totalWidth, 0);
				int left = bounds.X;
				for (int index = 0; index < showInstruments.Count; index++)
				{
					showInstruments[index].Layout(new Rectangle(left, bounds.Y, instrumentSize.Width, instrumentSize.Height));
					left += instrumentSize.Width;
					if (extraWidth != 0 && index < showInstruments.Count - 1)
					{
						int gaps = showInstruments.Count - index - 1;
						// Spare width is split over the gaps still remaining to the right, so any
						// remainder ends up in later gaps. Example: width 501 with three 100-wide
						// cells leaves 201 spare. The first gap gets 201/2 = 100, and the second
						// gap takes the remaining 101, so the cells start at 0, 200 and 401. No
						// space goes before the first cell or after the last.
						int addValue = extraWidth / gaps;
						left += addValue;
						extraWidth -= addValue;
					}
				}
			}
			else
			{
				int totalHeight = instrumentSize.Height * showInstruments.Count;
				// The column is centred vertically on the bounds without stretching. Every cell
				// keeps the size in instrumentSize.
				int top = bounds.Y + (bounds.Height / 2) - (totalHeight / 2);
				for (int index = 0; index < showInstruments.Count; index++)
				{
					showInstruments[index].Layout(new Rectangle(bounds.X, top, instrumentSize.Width, instrumentSize.Height));
					top += instrumentSize.Height;
				}
			}
		}

		void AddOrHideInstrument(List<InstrumentHostControl> showInstruments, InstrumentHostControl host, bool visible)
		{
			if (visible)
			{
				showInstruments.Add(host);
			}
			else
			{
				// Hidden hosts are laid out to an empty rectangle, so they take up no space in the
				// strip.
				host.Layout(Rectangle.Empty);
			}
		}

		/// <summary>
		/// Provides access to the instrument options.
		/// </summary>
		public InstrumentOptions InstrumentOptions
		{
			get { return instrumentOptions; }
		}

		void AddInstrumentSizeIfNecessary(bool horizontal, Size instrumentSize, bool visible, ref int extent)
		{
			if (visible)
			{
				// Only the size along the strip's axis is added here. MeasureStripSize supplies
				// the cross size afterwards from the same cell.
				extent += horizontal ? instrumentSize.Width : instrumentSize.Height;
			}
		}
	}
}
