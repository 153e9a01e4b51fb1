/*
 * Rasterizes one page of a PDF plate file on thread-pool threads and returns the plate area,
 * cropped and rotated, through PlateRenderingFinished. Each request increments the factory's
 * version, and a worker drops its work if a newer request was made before it started or before it
 * finished. A static busy flag, polled every 100 ms, makes workers wait while another render is
 * running. The event is raised on the worker thread, and the handler receives the result, either a
 * bitmap or the caught exception.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using Garvelix.Aviation;
using TallComponents.PDF.Rasterizer;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Holds either a bitmap or an exception. Dispose frees only the bitmap, so a receiver that
	/// keeps the bitmap must not dispose the result.
	/// </summary>
	internal class PlateRenderingResult : IDisposable
	{
		private Image bitmap;
		private Exception exception;

		public PlateRenderingResult(Image bitmap)
		{
			this.bitmap = bitmap;
		}

		public PlateRenderingResult(Exception exception)
		{
			this.exception = exception;
		}

		public Image Bitmap
		{
			get
			{
				return bitmap;
			}
		}

		public Exception Exception
		{
			get
			{
				return exception;
			}
		}

		public void Dispose()
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
			}
		}
	}

	internal class RenderedPlateEventArgs : EventArgs
	{
		private GeoReferencingInformation georef;
		private Size renderSize;
		private PlateRenderingResult result;

		/// <summary>
		/// The request's georef is passed back so a receiver can tell whether the render still
		/// matches what it shows.
		/// </summary>
		public RenderedPlateEventArgs(GeoReferencingInformation georef, Size renderSize, PlateRenderingResult result)
		{
			this.georef = georef;
			this.renderSize = renderSize;
			this.result = result;
		}

		public GeoReferencingInformation Georef
		{
			get
			{
				return georef;
			}
		}

		public Size RenderSize
		{
			get
			{
				return renderSize;
			}
		}

		public PlateRenderingResult Result
		{
			get
			{
				return result;
			}
		}
	}

	internal class PlateRenderingFactory
	{
		/// <summary>
		/// busy is shared by every factory instance, while version is tracked per factory.
		/// </summary>
		private static volatile bool busy;
		private volatile int version;
		private object sync = new object();

		public event EventHandler<RenderedPlateEventArgs> PlateRenderingFinished;

		public PlateRenderingFactory()
		{
		}

		protected virtual void OnPlateRenderingFinished(RenderedPlateEventArgs e)
		{
			if (PlateRenderingFinished != null)
				PlateRenderingFinished(this, e);
		}

		public void RequestRenderedPlate(string file, GeoReferencingInformation georef, Size outputSize, bool showEntireDocument)
		{
			lock(sync)
			{
				// Incrementing and queueing under the lock ties each work item to the version it
				// was created with.
				version++;
				ThreadPool.QueueUserWorkItem(DoWork, new object[]
				{
					file,
					georef,
					outputSize,
					showEntireDocument,
					version,
				});
			}
		}

		private void DoWork(object state)
		{
			object[] args = (object[])state;
			string file = (string)args[0];
			var georef = (GeoReferencingInformation) args[1];
			var outputSize = (Size) args[2];
			bool showEntireDocument = (bool) args[3];
			int myVersion = (int)args[4];

			while (busy)
			{
				Thread.Sleep(100);
			}

			// Checked after waiting, so requests superseded during the wait never render.
			if (myVersion != version)
			{
				// too late
				return;
			}

			busy = true;
			PlateRenderingResult result;
			try
			{
				result = CreatePlateImage(file, georef, outputSize, showEntireDocument);
			}
			finally
			{
				busy = false;
			}
			
			if (result == null)
				return;

			// Checked again after rendering, because a newer request may have come in meanwhile;
			// the unused bitmap is disposed.
			lock(sync)
			{
				if (myVersion != version)
				{
					// too late
					result.Dispose();
					return;
				}
			}
			
			OnPlateRenderingFinished(new RenderedPlateEventArgs(georef, outputSize, result));
		}

		/// <summary>
		/// Any failure, such as a missing file or an out-of-range page index, is returned as an
		/// exception result, not thrown.
		/// </summary>
		private PlateRenderingResult CreatePlateImage(string file, GeoReferencingInformation georef, Size size,
			bool showEntireDocument)
		{
			try
			{
				using (Stream inputStream = new FileStream(file, FileMode.Open, FileAccess.Read))
				{
					Document document = new Document(inputStream);
					Page page = document.Pages[georef.PageIndex];

					// plateSize is the full page size needed for the plate crop to come out at the
					// requested size. For a 400×300 request with PlateWidth 0.5 and PlateHeight
					// 0.25, this gives 800×1200. Its axes are swapped for east-up and west-up
					// plates because the crop is rotated afterwards.
					SizeF plateSize = showEntireDocument ? size : new SizeF(size.Width / georef.PlateWidth, size.Height / georef.PlateHeight);
					if (georef.Orientation == GeoReferencePlateOrientation.EastUp ||
						georef.Orientation == GeoReferencePlateOrientation.WestUp)
					{
						plateSize = new SizeF(plateSize.Height, plateSize.Width);
					}

					// make a drawing surface with the exact available size of the document
					System.Drawing.SizeF pdfPageSize = new System.Drawing.SizeF(page.Width, page.Height);
					SizeF outputSize = pdfPageSize;

					// expand as necessary to make the same aspect
					float ratio = plateSize.Width / plateSize.Height;
					if (plateSize.Width > outputSize.Width)
					{
						outputSize = new SizeF(plateSize.Width, plateSize.Width / ratio);
					}
					if (plateSize.Height > outputSize.Height)
					{
						outputSize = new SizeF(plateSize.Height * ratio, plateSize.Height);
					}

					using (Bitmap renderTarget = new Bitmap((int) outputSize.Width, (int) outputSize.Height))
					{
						using (System.Drawing.Graphics graphics = Graphics.FromImage(renderTarget))
						{
							graphics.ScaleTransform(outputSize.Width / pdfPageSize.Width,
								outputSize.Height / pdfPageSize.Height);
							graphics.SmoothingMode = SmoothingMode.AntiAlias;
							int start = Environment.TickCount;
							page.Draw(graphics);
							int runTime = Environment.TickCount - start;
							Debug.WriteLine("Rendered plate in " + runTime + " ms");
						}

						// pick the relevant subset out of this document bitmap to make out target size
						var outputBitmap = new Bitmap(size.Width, size.Height);
						using (System.Drawing.Graphics graphics = Graphics.FromImage(outputBitmap))
						{
							Debug.WriteLine("Final rendering is " + georef.Orientation);

							// For rotated plates, the plate fractions are applied with the
							// rendered bitmap's axes exchanged. The ±90° rotation then turns the
							// cropped source upright within the size.Width×size.Height output.
							if (georef.Orientation == GeoReferencePlateOrientation.EastUp)
							{
								int left = (int)(georef.PlateX * outputSize.Height);
								int top = (int)((1 - georef.PlateY - georef.PlateHeight) * outputSize.Width);
								int width = (int)(georef.PlateWidth * outputSize.Height);
								int height = (int)(georef.PlateHeight * outputSize.Width);

								graphics.RotateTransform(-90f);
								graphics.DrawImage(renderTarget,
									new Rectangle(-size.Height, 0, size.Height, size.Width),
									showEntireDocument ? new Rectangle(0, 0, (int)outputSize.Width, (int)outputSize.Height)
										: new Rectangle(top, left, height, width),
									GraphicsUnit.Pixel);
							}
							else if (georef.Orientation == GeoReferencePlateOrientation.WestUp)
							{
								int left = (int)((1 - georef.PlateX - georef.PlateWidth) * outputSize.Height);
								int top = (int)(georef.PlateY * outputSize.Width);
								int width = (int)(georef.PlateWidth * outputSize.Height);
								int height = (int)(georef.PlateHeight * outputSize.Width);

								graphics.RotateTransform(90f);
								graphics.DrawImage(renderTarget,
									new Rectangle(0, -size.Width, size.Height, size.Width),
									showEntireDocument ? new Rectangle(0, 0, (int)outputSize.Width, (int)outputSize.Height)
										: new Rectangle(top, left, height, width),
									GraphicsUnit.Pixel);
							}
							else
							{
								int left = (int) (georef.PlateX * outputSize.Width);
								int top = (int) (georef.PlateY * outputSize.Height);
								int width = (int) (georef.PlateWidth * outputSize.Width);
								int height = (int) (georef.PlateHeight * outputSize.Height);

								graphics.DrawImage(renderTarget, new Rectangle(0, 0, size.Width, size.Height),
									showEntireDocument ? new Rectangle(0, 0, (int) outputSize.Width, (int) outputSize.Height)
										: new Rectangle(left, top, width, height),
									GraphicsUnit.Pixel);
							}
						}

						return new PlateRenderingResult(outputBitmap);
					}
				}
			}
			catch (Exception ex)
			{
				return new PlateRenderingResult(ex);
			}
		}
	}
}
