namespace Garvelix.Mapping
{
    /// <summary>
    /// Winding order of a polygon's vertices.
    /// </summary>
    public enum PolygonDirection
    {
        Clockwise,
        Anticlockwise
    }
}
