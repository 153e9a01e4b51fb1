/*
 * Describes one cached composite weather grid file: its model run time, forecast time and tile
 * origin are parsed from the file name, and its pixel size is read from the grid headers only. The
 * full grid is loaded on demand through GetBitmap, covering LONSPAN degrees of longitude and
 * LATSPAN degrees of latitude from Position. CompositeTileManager builds these tiles through
 * FromFile and compares them by Timestamp, Position and Model.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace Garvelix.PelroZo.Briefing
{
  class CompositeWeatherInputTile
  {
    string file;

    DateTime model;

    DateTime timestamp;

    Point position;

    public CompositeWeatherInputTile(string file,
      DateTime model, DateTime timestamp, Point position, Size gridPixelSize)
    {
      this.file = file;
      this.model = model;
      this.timestamp = timestamp;
      this.position = position;

      GridPixelSize = gridPixelSize;
    }

    public override string ToString()
    {
      return
        model.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) + ", " +
        timestamp.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) + ", " +
        position.X.ToString() + ", " + position.Y.ToString();
    }

    /// <summary>
    /// Expects a file name of forecast time, model time, longitude, latitude, longitude span and
    /// latitude span separated by underscores. Returns null for any malformed name, a span other
    /// than 5 degrees, or unreadable headers.
    /// </summary>
    public static CompositeWeatherInputTile FromFile(string file)
    {
      // RemoveEmptyEntries makes repeated underscores count as one separator.
      string[] parts = Path.GetFileNameWithoutExtension(file).Split(
        new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

      if (parts.Length != 6)
      {
        return null;
      }
      
      DateTime model;
      if (!DateTime.TryParseExact(parts[1], "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out model))
      {
        return null;
      }

      // Parsed times are marked UTC to match the slots made by GetTimestampFromTime.
      model = DateTime.SpecifyKind(model, DateTimeKind.Utc);

      DateTime timestamp;
      if (!DateTime.TryParseExact(parts[0], "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out timestamp))
      {
        return null;
      }

      timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);

      int gridLongitude, gridLatitude, gridLongitudeSpan, gridLatitudeSpan;
      // For example, the parts "-10", "50", "5" and "5" give origin (-10, 50) with both spans 5,
      // which is accepted.
      if (!int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out gridLongitude)
        || !int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out gridLatitude)
        || !int.TryParse(parts[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out gridLongitudeSpan)
        || !int.TryParse(parts[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out gridLatitudeSpan))
      {
        return null;
      }

      if (gridLongitudeSpan != CompositeTileManager.LONSPAN || gridLatitudeSpan != CompositeTileManager.LATSPAN)
      {
        return null;
      }

      Size imageSize;

      try
      {
        using (Stream stream = System.IO.File.OpenRead(file))
        {
          // Only the headers are read here, to get the grid size without loading the data.
          var grid = Garvelix.Aviation.Weather.Forecasts.ProjectedDataGrid.LoadHeadersOnly(stream);

          imageSize = new Size(grid.Width, grid.Height);
        }
      }
      catch
      {
        return null;
      }

      return new CompositeWeatherInputTile(file, model, timestamp, 
        new Point(gridLongitude, gridLatitude), imageSize);
    }

    public string File
    {
      get { return file; }
    }

    public Garvelix.Aviation.Weather.Forecasts.ProjectedDataGrid GetBitmap(Garvelix.Aviation.Weather.Forecasts.ProjectedDataGrid reuse)
    {
      // The coverage runs from the origin across one tile span in longitude and from Position.Y to
      // Position.Y + LATSPAN in latitude.
      SphereRegion tileCoverage = SphereRegion.FromSpan(position.X, CompositeTileManager.LONSPAN, position.Y, position.Y + CompositeTileManager.LATSPAN);

      using (Stream stream = System.IO.File.OpenRead(file))
      {
        // When a grid is passed in, it is refilled from this file and the same instance is
        // returned; otherwise a new grid is loaded. The file is opened again on each call and
        // closed before returning.
        if (reuse != null)
        {
          reuse.ReplaceWith(stream, tileCoverage);

          return reuse;
        }
        else
        {
          return Garvelix.Aviation.Weather.Forecasts.ProjectedDataGrid.LoadFrom(stream, tileCoverage);
        }
      }
    }

    public DateTime Model
    {
      get { return model; }
    }

    public DateTime Timestamp
    {
      get { return timestamp; }
    }

    public Point Position
    {
      get { return position; }
    }

    public Size GridPixelSize { get; private set; }
  }
}
