// The older names of Mapping classes that some callers still use, joined to the classes that
// serve them.
global using QuickHitTestResults = Garvelix.PelroZo.Mapping.MapHitTestResults;
global using HitTestResult = Garvelix.PelroZo.Mapping.MapHitTestResults;
global using PelroZoWaypointSymbol = Garvelix.PelroZo.Mapping.SkyDemonWaypointSymbol;
global using FullLegModel = Garvelix.Aviation.RhumbLineLegFlightModel;
global using PelroZoRenderSession = Garvelix.PelroZo.Mapping.SkyDemonRenderSession;
global using PelroZoBaseChartRenderer = Garvelix.PelroZo.Mapping.SkyDemonBaseChartRenderer;
global using SkyDemonUKChartRenderer = Garvelix.PelroZo.Mapping.PelroZoUKChartRenderer;
global using UkCaaChartRenderer = Garvelix.PelroZo.Mapping.PelroZoUKChartRenderer;
global using PelroZoGroundCoverChartRenderer = Garvelix.PelroZo.Mapping.SkyDemonGroundCoverChartRenderer;
global using WarningsMapOverlay = Garvelix.PelroZo.Navigation.WarningsOverlay;
global using PelroZo1ChartRenderer = Garvelix.PelroZo.Mapping.SkyDemon1ChartRenderer;
