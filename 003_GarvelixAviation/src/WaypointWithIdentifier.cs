/*
 * A waypoint that also carries an identifier, which must be non-null and is stored upper-cased. It
 * builds the combined name-and-identifier text and adds an Ident row when the identifier differs
 * from the name.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class WaypointWithIdentifier : Waypoint
	{
		string identifier;

		public WaypointWithIdentifier(string name, string identifier, EarthPosition position)
			: base(name, position)
		{
			if (identifier == null)
				throw new ArgumentNullException("identifier");

			this.identifier = identifier.ToUpperInvariant();
		}

		public override string FriendlyNameAndIdentifier
		{
			get
			{
				// A name longer than 25 characters is cut, so identifier ABC with a 30-character
				// name gives "ABC (" plus the first 25 characters plus "...)". An empty name, or
				// one equal to the stored identifier, shows just the identifier.
				if (identifier.Length != 0)
				{
					if (Name.Length != 0 && Name != identifier)
					{
						if (Name.Length > 25)
							return Identifier + " (" + Name.Substring(0, 25) + "...)";
						else
							return Identifier + " (" + Name + ")";
					}
					else
						return identifier;
				}
				else
					return Name;
			}
		}

		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);

			if (Identifier.Length != 0 && Identifier != Name)
				information.Add(new KeyValuePair<string, string>("Ident", Identifier));
		}

		public override string Identifier
		{
			get { return identifier; }
		}
	}
}
