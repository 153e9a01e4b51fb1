/*
 * Declares enums that classify notices by scope and traffic, and that choose which views terrain
 * clipping applies to.
 */
namespace Garvelix.Aviation;

public enum NotamScope2 : int
{
    /// <summary>
    /// An unset field of this enum defaults to zero, so it reads as Unknown.
    /// </summary>
    Unknown = 0
    , Aerodrome = 1
    , AerodromeEnroute = 2
    , Enroute = 3
    , Warning = 4
    , AerodromeWarning = 5
    , Checklist = 6
}

public enum NotamTraffic2 : int
{
    Unknown = 0
    , Ifr = 1
    , Vfr = 2
    , IfrVfr = 3
    , Checklist = 4
}

public enum TerrainClipping : byte
{
    /// <summary>
    /// An unset field of this enum defaults to zero, so it reads as LocalViewOnly.
    /// </summary>
    LocalViewOnly = 0
    , WorldViewOnly = 1
    , AllViews = 2
}
