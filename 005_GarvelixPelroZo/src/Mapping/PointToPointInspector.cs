/*
 * Holds the two positions being inspected and a drag flag. InspectionChanged fires when the
 * positions are cleared or set and when a drag stops; starting a drag raises nothing.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	class PointToPointInspector
	{
		EarthPosition position1;
		EarthPosition position2;
		bool dragInProgress;
		bool cleared;

		public event EventHandler InspectionChanged;

		public PointToPointInspector()
		{
			ClearInspection();
		}

		protected virtual void OnInspectionChanged(EventArgs e)
		{
			if (InspectionChanged != null)
				InspectionChanged(this, e);
		}

		public bool DragInProgress
		{
			get { return dragInProgress; }
		}

		public EarthPosition Position1
		{
			get { return position1; }
		}

		public EarthPosition Position2
		{
			get { return position2; }
		}

		public void ClearInspection()
		{
			position1 = EarthPosition.Unknown;
			position2 = EarthPosition.Unknown;
			OnInspectionChanged(EventArgs.Empty);
			// This is set after the event fires, so handlers still see the old value; the flag is
			// read only by Inspect's error messages.
			cleared = true;
		}

		public void Inspect(EarthPosition position1, EarthPosition position2)
		{
			if (!EarthPosition.IsValid(position1))
				throw new ArgumentException("position1, cleared: " + cleared);

			if (!EarthPosition.IsValid(position2))
				throw new ArgumentException("position2, cleared: " + cleared);

			this.position1 = position1;
			this.position2 = position2;
			cleared = false;
			OnInspectionChanged(EventArgs.Empty);
		}

		public void NotifyDragStarted()
		{
			// No event fires here; listeners hear about the drag only when it stops.
			dragInProgress = true;
		}

		public void NotifyDragStopped()
		{
			dragInProgress = false;
			OnInspectionChanged(EventArgs.Empty);
		}
	}
}
