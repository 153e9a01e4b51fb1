/*
 * Carries the one aircraft chosen in a selection screen to handlers of its AircraftSelected event.
 */
using System;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Planning
{
	internal class AircraftEventArgs : EventArgs
	{
		private Garvelix.Aviation.Aircraft aircraft;

		public AircraftEventArgs(Garvelix.Aviation.Aircraft aircraft)
		{
			this.aircraft = aircraft;
		}

		public Aircraft Aircraft
		{
			get
			{
				return this.aircraft;
			}
		}
	}
}
