// The printed document base is known by two prefixes, the older SkyDemon and the newer PelroZo;
// the pair is one type, the one Drawing/Printing.cs holds.
global using PelroZoPrintDocument = Garvelix.PelroZo.Drawing.SkyDemonPrintDocument;
