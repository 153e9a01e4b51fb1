// The older names of Mapping classes that some callers still use, joined to the classes that
// serve them.
global using QuickHitTestResults = Garvelix.PelroZo.Mapping.MapHitTestResults;
global using HitTestResult = Garvelix.PelroZo.Mapping.MapHitTestResults;
global using PelroZoWaypointSymbol = Garvelix.PelroZo.Mapping.SkyDemonWaypointSymbol;
global using FullLegModel = Garvelix.Aviation.RhumbLineLegFlightModel;
