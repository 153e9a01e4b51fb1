
/*
 * Bundles the projection and content scale factor for one map render with a cancellation token
 * created fresh for each instance.
 */
namespace Garvelix.PelroZo.Mapping
{
	internal class RendingPender
	{
		public MercatorProjection Projection;
		public float ContentScaleFactor;
		public MapRenderCancellationToken CancellationToken;

		public RendingPender(MercatorProjection projection, float contentScaleFactor)
		{
			Projection = projection;
			ContentScaleFactor = contentScaleFactor;
			CancellationToken = new MapRenderCancellationToken();
		}
	}
}
