global using WarningsMapOverlay = Garvelix.PelroZo.Navigation.WarningsOverlay;
