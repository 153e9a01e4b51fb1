using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;
using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Navigation
{
  /// <summary>
  /// Variant of PenetrationCalculationParameters which carries the in-flight data stored
  /// along with the penetration calculation results, and fetches its input from the
  /// data manager.
  /// </summary>
  internal class InFlightParameters : PenetrationCalculationParameters
  {
    private Garvelix.Aviation.DataManager dataManager;
    public float                            Track;
    public float                            Speed;
    public float                            Altitude;
    public float                            VerticalSpeed;
    public EarthPosition                    Position;

    public InFlightParameters(Garvelix.Aviation.DataManager dataManager, float track, float speed, float altitude, float verticalSpeed, EarthPosition position)
    {
      this.dataManager = dataManager;
      Track = track;
      Speed = speed;
      Altitude = altitude;
      VerticalSpeed = verticalSpeed;
      Position = position;

      // For example, 120 knots * 12/60 gives 24 miles ahead. At 40 knots it gives 8, which is
      // raised to the 10-mile floor.
      float viewLength = Math.Max(speed * ((float)NavigationPenetrationCalculation.VIEWAHEADMINUTES / 60f), 10f);
      CourseBase legAhead = new GreatCircle(position, GreatCircle.CalculatePosition(position, track, viewLength));

      // Avoid issues with onward calculation on zero leg length course
      double bufferDistance = Math.Max(viewLength * 0.05, 1);
      // A 24-mile view gives a 1.2-mile leg behind, and short views give at least 1 mile, so this
      // leg never has zero length.
      CourseBase legBehind = new GreatCircle(GreatCircle.CalculatePosition(position, track - 180, bufferDistance), position);

      // The order is relied on: index 0 is behind (StartBufferDistance) and index 1 is ahead.
      Legs = new CourseBase[] { legBehind, legAhead };
    }

    private InFlightParameters()
    {
    }

    /// <summary>
    /// Parameters with no fix: every value unknown and no legs, standing for results that are
    /// empty until the first calculation.
    /// </summary>
    public static InFlightParameters CreateInvalid()
    {
      return new InFlightParameters { Track = float.NaN, Speed = float.NaN, Altitude = float.NaN, VerticalSpeed = float.NaN, Position = EarthPosition.Unknown };
    }

    public double StartBufferDistance
    {
      get
      {
        return Legs[0].Distance;
      }
    }

    /// <summary>
    /// Get airspace from manager as these parameters are for in-flight
    /// </summary>
    public override IEnumerable<AirspaceEntity> InputAirspace
    {
      get
      {
        foreach(AirspaceEntity airspace in dataManager.AirspaceManager)
        {
          // Filter out general info airspace - we don't want to show it in-flight
          bool showItem = true;

          // Only a class G advisory area named "General" with an empty subtype is left out.
          if(airspace.Type == AirspaceType.Advisory && airspace.SubType.Length == 0 && airspace.Name == "General" && airspace.Classification == AirspaceClassification.G)
            showItem = false;

          if(showItem)
            yield return airspace;
        }

        // And temporary airspace implied by NOTAMs
        foreach(AirspaceEntity airspace in Garvelix.PelroZo.Planning.PlannedRouteParameters.GetNotamAirspaceForPenetrationCalculation(dataManager))
        {
          yield return airspace;
        }
      }
    }

    /// <summary>
    /// Get spot entities from manager as these parameters are for in-flight
    /// </summary>
    public override IEnumerable<SpotEntity> InputSpotEntities
    {
      get
      {
        return GetAllSpotEntities(dataManager);
      }
    }

    /// <summary>
    /// Altitude at given distance is based on course origin at top of climb at this flight level for the given vertical speed
    /// </summary>
    public override float GetAltitude(double distance)
    {
      // Along the leg behind, the current altitude is held.
      if(distance < StartBufferDistance)
        return Altitude;

      distance -= StartBufferDistance;

      // How long until we get there in minutes
      double minutes = distance / Speed * 60.0;

      // Zero speed with a positive distance gives infinity, so the altitude is held level.
      if(double.IsPositiveInfinity(minutes))
        return Altitude;

      // How much will we have climbed by then
      double climb = VerticalSpeed * minutes;

      return (float)(Altitude + climb);
    }

    /// <summary>
    /// Check if parameters are aligned with present navigation data - it might be out of date if we have changed waypoint
    /// </summary>
    public bool IsCurrentDataAligned(NavigationData navigationData)
    {      
      // Unlike Refresh, an unknown vertical speed makes the data count as not aligned.
      if(!EarthPosition.IsValid(navigationData.Position) || float.IsNaN(navigationData.Altitude) || float.IsNaN(navigationData.VerticalSpeed) || float.IsNaN(navigationData.Speed) || float.IsNaN(navigationData.Track))
        return false;

      // For now, we only committed to calculations covering the next leg of the flight
      CourseBase leg = Legs[1];
      double leftTrigger = Math.Abs(GreatCircle.CalculateCrossTrackErrorWithDistance(leg.Start, leg.Finish, navigationData.Position, out double xTrackDistance));

      // Data is aligned only while the position lies within the span of the leg ahead and within
      // 0.25 of it.
      if(leftTrigger >= 0.250 || xTrackDistance < 0 || xTrackDistance >= leg.Distance)
        return false;

      return true;
    }
  }
}
