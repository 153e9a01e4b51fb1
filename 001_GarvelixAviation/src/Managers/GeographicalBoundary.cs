using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a border of geographical boundaries (Lat / Long)
	/// </summary>
	public class GeographicalBoundary : GeometryEntity
	{
		#region Erstellungszeit Konstruktor

		/// <summary>
		/// Set once by the constructor and never reassigned, so a boundary keeps the name it was
		/// created with; null is stored as given.
		/// </summary>
		private string name;

		/// <summary>
		/// Erstellung einer Grenze
		/// </summary>
		/// <param name="name">Name der Grenze</param>
		/// <param name="geometry">Ausdehnung der Grenze</param>
		public GeographicalBoundary(string name, PolylineGeometry geometry)
			: base(geometry)
		{
			this.name = name;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Name des Objekts
		/// </summary>
		public override string Name
		{
			get
			{
				// Returns the constructor's value unchanged, replacing the base Name for display.
				return name;
			}
		}
		#endregion
	}
}
