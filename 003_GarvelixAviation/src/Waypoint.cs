/*
 * A named map point that Town and WaypointWithIdentifier build on. The constructor rejects a null
 * name, but SetName stores any value. The identifier is empty unless a subclass overrides it.
 */
using System;

using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class Waypoint : SpotEntity
	{
		string name;

		public Waypoint(string name, EarthPosition position)
			: base(position)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			this.name = name;
		}

		public virtual string FriendlyNameAndIdentifier
		{
			get { return Name; }
		}

		public virtual string FriendlyType
		{
			get { return "Waypoint"; }
		}

		public override string Name
		{
			get { return name; }
		}

		public void SetName(string name)
		{
			this.name = name;
		}

		public override int MapLayer
		{
			get { return 135; }
		}

		public virtual string Identifier
		{
			get { return string.Empty; }
		}
	}
}
