global using PelroZoRenderSession = Garvelix.PelroZo.Mapping.SkyDemonRenderSession;
global using PelroZoBaseChartRenderer = Garvelix.PelroZo.Mapping.SkyDemonBaseChartRenderer;
global using SkyDemonUKChartRenderer = Garvelix.PelroZo.Mapping.PelroZoUKChartRenderer;
global using UkCaaChartRenderer = Garvelix.PelroZo.Mapping.PelroZoUKChartRenderer;
global using PelroZoGroundCoverChartRenderer = Garvelix.PelroZo.Mapping.SkyDemonGroundCoverChartRenderer;
