using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Stores a weak airfield reference (a link), so one can save and restore a journey
	/// without the airfields changing.
	/// </summary>
	public class WeakAirfieldReference
	{
		/// <summary>
		/// The saved position.
		/// </summary>
		private EarthPosition position;

		/// <summary>
		/// The saved ICAO identifier (if any).
		/// </summary>
		private IcaoEntity icao;

		/// <summary>
		/// The airfield it's trying to resolve to.
		/// </summary>
		private Aerodrome resolvedAirfield;

		/// <summary>
		/// Construct the WeakAirfieldReference.
		/// </summary>
		/// <param name="position">Its position.</param>
		/// <param name="icao">Its ICAO code (if any)</param>
		public WeakAirfieldReference(EarthPosition position, IcaoEntity icao)
		{
			// Position and identifier are fixed after construction. Only the resolved airfield
			// changes later.
			this.position = position;
			this.icao = icao;
		}

		/// <summary>
		/// This constructor is used to remind the weak airfield
		/// of the airfield it resolved to.
		/// </summary>
		public WeakAirfieldReference(EarthPosition position, IcaoEntity icao, Aerodrome resolvedAirfield) : this(position, icao)
		{
			// Lets a newly added airfield be used at once, without a lookup against the manager.
			this.resolvedAirfield = resolvedAirfield;
		}

		/// <summary>
		/// Gets the stored position of the airfield.
		/// </summary>
		public EarthPosition Position
		{
			get { return position; }
		}

		/// <summary>
		/// Gets the stored ICAO identifier (if any).
		/// </summary>
		public IcaoEntity Icao
		{
			get { return icao; }
		}

		/// <summary>
		/// Gets or sets the resolved airfield.
		/// </summary>
		internal Aerodrome ResolvedAirfield
		{
			get { return resolvedAirfield; }
			// Null means unresolved. The owning collection sets this on every resolution pass.
			set { this.resolvedAirfield = value; }
		}
	}
}
