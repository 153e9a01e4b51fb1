using System;
using System.Drawing;
using System.Threading;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// One render of the map: the projection to draw, the kind of render and the size of the image
	/// in pixels. A render checks CancellationTokenSource2 between entities and stops once it is
	/// cancelled.
	/// </summary>
	internal class MapRenderJob : IDisposable
	{
		public MapRenderJob(PortableProjection projection, MapRenderJobFlags flags, Size pixelSize)
		{
			Projection = projection;
			Flags = flags;
			PixelSize = pixelSize;
			CancellationTokenSource2 = new CancellationTokenSource();
		}

		public PortableProjection Projection { get; private set; }

		public MapRenderJobFlags Flags { get; private set; }

		public Size PixelSize { get; private set; }

		public CancellationTokenSource CancellationTokenSource2 { get; private set; }

		public bool IsRenderAhead
		{
			get { return (Flags & MapRenderJobFlags.RenderAhead) == MapRenderJobFlags.RenderAhead; }
		}

		public virtual void Dispose()
		{
			CancellationTokenSource2.Dispose();
		}
	}

	/// <summary>
	/// A render into an off-screen buffer of a window, from which the finished image is taken.
	/// The buffer is released with the job.
	/// </summary>
	internal class WindowsMapRenderJob : MapRenderJob
	{
		public WindowsMapRenderJob(PortableProjection projection, MapRenderJobFlags flags, Size pixelSize, BufferedGraphics bufferedGraphics)
			: base(projection, flags, pixelSize)
		{
			BufferedGraphics = bufferedGraphics;
		}

		public BufferedGraphics BufferedGraphics { get; private set; }

		public override void Dispose()
		{
			if (BufferedGraphics != null)
			{
				BufferedGraphics.Dispose();
				BufferedGraphics = null;
			}
			base.Dispose();
		}
	}
}
