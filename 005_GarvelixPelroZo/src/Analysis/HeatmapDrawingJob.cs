using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Analysis
{
	internal class HeatmapDrawingJob
	{
		private LogCompositeFile compositeFile;

		public CancellationToken CancellationToken { get; private set; }
		public MercatorProjection Projection { get; private set; }

		static readonly int BIGGESTGAPNM = 10;

		public HeatmapDrawingJob(LogCompositeFile compositeFile, MercatorProjection projection, CancellationToken cancellationToken)
		{
			this.compositeFile = compositeFile;
			this.Projection = projection;
			this.CancellationToken = cancellationToken;
		}

		public static SphereRegion GetPreciseClippingRegion(PortableProjection projection)
		{
			RectangleF bounds = projection.GetClientBoundsInPlatformCoordinates();
			return new SphereRegion(new[] {
				projection.LocalToWorldPlatform(new PointF(bounds.X, bounds.Y)),
				projection.LocalToWorldPlatform(new PointF(bounds.Right, bounds.Y)),
				projection.LocalToWorldPlatform(new PointF(bounds.Right, bounds.Bottom)),
				projection.LocalToWorldPlatform(new PointF(bounds.X, bounds.Bottom))});
		}

		public async Task<HeatmapResult> CreateImageAsync(float penSizePixels, Progress<int> progress)
		{
			var size = Size.Ceiling(Projection.ClientBounds.Size);
			int penSizePixelsInt = (int)Math.Round(penSizePixels);

			// 32767 is the absolute max of 'short', make sure we never reach this point.
			short[,] data = new short[size.Width, size.Height];

#if DEBUG
			System.Diagnostics.Debug.WriteLine("Heatmap calculation start");
			int ticked = Environment.TickCount;
#endif

			var result = new HeatmapResult() { Projection = Projection, Region = GetPreciseClippingRegion(Projection), File = this.compositeFile };
			try
			{
				var queue = new BlockingCollection<PolylineGeometry>(50);

				var tasks = new Task[3];
				for (int i = 0; i < tasks.Length; i++)
				{
					tasks[i] = Task.Run(() => this.ProcessFlightPathQueue(queue, data, penSizePixelsInt, result, CancellationToken));
				}

				EnumerateCompositePaths(queue, this.compositeFile, result.Region, progress, CancellationToken);

				await Task.WhenAll(tasks);
			}
			catch (System.IO.IOException)
			{
				return null;
			}

#if DEBUG
			ticked = Environment.TickCount - ticked;
			System.Diagnostics.Debug.WriteLine("Heatmap calculation time: " + ticked + "ms");
#endif

			if (this.CancellationToken.IsCancellationRequested)
			{
				return null;
			}

			var heatMapColourTable = HeatmapColourTable.FromStream(typeof(HeatmapDrawingJob).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.heatmapcolourtable.bin"));

			var colouring = new HeatmapColouring(data);
			try
			{
				result.Bitmap = colouring.Colour(heatMapColourTable);
			}
			catch (OutOfMemoryException)
			{
				return null;
			}
			return result;
		}

		private void EnumerateCompositePaths(BlockingCollection<PolylineGeometry> flightPaths, LogCompositeFile compositeFile, SphereRegion region, Progress<int> progress, CancellationToken cancellationToken)
		{
			foreach (var path in compositeFile.EnumerateCompositePaths(progress, this.CancellationToken))
			{
				if (path.ClippingRegion.IntersectsWith(region))
				{
					try
					{
						flightPaths.Add(path, cancellationToken);
					}
					catch (OperationCanceledException)
					{
						break;
					}
				}
			}
			flightPaths.CompleteAdding();
		}

		private void ProcessFlightPathQueue(BlockingCollection<PolylineGeometry> flightPaths, short[,] data, int penSizePixels, HeatmapResult result, CancellationToken cancellationToken)
		{
			int width = data.GetLength(0);
			int height = data.GetLength(1);
			int[] scanlines = (penSizePixels >= 3) ? this.quarterCircleScanLineWidth(penSizePixels / 2) : null;
			var state = new ParallelHeatmapState(width * height);
			do
			{
				PolylineGeometry path;
				try
				{
					path = flightPaths.Take();
				}
				catch (InvalidOperationException)
				{
					break;
				}

				state.HadPoints.SetAll(false);
				state.Points.Clear();
				if (this.AppendPath(data, path, penSizePixels, width, height, scanlines, state, flightPaths))
				{
					lock (flightPaths)
					{
						result.FlightCount++;
						result.TotalDistance += this.MeasureLineLengthInsideClippingRegion(path.Points, result.Region);
					}
				}
			}
			while (!cancellationToken.IsCancellationRequested);
		}

		private double MeasureLineLengthInsideClippingRegion(IEnumerable<EarthPosition> positions, SphereRegion region)
		{
			double distance = 0;
			EarthPosition lastPosition = EarthPosition.Unknown;
			foreach (var position in positions)
			{
				if (region.Contains(position))
				{
					if (lastPosition != EarthPosition.Unknown)
					{
						distance += GreatCircle.CalculateDistance(lastPosition, position);
					}
					lastPosition = position;
				}
				else
				{
					lastPosition = EarthPosition.Unknown;
				}
			}
			return distance;
		}

		private class ParallelHeatmapState
		{
			public BitArray HadPoints;
			public List<Point> Points = new List<Point>();
			public ParallelHeatmapState(int numPixels)
			{
				this.HadPoints = new BitArray(numPixels);
			}
		}

		private bool AppendPath(short[,] data, PolylineGeometry geometry, int penSizePixels, int width, int height, int[] scanlines, ParallelHeatmapState state, object sync)
		{
			bool lastPointIsExternal = false;

			var geom = geometry.Points;
			Point lastPoint = new Point(0, 0);

			var cullRegion = Rectangle.Round(this.Projection.ClientBounds);
			cullRegion.Inflate(penSizePixels, penSizePixels);

			for (int i = 0; i < geom.Length; i++)
			{
				var scaled = Point.Round(this.Projection.WorldToLocal(geom[i]));
				bool thisPointIsExternal = !cullRegion.Contains(scaled);
				if (i == 0)
				{
					if (!thisPointIsExternal) // don't add the first point if it's an external point
					{
						state.Points.Add(scaled);
					}
				}
				else if ((thisPointIsExternal && !lastPointIsExternal) || (!thisPointIsExternal && lastPointIsExternal)) // only one of us is external
				{
					if (!PlotInfill(state.Points, lastPoint, scaled, (int)(Projection.RoughPixelsPerNauticalMile * BIGGESTGAPNM)))
					{
						return false;
					}
				}
				else if (!lastPointIsExternal && !thisPointIsExternal) // no-one is external
				{
					if (Math.Abs(lastPoint.X - scaled.X) > 1 || Math.Abs(lastPoint.Y - scaled.Y) > 1)
					{
						if (!PlotInfill(state.Points, lastPoint, scaled, (int)(Projection.RoughPixelsPerNauticalMile * BIGGESTGAPNM)))
						{
							return false;
						}
					}
					else
					{
						state.Points.Add(scaled);
					}
				}
				lastPoint = scaled;
				lastPointIsExternal = thisPointIsExternal;
			}

			if (state.Points.Count == 0)
			{
				return false;
			}

			foreach (Point scaled in state.Points)
			{
				if (penSizePixels == 1)
				{
					PlotPixel(data, scaled.X, scaled.Y, width, height, state.HadPoints, sync);
				}
				else if (penSizePixels == 2)
				{
					PlotPixel(data, scaled.X + 0, scaled.Y + 0, width, height, state.HadPoints, sync);
					PlotPixel(data, scaled.X + 1, scaled.Y + 0, width, height, state.HadPoints, sync);
					PlotPixel(data, scaled.X + 0, scaled.Y + 1, width, height, state.HadPoints, sync);
					PlotPixel(data, scaled.X + 1, scaled.Y + 1, width, height, state.HadPoints, sync);
				}
				else
				{
					FillCircle(data, scaled, scanlines, state.HadPoints, width, height, sync);
				}
			}
			return true;
		}

		private static bool PlotInfill(List<Point> points, Point lastPoint, Point newPoint, int pointCorruptionThreshold)
		{
			int bresenham = 0;
			foreach (var point in BresenhamLine(lastPoint.X, lastPoint.Y, newPoint.X, newPoint.Y))
			{
				points.Add(point);
				bresenham++;
			}
			return bresenham < pointCorruptionThreshold;
		}

		public static IEnumerable<Point> BresenhamLine(int x, int y, int x2, int y2)
		{
			int w = x2 - x;
			int h = y2 - y;
			int dx1 = 0, dy1 = 0; // 0, 0 is up and left
			int dx2 = 0, dy2 = 0;
			if (w < 0)
				dx1 = -1;
			else if (w > 0)
				dx1 = 1;
			if (h < 0)
				dy1 = -1;
			else if (h > 0)
				dy1 = 1;
			if (w < 0)
				dx2 = -1;
			else if (w > 0)
				dx2 = 1;
			int longest = Math.Abs(w);
			int shortest = Math.Abs(h);
			if (longest <= shortest)
			{
				longest = Math.Abs(h);
				shortest = Math.Abs(w);
				if (h < 0)
					dy2 = -1;
				else if (h > 0)
					dy2 = 1;
				dx2 = 0;
			}
			int numerator = longest >> 1;
			for (int i = 0; i <= longest; i++)
			{
				yield return new Point(x, y);

				numerator += shortest;
				if (numerator >= longest)
				{
					numerator -= longest;
					x += dx1;
					y += dy1;
				}
				else
				{
					x += dx2;
					y += dy2;
				}
			}
		}

		private static void FillCircle(short[,] data, Point point, int[] scanlines, BitArray hadPoints, int width, int height, object sync)
		{
			for (int row = 0; row < scanlines.Length; row++)
			{
				for (int i = point.X - scanlines[row]; i <= point.X + scanlines[row]; i++)
				{
					PlotPixel(data, i, point.Y, width, height, hadPoints, sync);
				}
				if (row != 0)
				{
					for (int i = point.X - scanlines[row]; i <= point.X + scanlines[row]; i++)
					{
						PlotPixel(data, i, point.Y - row, width, height, hadPoints, sync);
						PlotPixel(data, i, point.Y + row, width, height, hadPoints, sync);
					}
				}
			}
		}

		// Algorithm based on Michener's method.
		private int[] quarterCircleScanLineWidth(int radius)
		{
			int[] returnValue = new int[radius + 1];
			// Start at north
			int x = 0, y = radius;
			returnValue[y] = Math.Max(returnValue[y], x);
			returnValue[x] = Math.Max(returnValue[x], y);

			int d = 1 - radius;
			while (x < y)
			{
				x++;
				if (d < 0)
				{
					d += (2 * x) + 1;
				}
				else
				{
					y--;
					d += 2 * (x - y) + 1;
				}
				returnValue[y] = Math.Max(returnValue[y], x);
				returnValue[x] = Math.Max(returnValue[x], y);
			}
			returnValue[y] = Math.Max(returnValue[y], x);
			returnValue[x] = Math.Max(returnValue[x], y);
			return returnValue;
		}

		private static void PlotPixel(short[,] data, int x, int y, int width, int height, BitArray hadPoints, object sync)
		{
			if (x < 0 || x > width - 1 || y < 0 || y > height - 1)
			{
				return;
			}
			int offset = (y * width) + x;
			if (hadPoints[offset])
			{
				return;
			}
			hadPoints[offset] = true;
			lock (sync)
			{
				if (data[x, y] < short.MaxValue - 1)
				{
					++data[x, y];
				}
			}
		}
	}

	internal class HeatmapResult
	{
		public Bitmap Bitmap { get; set; }
		public MercatorProjection Projection { get; set; }
		public SphereRegion Region { get; set; }
		public int FlightCount { get; set; }
		public double TotalDistance { get; set; }
		public LogCompositeFile File { get; set; }
	}
}
