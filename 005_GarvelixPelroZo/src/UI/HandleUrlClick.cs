/*
 * Delegate that receives a clicked URL string and returns a bool.
 */
namespace Garvelix.PelroZo.UI;

internal delegate bool HandleUrlClick(string url);
