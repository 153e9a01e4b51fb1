namespace Garvelix.Aviation
{
	/// <summary>
	/// Represents an approach to the airfield that tells the pilot
	/// which runway to use and give a direction to use when joining
	/// the standard circuit at that runway.
	/// </summary>
	public class CircuitApproach : RunwayApproach
	{
		/// <summary>
		/// These three fields are assigned only in the constructor and no member changes them, so
		/// an approach keeps the direction, circuit and join it was created with.
		/// </summary>
		private CircuitDirection direction;
		private AirfieldDetail2D circuit;
		private CircuitJoinType joinType;

		/// <summary>
		/// Initializes a new instance of the CircuitApproach class with the
		/// specified values.
		/// </summary>
		public CircuitApproach(Aerodrome airfield, RunwayEnd runway, CircuitDirection direction, AirfieldDetail2D circuit, CircuitJoinType joinType)
			: base(airfield, runway)
		{
			// Values are stored as given, without checks; a null circuit is kept and later
			// returned by Circuit unchanged.
			this.direction = direction;
			this.circuit = circuit;
			this.joinType = joinType;
		}

		/// <summary>
		/// Gets the direction in the circuit to fly when landing at the
		/// runway specified by the approach.
		/// </summary>
		public CircuitDirection Direction
		{
			get { return direction; }
		}

		/// <summary>
		/// Gets the circuit that should be used when approaching at the
		/// runway specified by the approach.
		/// </summary>
		public AirfieldDetail2D Circuit
		{
			// Returns the same instance passed to the constructor.
			get { return circuit; }
		}

		/// <summary>
		/// Gets the type of join that should be used at the start of the 
		/// approach.
		/// </summary>
		public CircuitJoinType JoinType
		{
			get { return joinType; }
		}
	}
}
