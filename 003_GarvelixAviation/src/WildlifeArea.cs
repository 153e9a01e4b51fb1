/*
 * Describes a wildlife area as a map entity with an area geometry, a name, a type text and an
 * upper vertical limit, all fixed once constructed. Its display name joins the name and the type.
 */
using System;
using Garvelix.Mapping;
using System.Xml.Serialization;
using Garvelix.Aviation;

namespace Garvelix.Aviation
{
	public class WildlifeArea : GeographyEntity
	{
		public WildlifeArea(AreaGeometry geometry, string name, string type, VerticalPosition upperLimit)
			: base(geometry)
		{
			this.name = name;
			this.Type = type;
			this.UpperLimit = upperLimit;
		}

		public override string GetNameForDisplay()
		{
			string name = Name;

			// The type is added after a space only when it is not empty, so name "X" with type "Y"
			// displays as "X Y".
			if(Type.Length > 0)
				name += " " + Type;

			return name;
		}

		#region Rendering

		public override int MapLayer
		{
            get
			{
				return 19;
			}
		}

		#endregion

		private string name;
		public override string Name
		{
			get
			{
				return name;
			}
		}

		public string Type
		{
			get;
			private set;
		}

		public VerticalPosition UpperLimit
		{
			get;
			private set;
		}
	}
}
