using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
  /// <summary>
  /// Represents a NOTAM that only refers to existing airspace, without providing any graphical representation
  /// </summary>
  public class NotamHintedReferenceToExistingAirspace : NotamReferenceToExistingAirspace
  {
    private NotamAirspaceSearchHint[] searchHints;

    public NotamHintedReferenceToExistingAirspace(Notam notam, NotamAirspaceSearchHint[] searchHints)
        : base(notam, GraphicalNotamOriginalAction.HideOriginal)
    {
      // At least one hint is required, so IsLegacy can index element 0 safely.
      if (searchHints == null || searchHints.Length < 1)
        throw new ArgumentException();

      this.searchHints = searchHints;
    }

    /// <summary>
    /// Wraps bare identifiers in a single hint of type Unknown. IsMatch then skips the type check,
    /// and IsLegacy reports true.
    /// </summary>
    public static NotamHintedReferenceToExistingAirspace LegacyFromIdentifersOnly(Notam notam, string[] identifiers)
    {
      NotamAirspaceSearchHint hint = new NotamAirspaceSearchHint(
        new NotamAirspaceTypeSearchHint(AirspaceType.Unknown, string.Empty), identifiers, null);

      return new NotamHintedReferenceToExistingAirspace(notam, new NotamAirspaceSearchHint[] { hint });
    }

    public bool IsLegacy
    { 
      get
      {
        return searchHints.Length == 1 && searchHints[0].AcceptableType.MajorType == AirspaceType.Unknown;
      }
    }

    #region General methods

    /// <summary>
    /// Explicitly resolves the correct airspace entity
    /// </summary>
    protected override AirspaceEntity[] MatchCore(AirspaceManager airspaceManager)
    {
      // Big margin to account for NOTAMs being specified for circular things off-region
      // Allow airspaces up to 20 NM outside the NOTAM (diameter of 40)
      SphereRegion searchRegion = Notam.ClippingRegion.InflateNauticalMiles(20);

      // Get the list of airspaces
      return NotamHintedReferenceToExistingAirspace.PerformSearch(airspaceManager, searchRegion, searchHints);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the search hints.
    /// </summary>
    /// <value>The search hints.</value>
    public NotamAirspaceSearchHint[] SearchHints
    {
      get { return searchHints; }
    }

    public override string Description
    {
      get
      {
        string[] descs = new string[searchHints.Length];
        for (int i = 0; i < descs.Length; i++)
          descs[i] = searchHints[i].ToString();

        return "Reference to " + string.Join(", ", descs);
      }
    }

    #endregion
  }
}
