/*
 * Holds scraped geometries that stand in for a NOTAM's own drawing, plus the action to take on the
 * original. The constructor rejects a null or empty array, so at least one geometry is always
 * present, and the description joins each geometry's ToString. ClippedToFirs is a public flag that
 * starts false.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Indicates the NOTAM describes some geometry without any hope of associating it with an existing geometry.
	/// </summary>
	public class NotamAlternateGeometryRepresentation : NotamGraphicalRepresentation
	{
		public NotamAlternateGeometryRepresentation(Notam notam, Geometry[] alternateGeometries, GraphicalNotamOriginalAction originalAction)
			: base(notam, originalAction)
		{
			if (alternateGeometries == null)
				throw new ArgumentNullException("alternateGeometries");

			if (alternateGeometries.Length == 0)
				throw new ArgumentException("alternateGeometries");

			this.alternateGeometries = alternateGeometries;
		}
		public override string Description
		{
			get
			{
				string[] stringsarray = new string[alternateGeometries.Length];

				for (int i = 0; i < stringsarray.Length; i++)
					stringsarray[i] = alternateGeometries[i].ToString();

				return "Alternate Geometry, " + string.Join(", ", stringsarray);
			}
		}
		public Geometry[] AlternateGeometries
		{
			get { return alternateGeometries; }
		}

		private Geometry[] alternateGeometries;
		public bool ClippedToFirs = false;
	}
}
