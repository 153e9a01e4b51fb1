/*
 * A waypoint entered by the user, with a category and a map symbol. Carriage returns and line
 * feeds are stripped from its name, and the base stores its identifier in upper case.
 */
using System;

using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class UserWaypoint : WaypointWithIdentifier
	{
		string category;
		UserWaypointSymbol symbol;

		public UserWaypoint(string name, string identifier, EarthPosition position)
			: this(CheckForNewlines(name), identifier, position, string.Empty, UserWaypointSymbol.Circle)
		{
		}

		public UserWaypoint(string name, string identifier, EarthPosition position, string category, UserWaypointSymbol symbol)
			: base(CheckForNewlines(name), identifier, position)
		{
			this.category = category;
			this.symbol = symbol;
		}

		public override int MapLayer
		{
			get { return 144; }
		}
		/// <summary>
		/// For example, "Farm\r\nStrip" becomes "FarmStrip". A null name throws
		/// NullReferenceException here, before the base null check runs. The short constructor runs
		/// this twice, which changes nothing the second time.
		/// </summary>
		private static string CheckForNewlines(string name)
		{
			if (name.IndexOfAny(new char[] { '\r', '\n' }) != -1)
				return name.Replace("\r", "").Replace("\n", "");
			else
				return name;
		}
		public static EarthPosition GetRelativePosition(Waypoint waypoint, double radial, double distance)
		{
			if (waypoint == null)
				throw new ArgumentNullException("waypoint");

			EarthPosition result;

			RadioAid radioAidToLocateFrom = waypoint as RadioAid;
			// From a VOR-family aid, the radial is shifted by that aid's declination before the
			// great-circle projection, so radial 270 with declination 3 projects along 273. From
			// any other waypoint, the radial is used as given.
			if (radioAidToLocateFrom != null && radioAidToLocateFrom.IsVor)
				result = GreatCircle.CalculatePosition(radioAidToLocateFrom.Position, radial + radioAidToLocateFrom.MagneticDeclination, distance);
			else
				result = GreatCircle.CalculatePosition(waypoint.Position, radial, distance);

			return result;
		}
		public string Category
		{
			get { return category; }
		}
		public bool Temporary
		{
			get { return false; }
		}
		public override string FriendlyType
		{
			get { return "User Waypoint"; }
		}
		public UserWaypointSymbol Symbol
		{
			get { return symbol; }
		}
	}
}
