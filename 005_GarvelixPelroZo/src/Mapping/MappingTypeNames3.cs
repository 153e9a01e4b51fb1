global using WarningsMapOverlay = Garvelix.PelroZo.Navigation.WarningsOverlay;
global using PelroZo1ChartRenderer = Garvelix.PelroZo.Mapping.SkyDemon1ChartRenderer;
