/*
 * Keeps rendered terrain tiles on disk as PNG files. Each tile lives at
 * <cacheDirectory>/<PixelsPerMile as "f2">/<x>,<y>,<renderer>,<version>.png. Loading, saving and
 * region deletion share the ioSync lock, and I/O failures are swallowed, so callers just see a
 * missing tile. DeleteOldCachedTiles sweeps every numeric subdirectory and deletes files whose
 * names don't parse, whose version is below TerrainDrawingMetrics.codeVersion, or that were last
 * modified over 30 days ago. DeleteCachedTiles removes tiles that overlap a region, or every
 * parseable tile when the region is empty.
 */
namespace Garvelix.PelroZo.Mapping
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Globalization;
	using System.IO;
	using Garvelix.Mapping;

	internal class TerrainTileDiskCache
	{
		private string cacheDirectory;

		private object ioSync = new object();

		public TerrainTileDiskCache( string cacheDirectory )
		{
			this.cacheDirectory = cacheDirectory;
		}

		public string CacheDirectory { get { return this.cacheDirectory; } }

		public TerrainTileEntry LoadTileFromCacheIfAvailable( TerrainTileAddress tileAddress, ChartRenderer chartRenderer )
		{
			// For example, a PixelsPerMile of 12.5 gives the directory name "12.50", invariant
			// culture keeping the dot.
			string ppz = tileAddress.PixelsPerMile.ToString( "f2", CultureInfo.InvariantCulture );
			string filename = GetCacheFilenameWithoutExtension( tileAddress, chartRenderer );

			string dir = Path.Combine( this.cacheDirectory, ppz );
			string path = Path.Combine( dir, filename );

			Bitmap image = this.LoadImageFromDiskIfAvailable( path + ".png" );
			if ( image != null )
			{
				// Tiles read from disk are always marked as complete data.
				return new TerrainTileEntry( image, true, chartRenderer, tileAddress );
			}
			
			// Null when the file is missing or cannot be decoded.
			return null;
		}

		public void SaveTileToCache( TerrainTileAddress address, Bitmap image, ChartRenderer chartRenderer )
		{
			lock ( this.ioSync )
			{
				string ppz = address.PixelsPerMile.ToString( "f2", CultureInfo.InvariantCulture );

				string dir = Path.Combine( this.cacheDirectory, ppz );
				try
				{
					// If the directory cannot be created, the save is dropped silently.
					Directory.CreateDirectory( dir );
				}
				catch
				{
					return;
				}

				string filename = GetCacheFilenameWithoutExtension( address, chartRenderer );
				string path = Path.Combine( dir, filename + ".png" );

				this.SaveImageToDisk(image, path);
			}
		}

		public void DeleteOldCachedTiles()
		{
			// One projection is reused for each directory, reset to that directory's PixelsPerMile
			// so tile addresses can be rebuilt from file names.
			MercatorProjection projection = new MercatorProjection( Drawing.ScaledRendering.DotsPerInch );
			
			try
			{
				foreach ( string directory in Aviation.FileSystem.GetDirectories( this.cacheDirectory ) )
				{
					double pixelsPerMile;
					// Directories whose names are not numbers are skipped and left untouched.
					if ( double.TryParse( Path.GetFileName( directory ), NumberStyles.Float, CultureInfo.InvariantCulture, out pixelsPerMile ) )
					{
						projection.PixelsPerMile = pixelsPerMile;
						// Rounds Scale to the nearest 10000, for example 123456 → 12.3456 → 12 →
						// 120000. Math.Round rounds exact halves to even, so 125000 gives 120000.
						projection.Scale = (int) Math.Round( projection.Scale / 10000.0 ) * 10000.0;

						foreach ( string file in Directory.GetFiles( directory ) )
						{
							TerrainTileAddress address;
							int version;
							// A file name must split into exactly four comma-separated parts with
							// integer x, y and version, or the file is deleted.
							if ( !ParseFilename( file, projection, out address, out version ) )
							{
								// Could not parse the filename, so delete it to free up space
								Aviation.FileSystem.TryDeleteFile( file );
							}
							else if ( version < TerrainDrawingMetrics.codeVersion )
							{
								// The tile is with an old format, delete it to free up space
								Aviation.FileSystem.TryDeleteFile( file );
							}
							else if ( (DateTime.UtcNow - Aviation.FileSystem.GetLastModifiedUtc( file )).TotalDays > 30 )
							{
								// The tile is too old, delete it to free up space
								Aviation.FileSystem.TryDeleteFile( file );
							}
						}
					}
				}
			}
			catch ( System.IO.IOException ex )
			{
				// An I/O or access error ends the whole sweep at that point. Files already deleted
				// stay deleted and the rest stay in place.
				Debug.WriteLine( "DeleteOldCachedTiles: " + ex.ToString() );

				// Ignore
			}
			catch ( UnauthorizedAccessException ex )
			{
				Debug.WriteLine( "DeleteOldCachedTiles: " + ex.ToString() );

				// Ignore
			}
		}

		public void DeleteCachedTiles( SphereRegion region )
		{
			lock ( this.ioSync )
			{
				try
				{
					// Holding the lock keeps saves and loads out while the region is cleared.
					foreach ( string ppzDirectory in Directory.GetDirectories( this.cacheDirectory ) )
					{
						double pixelsPerMile;
						if ( double.TryParse( Path.GetFileName( ppzDirectory ), NumberStyles.Float, CultureInfo.InvariantCulture, out pixelsPerMile ) )
						{
							this.DeleteCachedTiles( ppzDirectory, pixelsPerMile, region );
						}
					}
				}
				catch
				{
					// Ignore
				}
			}
		}
		
		private void DeleteCachedTiles( string directory, double pixelsPerMile, SphereRegion region )
		{
			MercatorProjection projection = new MercatorProjection( Drawing.ScaledRendering.DotsPerInch );
			projection.PixelsPerMile = pixelsPerMile;
			projection.Scale = (int) Math.Round( projection.Scale / 10000.0 ) * 10000.0;

			foreach ( string filename in Directory.GetFiles( directory ) )
			{
				TerrainTileAddress address;
				int version;
				if ( ParseFilename( filename, projection, out address, out version ) )
				{
					// An empty region deletes every parseable tile in this directory. Unparseable
					// files are left alone here.
					if ( region.IsEmpty )
					{
						// Delete all tile data
						Aviation.FileSystem.TryDeleteFile( filename );
					}
					else
					{
						// Delete tile data for the specified region
						EarthPosition nw = projection.LocalToWorldCore( new PointF( (float) address.X * 300, (float) address.Y * 300 ) );
						EarthPosition se = projection.LocalToWorldCore( new PointF( (float) address.X * 300 + 300, (float) address.Y * 300 + 300 ) );

						// Uses the tile's north-west and south-east corners, worked out the same
						// way as TerrainTileAddress.CreateForProjection.
						SphereRegion tileRegion = new SphereRegion( new EarthPosition[] { nw, se } );
						if ( tileRegion.IntersectsWith( region ) )
						{
							Aviation.FileSystem.TryDeleteFile( filename );
						}
					}
				}
			}
		}
		
		/// <summary>
		/// For example, "3,7,rmp.abc,5.png" gives x=3, y=7 and version 5. The renderer part is not
		/// checked, and a renderer name containing a comma makes the count differ from four, so
		/// parsing fails. PixelsPerMile and Scale in the address come from the projection, not the
		/// file name.
		/// </summary>
		private static bool ParseFilename( string filename, MercatorProjection projection, out TerrainTileAddress address, out int version )
		{
			address = new TerrainTileAddress();
			version = 0;

			filename = Path.GetFileNameWithoutExtension( filename );

			string[] parts = filename.Split( ',' );
			if ( parts.Length != 4 )
			{
				return false;
			}

			int x, y;
			if ( !int.TryParse( parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x )
			  || !int.TryParse( parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y )
			  || !int.TryParse( parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out version ) )
			{
				return false;
			}

			address = TerrainTileAddress.CreateForProjection( projection, x, y );

			return true;
		}

		private static string GetCacheFilenameWithoutExtension( TerrainTileAddress address, ChartRenderer chartRenderer )
		{
			// With ShortName "abc", tile (3, 7) and code version 5, the result is "3,7,rmp.abc,5".
			// An empty ShortName gives "3,7,rmp,5".
			string chartRendererShort = "rmp";
			if ( chartRenderer.ShortName.Length > 0 )
			{
				chartRendererShort += "." + chartRenderer.ShortName;
			}

			string x = address.X.ToString( CultureInfo.InvariantCulture );
			string y = address.Y.ToString( CultureInfo.InvariantCulture );
			string v = TerrainDrawingMetrics.codeVersion.ToString( CultureInfo.InvariantCulture );

			return x + "," + y + "," + chartRendererShort + "," + v;
		}

		private bool SaveImageToDisk( Image image, string path )
		{
			try
			{
				image.Save( path, ImageFormat.Png );
				return true;
			}
			catch
			{
				return false;
			}
		}

		private Bitmap LoadImageFromDiskIfAvailable( string path )
		{
			lock ( this.ioSync )
			{
				// The existence check and the read happen under the lock, so a save running at the
				// same time cannot interleave with them.
				if ( File.Exists( path ) )
				{
					try
					{
						using ( FileStream fileStream = File.OpenRead( path ) )
						{
							using ( Image loaded = Bitmap.FromStream( fileStream ) )
							{
								// Copying into a new Bitmap lets the stream close, so the returned
								// image no longer depends on the file.
								return new Bitmap( loaded );
							}
						}
					}
					catch
					{
						// Ignore
					}
				}
			}
			
			return null;
		}
	}
}
