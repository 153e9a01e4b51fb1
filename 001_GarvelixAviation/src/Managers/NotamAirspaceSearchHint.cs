using System;
using System.IO;

namespace Garvelix.Aviation.Managers
{
  /// <summary>
  /// A search hint identifying what type of airspace should be searched for within a given volume.
  /// This type has no bearing on the exact usage hint for any identifiers, however.
  /// </summary>
  public class NotamAirspaceTypeSearchHint
  {
    /// <summary>
    /// The major type of airspace which is referred to, or unknown.
    /// </summary>
    public AirspaceType MajorType;

    /// <summary>
    /// The minor type of airspace which is referred to, or null if not known.
    /// </summary>
    public string SubType;

    /// <summary>
    /// Initializes a new instance of the <see cref="NotamAirspaceTypeSearchHint"/> class.
    /// </summary>
    /// <param name="majorType">Type of the major.</param>
    /// <param name="subType">Type of the sub.</param>
    public NotamAirspaceTypeSearchHint(AirspaceType majorType, string subType)
    {
      MajorType = majorType;
      SubType = subType;
    }

    /// <summary>
    /// An empty or null subtype prints the major type alone, for example "DangerArea" instead of
    /// "DangerArea (CTR)".
    /// </summary>
    public override string ToString()
    {
      string s = MajorType.ToString();

      if (SubType != null && SubType.Length != 0)
        s += " (" + SubType + ")";

      return s;
    }
  }

  /// <summary>
  /// A search hint that identifies one or more airspaces that have one of the given types, or one of the given identifiers
  /// </summary>
  public class NotamAirspaceSearchHint
  {
    /// <summary>
    /// The acceptable type(s) of airspace
    /// </summary>
    public NotamAirspaceTypeSearchHint AcceptableType;

    /// <summary>
    /// The acceptable airspace identifier(s), which may be null if no preference
    /// </summary>
    public string[] AcceptableIdentifiers;

    /// <summary>
    /// The acceptable airspace name fragment(s), which may be null if no preference
    /// <para/>
    /// This should be a fragment that exists in any such name
    /// </summary>
    public string[] AcceptableNames;

    /// <summary>
    /// Initializes a new instance of the <see cref="NotamAirspaceSearchHint"/> class.
    /// </summary>
    /// <param name="acceptableType">Type of the acceptable.</param>
    /// <param name="acceptableIdentifiers">The acceptable identifiers.</param>
    /// <param name="acceptableNames">The acceptable names.</param>
    public NotamAirspaceSearchHint(NotamAirspaceTypeSearchHint acceptableType, string[] acceptableIdentifiers, string[] acceptableNames)
    {
      // The type hint is required, but identifiers and names may be null. Null identifiers are
      // still read without a check by ToString.
      if (acceptableType == null)
        throw new ArgumentNullException("acceptableType");

      AcceptableType = acceptableType;
      AcceptableIdentifiers = acceptableIdentifiers;
      AcceptableNames = acceptableNames;
    }

    public override string ToString()
    {
      return "Search Hint " + AcceptableType.ToString() + ", " + string.Join(", ", AcceptableIdentifiers);
    }

    /// <summary>
    /// Accepts three letters followed by a digit, with anything after that. For example, "BGR369"
    /// qualifies and "D146" does not.
    /// </summary>
    private static bool IsAirspaceIdentifierValidIcaoIdentifier(string identifier)
    {
      if (identifier.Length < 4)
        return false;

      if (!char.IsLetter(identifier, 0) ||
        !char.IsLetter(identifier, 1) ||
        !char.IsLetter(identifier, 2) ||
        !char.IsDigit(identifier, 3))
        return false;

      return true;
    }

    private static bool AreAirspaceIdentifersAllIcaoIdentifiers(string[] identifiers)
    {
      if (identifiers == null)
        return true;
      foreach (string identifier in identifiers)
      {
        if (!IsAirspaceIdentifierValidIcaoIdentifier(identifier))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Determines whether the specified airspace is an exact match for this search spec
    /// </summary>
    /// <param name="airspace">The airspace.</param>
    /// <returns>
    ///     <c>true</c> if it is a match; otherwise, <c>false</c>.
    /// </returns>
    public bool IsMatch(AirspaceEntity airspace)
    {
      if (AcceptableType != null)
      {
        if (AcceptableType.MajorType != AirspaceType.Unknown)
        {
          // The type is checked unless there is exactly one identifier and IcaoEntity does not
          // accept it as valid.
          bool checkType = AcceptableIdentifiers == null || AcceptableIdentifiers.Length != 1 || IcaoEntity.IsValidIdentifier(AcceptableIdentifiers[0]);

          if (checkType)
          {
            // Normally we check the subtype if any were specified, which is normally a good idea
            // The exception is with Danger and Restricted airspace, where we often get NOTAMs like
            // "BGR369 DECLARED TEMPORARY DANGER AREA" when there are in fact indentifiers like DBGR369
            // That's why we also check whether the identifiers are ICAO identifiers
            bool checkSubType = AcceptableType.SubType != null;

            if (AcceptableType.MajorType == AirspaceType.DangerArea && AreAirspaceIdentifersAllIcaoIdentifiers(AcceptableIdentifiers))
              checkSubType = false;
            if (AcceptableType.MajorType == AirspaceType.RestrictedArea && AreAirspaceIdentifersAllIcaoIdentifiers(AcceptableIdentifiers))
              checkSubType = false;

            // If the major type doesn't match, it can't be a match
            // If we want to check the subtype, and the subtype doesn't match it can't be a match
            if (airspace.Type != AcceptableType.MajorType || (checkSubType && airspace.SubType != AcceptableType.SubType))
              return false;
          }
        }
      }

      // A hint with no identifiers never matches. Passing the type test alone is not enough.
      if (AcceptableIdentifiers != null && AcceptableIdentifiers.Length > 0)
      {
        // If the airspace identifier is not one we're looking for, it can't be a match
        bool found = false;
        foreach (string id in AcceptableIdentifiers)
        {
          if (StringComparer.InvariantCultureIgnoreCase.Compare(airspace.Identifier, id) == 0)
          {
            found = true;
            break;
          }
        }

        if (found)
          return true;
      }

      return false;
    }

    /// <summary>
    /// The field order must match Deserialize exactly. Counts are written as bytes, so more than
    /// 255 identifiers or names would wrap. A null SubType is written as an empty string.
    /// </summary>
    public void Serialize(BinaryWriter writer)
    {
      writer.Write((byte)AcceptableType.MajorType);
      writer.Write(AcceptableType.SubType ?? string.Empty);

      if (AcceptableIdentifiers != null)
      {
        writer.Write((byte)AcceptableIdentifiers.Length);
        foreach (string identifier in AcceptableIdentifiers)
          writer.Write(identifier);
      }
      else
        writer.Write((byte)0);

      if (AcceptableNames != null)
      {
        writer.Write((byte)AcceptableNames.Length);
        foreach (string name in AcceptableNames)
          writer.Write(name);
      }
      else
        writer.Write((byte)0);
    }

    public static NotamAirspaceSearchHint Deserialize(BinaryReader reader)
    {
      AirspaceType type = (AirspaceType)reader.ReadByte();
      string subType = reader.ReadString();

      string[] identifiers = new string[reader.ReadByte()];
      for (int i = 0; i < identifiers.Length; i++)
        identifiers[i] = reader.ReadString();

      // Names are read only to advance the stream and are not kept, so a round trip drops
      // AcceptableNames.
      byte count = reader.ReadByte();
      for (int i = 0; i < count; i++)
        reader.ReadString();

      NotamAirspaceTypeSearchHint typeSearch = new NotamAirspaceTypeSearchHint(type, subType);

      return new NotamAirspaceSearchHint(typeSearch, identifiers, null);
    }
  }
}
