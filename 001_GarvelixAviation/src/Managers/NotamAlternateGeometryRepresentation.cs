/*
 * Holds replacement geometries for a NOTAM together with what should happen to its original shape.
 * The constructor rejects a null or empty array, so Description always has at least one entry to
 * join.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a NOTAM by specifying one or more alternate geometries or places.
	/// </summary>
	public class NotamAlternateGeometryRepresentation : NotamGraphicalRepresentation
	{
		Geometry[] alternateGeometries;
		public bool ClippedToFirs;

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
				// Builds one string per geometry, so two entries read as "Alternate Geometry,
				// first, second".
				string[] descs = new string[alternateGeometries.Length];
				for (int i = 0; i < descs.Length; i++)
				{
					descs[i] = alternateGeometries[i].ToString();
				}
				return "Alternate Geometry, " + string.Join(", ", descs);
			}
		}

		public Geometry[] AlternateGeometries
		{
			get { return alternateGeometries; }
		}
	}
}
