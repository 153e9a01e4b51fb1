/*
 * Adds to the base polyline a marker size that is set at construction and then only read.
 */
namespace Garvelix.Mapping;

public class DirectionalPolylineGeometry : PolylineGeometry
{
	private float markerSize;

	public DirectionalPolylineGeometry(EarthPosition[] points, float markerSize)
		: base(points)
	{
		this.markerSize = markerSize;
	}

	public float MarkerSize
	{
		get { return this.markerSize; }
	}
}
