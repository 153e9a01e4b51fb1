using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
  /// <summary>
  /// Represents a NOTAM that only refers to existing airspace, without providing any graphical representation
  /// </summary>
  public abstract class NotamReferenceToExistingAirspace : NotamGraphicalRepresentation
  {
    private AirspaceEntity[] airspaces;
    private bool resolved;

    /// <summary>
    /// Subclasses choose how the original is shown. Matching is deferred to Resolve.
    /// </summary>
    protected NotamReferenceToExistingAirspace(Notam notam, GraphicalNotamOriginalAction originalAction)
        : base(notam, originalAction)
    { }

    #region General methods

    /// <summary>
    /// Marks this representation as dirty, indicating that a possibly new airspace entity may match the reference represented
    /// by this representation.
    /// </summary>
    public void Invalidate()
    {
      // This clears the cached result, so the next Resolve searches again.
      airspaces = null;
      resolved = false;
    }

    /// <summary>
    /// Explicitly resolves the correct airspace entity
    /// </summary>
    public void Resolve(AirspaceManager airspaceManager, AirspaceAlterationsManager alterationsManager)
    {
      if (!resolved)
      {
        // Get the list of airspaces
        airspaces = MatchCore(airspaceManager);

        if (airspaces != null)
        {
          // Tell the airspace manager about any alterations this entitiy uses
          foreach (AirspaceEntity a in airspaces)
            alterationsManager.NotifyNotamAlterationResolved(a, Notam);
        }

        // Mark as resolved
        resolved = true;
      }
    }

    #endregion

    #region Helper methods

    /// <summary>
    /// Returns all airspaces that are contained within the specified region and that are specified in the supplied
    /// search hints.
    /// </summary>
    /// <param name="airspaceManager">The airspace manager.</param>
    /// <param name="containedWithinRegion">The region to which all results must be entirely contained.</param>
    /// <param name="searchHints">The search hints.</param>
    /// <returns>Any matching airspaces</returns>
    public static AirspaceEntity[] PerformSearch(AirspaceManager airspaceManager, SphereRegion containedWithinRegion,
        NotamAirspaceSearchHint[] searchHints)
    {
      List<AirspaceEntity> resultList = new List<AirspaceEntity>();

      foreach (NotamAirspaceSearchHint hint in searchHints)
      {
        if (hint.AcceptableIdentifiers != null)
        {
          foreach (string identifier in hint.AcceptableIdentifiers)
          {
            // Attempt to find matching airspaces
            AirspaceEntity[] results = airspaceManager.FindAirspacesByIdentifier(identifier);

            foreach (AirspaceEntity airspace in results)
            {
              bool valid = containedWithinRegion.Contains(((MultiplePointsGeometry)airspace.Geometry).ClippingRegion);

              if (valid && hint.IsMatch(airspace) && !resultList.Contains(airspace))
                resultList.Add(airspace);
            }
          }
        }
      }

      if (resultList.Count == 0)
        return null;

      return resultList.ToArray();
    }

    /// <summary>
    /// Returns Unknown for codes that are not listed, including RM. subtype is set only for the
    /// controlled airspace codes.
    /// </summary>
    public static AirspaceType GetAirspaceTypeFromNotam(Notam notam, out string subtype)
    {
      subtype = null;

      switch (notam.Code1)
      {
        case "RD":
          return AirspaceType.DangerArea;
        case "RP":
          return AirspaceType.ProhibitedArea;
        case "RR":
        case "RT":
          return AirspaceType.RestrictedArea;
        case "RM":
          return AirspaceType.Unknown;
        case "AC":
          subtype = "CTR";
          return AirspaceType.CtrCta;
        case "AT":
          subtype = "TMA";
          return AirspaceType.CtrCta;
        case "AE":
          subtype = "CTA";
          return AirspaceType.CtrCta;
      }

      return AirspaceType.Unknown;
    }

    #endregion

    #region Properties

    public bool Resolved
    {
      get { return resolved; }
    }

    public AirspaceEntity[] Airspaces
    {
      get { return airspaces; }
    }

    #endregion

    protected abstract AirspaceEntity[] MatchCore(AirspaceManager airspaceManager);
  }
}
