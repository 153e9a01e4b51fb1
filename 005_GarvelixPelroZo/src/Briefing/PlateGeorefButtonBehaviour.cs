/*
 * Controls whether and when a plate row offers a georeferenced view.
 */
namespace Garvelix.PelroZo.Briefing
{
    internal enum PlateGeorefButtonBehaviour
    {
        AlwaysHide,
        ShowWhenAvailable,
        AlwaysGeoref
    }
}
