// The drawing types are known by two prefixes, the older SkyDemon and the newer PelroZo; each pair
// is one type, the fuller of the two.
global using PelroZoBrush = Garvelix.PelroZo.Drawing.SkyDemonBrush;
global using PelroZoSolidBrush = Garvelix.PelroZo.Drawing.SkyDemonSolidBrush;
global using PelroZoHatchBrush = Garvelix.PelroZo.Drawing.SkyDemonHatchBrush;
global using PelroZoHatchStyle = Garvelix.PelroZo.Drawing.SkyDemonHatchStyle;
global using SkyDemonPen = Garvelix.PelroZo.Drawing.PelroZoPen;
global using SkyDemonDashStyle = Garvelix.PelroZo.Drawing.PelroZoDashStyle;
global using SkyDemonColorTable = Garvelix.PelroZo.Drawing.PelroZoColorTable;
global using PelroZoLabel = Garvelix.PelroZo.Drawing.SkyDemonLabel;
global using SkyDemonLabelStyle = Garvelix.PelroZo.Drawing.PelroZoLabelStyle;
