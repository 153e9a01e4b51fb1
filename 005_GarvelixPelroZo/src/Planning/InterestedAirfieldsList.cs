/*
 * Keeps aerodromes in three separate public lists that callers fill directly, and reports whether
 * an aerodrome is in any of them.
 */
using Garvelix.Aviation;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Planning
{
  internal class InterestedAirfieldsList
  {
    public List<Aerodrome> FromRoute;
    public List<Aerodrome> OtherRoute;
    public List<Aerodrome> GeneralFavourites;

    public InterestedAirfieldsList()
    {
      FromRoute = new List<Aerodrome>();
      OtherRoute = new List<Aerodrome>();
      GeneralFavourites = new List<Aerodrome>();
    }

    public bool Contains(Aerodrome airfield)
    {
      // The lists are checked in order and checking stops at the first match, so an aerodrome held
      // in several lists still gives one true.
      return FromRoute.Contains(airfield) || OtherRoute.Contains(airfield) || GeneralFavourites.Contains(airfield);
    }
  }
}
