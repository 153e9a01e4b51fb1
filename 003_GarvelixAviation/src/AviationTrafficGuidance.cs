/*
 * Models ways of arriving at a runway end of an aerodrome. RunwayAtAirfield pairs the aerodrome
 * with the runway end and reaches the runway through that end, and RunwayApproach adds nothing to
 * it. The circuit approaches add a circuit direction, a join type and a distance from the
 * aerodrome reference point, and one of them also adds a specific circuit. InstrumentApproach
 * carries an approach plate with its geo-referencing.
 */
using System;
using System.Linq;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class RunwayAtAirfield
	{
		public RunwayAtAirfield(Aerodrome airfield, RunwayEnd runwayEnd)
		{
			this.Airfield = airfield;
			this.RunwayEnd = runwayEnd;
		}


		public Aerodrome Airfield
		{
			get;
			private set;
		}

		public RunwayEnd RunwayEnd
		{
			get;
			private set;
		}

		public Runway Runway
		{
			get { return RunwayEnd.Runway; }
		}
	}

	public class RunwayApproach : RunwayAtAirfield
	{
		public RunwayApproach(Aerodrome airfield, RunwayEnd runwayEnd)
			: base(airfield, runwayEnd)
		{
		}
	}

	public class GenericCircuitApproach : RunwayApproach
	{
		private CircuitDirection direction;
		private CircuitJoinType joinType;
		private double distanceFromArp;

		public GenericCircuitApproach(Aerodrome airfield, RunwayEnd runway, CircuitDirection direction, CircuitJoinType joinType)
			: base(airfield, runway)
		{
			// Rejects a runway end whose true bearing is NaN with InvalidOperationException.
			if (Double.IsNaN(runway.GetTrueBearing()))
				throw new InvalidOperationException();

			this.direction = direction;
			this.joinType = joinType;

			// DistanceFromArp is the distance from Airfield.Position to the farthest point of any
			// lateral circuit, widened by 20% and floored at 2. A farthest point at 3 gives 3.6,
			// and an aerodrome without circuits gives 2.
			foreach (AirfieldTrafficGuidance atg in AirfieldTrafficGuidance.GetLateralCircuits(Airfield, false))
			{
				foreach (EarthPosition point in atg.Geometry.GetPointsUnfiltered())
				{
					double d = GreatCircle.CalculateDistance(Airfield.Position, point);

					distanceFromArp = Math.Max(distanceFromArp, d);
				}
			}

			distanceFromArp *= 1.2;
			distanceFromArp = Math.Max(distanceFromArp, 2);
		}

		public CircuitDirection Direction
		{
			get { return direction; }
		}

		public double DistanceFromArp
		{
			get { return distanceFromArp; }
		}

		public CircuitJoinType JoinType
		{
			get { return joinType; }
		}
	}

	public class SpecificCircuitApproach : GenericCircuitApproach
	{
		AirfieldCircuit circuit;

		public SpecificCircuitApproach(Aerodrome airfield, RunwayEnd runway, CircuitDirection direction, CircuitJoinType joinType, AirfieldCircuit circuit)
			: base(airfield, runway, direction, joinType)
		{
			this.circuit = circuit;
		}

		public AirfieldCircuit Circuit
		{
			get { return circuit; }
		}
	}

	public class InstrumentApproach : RunwayApproach
	{
		private AirfieldPlate plate;
		private GeoReferencingInformation georef;

		public InstrumentApproach(Aerodrome airfield, RunwayEnd runway, AirfieldPlate plate, GeoReferencingInformation georef)
			: base(airfield, runway)
		{
			this.plate = plate;
			this.georef = georef;
		}

		public AirfieldPlate Plate
		{
			get { return plate; }
		}

		public GeoReferencingInformation Georef
		{
			get { return georef; }
		}
	}
}
