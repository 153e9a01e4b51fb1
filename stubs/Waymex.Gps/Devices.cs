// A plain stand-in for Waymex.Gps, the library that talks to Garmin and Magellan handheld GPS units over a
// serial port: no handheld is ever attached here, so opening a port or reading and sending routes fails with
// a message the program shows to the user. The route and waypoint types hold what the program sets.
using System;
using System.Collections.Generic;

namespace Waymex.Gps
{
	public abstract class DeviceBase
	{
		protected abstract string DeviceName { get; }

		Exception NoneAttached()
		{
			return new InvalidOperationException("No " + DeviceName + " handheld GPS is attached.");
		}

		public void OpenPort()
		{
			throw NoneAttached();
		}

		public void OpenPort(int port)
		{
			throw NoneAttached();
		}

		public void ClosePort()
		{
		}

		public RouteCollection GetRoutes()
		{
			throw NoneAttached();
		}

		public void SetRoute(Route route)
		{
			throw NoneAttached();
		}
	}

	public class GarminDevice : DeviceBase
	{
		protected override string DeviceName => "Garmin";
	}

	public class MagellanDevice : DeviceBase
	{
		protected override string DeviceName => "Magellan";
	}

	public class Route
	{
		public short Number { get; set; }

		public string Identifier { get; set; }

		public string Comment { get; set; }

		public WaypointCollection Waypoints { get; set; }
	}

	public class RouteCollection : List<Route>
	{
	}

	public class Waypoint
	{
		public string Identifier { get; set; } = string.Empty;

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public double Altitude { get; set; }

		public string Comment { get; set; }

		public short Class { get; set; }

		public SymbolId SymbolIdentifier { get; set; }

		public short RouteLinkClass { get; set; }
	}

	public class WaypointCollection : List<Waypoint>
	{
	}

	public enum RouteLinkClass : short
	{
		RoutePoint = 0
	}

	public enum SymbolId
	{
		Unknown,
		MapPoint,
		PilotFacilities,
		ICON_City,
		ICON_Land_Cities_Medium,
		ICON_Land_Cities_Small,
		ICON_VOR,
		ICON_VORTAC,
		ICON_VORDME,
		ICON_NDB,
		ICON_TACAN,
		ICON_EntryFix,
		ICON_NaturalPoint
	}
}
