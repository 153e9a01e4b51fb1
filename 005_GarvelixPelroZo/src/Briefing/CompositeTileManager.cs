/*
 * Keeps the list of composite weather input tiles found in the cache folder, and maps times and
 * positions onto the 15-minute slots and 5-degree tile grid used to look them up.
 * NotifyCacheFolderContentsChanged rescans the folder, deletes tiles whose forecast time is at
 * least 6 hours old, keeps only the newest model run for each slot and position, and drops entries
 * whose file has gone. TileAvailabilityChanged is raised only when that list actually changed.
 * CompositeWhatsHereData holds values found at a point, with NaN meaning not set.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Garvelix.PelroZo.Briefing
{
  class CompositeWhatsHereData
  {
    public DateTime Model;
    public DateTime Timestamp;

    public float CeilingFeet = float.NaN;
    public float TopsFeet = float.NaN;
    public float VisibilityMetres = float.NaN;
    public bool TopsSpecified = false;

    /// <summary>
    /// The values that are set: ceiling, visibility and (when specified) tops, then the time of
    /// the forecast and of its model run.
    /// </summary>
    public override string ToString()
    {
      FormattingOptions formatting = FormattingOptions.Default;
      List<string> values = new List<string>();
      if (!float.IsNaN(CeilingFeet))
        values.Add(Properties.LanguageStrings.LabelCeiling + " " + formatting.FormatVerticalDistance(CeilingFeet, true));
      if (!float.IsNaN(VisibilityMetres))
        values.Add(Properties.LanguageStrings.LabelVisibility + " " + formatting.FormatVisibility(VisibilityMetres));
      if (TopsSpecified && !float.IsNaN(TopsFeet))
        values.Add("Tops " + formatting.FormatVerticalDistance(TopsFeet, true));
      values.Add(formatting.FormatDateTime(Timestamp) + " (model " + formatting.FormatDateTime(Model) + ")");
      return string.Join(", ", values);
    }
  }

  class CompositeTileManager
  {
    string cacheFolder;

    List<CompositeWeatherInputTile> tiles;

    public event EventHandler TileAvailabilityChanged;

    public CompositeTileManager()
    {
      this.cacheFolder = Path.Combine(StorageServices.Instance.CachePath, "CompositeCache");
      this.tiles = new List<CompositeWeatherInputTile>();

      // This first scan runs before anyone can subscribe, so the initial load raises the event for
      // no one.
      NotifyCacheFolderContentsChanged();
    }

    protected virtual void OnTileAvailabilityChanged(EventArgs e)
    {
      TileAvailabilityChanged?.Invoke(this, e);
    }

    public static readonly SphereRegion CoveredRegion = SphereRegion.FromSpan(-25, 65, 26.75, 70);

    public const int LONSPAN = 5;
    public const int LATSPAN = 5;

    private static bool ShouldCachedTileBeDeleted(TimeSpan age)
    {
      // Age is measured from the forecast timestamp, so a tile for a future time has a negative
      // age and is kept.
      return age.TotalHours >= 6;
    }

    public static DateTime GetTimestampFromTime(DateTime time)
    {
      // according to the API specification, we must use start/end times that are divisible by 15
      var model = time;

      // Rounds down to the start of the 15-minute slot and marks the result UTC whatever the
      // input's kind. For example, 10:37 gives 37 / 15 = 2 slots, which is 10:30.
      var timestamp = model.Date;

      int minCount = (int)(model.Subtract(model.Date).TotalMinutes / 15);

      timestamp = timestamp.AddMinutes(minCount * 15);

      timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);

      return timestamp;
    }

    public static Point GetTilePositionFromPosition(EarthPosition position)
    {
      // Floors to the tile origin. For example, longitude -7.3 gives floor(-1.46) = -2, so -10,
      // and latitude 52.8 gives floor(10.56) = 10, so 50, making (-10, 50).
      return new Point(
        (int)Math.Round(Math.Floor(position.LongitudeInDegrees / LONSPAN) * LONSPAN),
        (int)Math.Round(Math.Floor(position.LatitudeInDegrees / LATSPAN) * LATSPAN));
    }
     
    public static IEnumerable<Point> GetTilePositionsFromPosition(EarthPosition position)
    {
      return GetTilePositionsFromRegion(new SphereRegion(position, 75));
    }

    /// <summary>
    /// Evaluated lazily. It yields nothing when the region misses CoveredRegion; otherwise it
    /// yields every tile origin from the floored region bounds, clamped so that the first tile
    /// starts no earlier than the covered region and the last starts one span before its far edge.
    /// </summary>
    public static IEnumerable<Point> GetTilePositionsFromRegion(SphereRegion clippingRegion)
    {
      if (!CoveredRegion.IntersectsWith(clippingRegion))
      {
        yield break;
      }

      int startLon = (int)Math.Floor(clippingRegion.LongitudeStart / LONSPAN) * LONSPAN;
      int finishLon = (int)Math.Floor((clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan) / LONSPAN) * LONSPAN;

      int startLat = (int)Math.Floor(clippingRegion.FurthestSouth / LATSPAN) * LATSPAN;
      int finishLat = (int)Math.Floor((clippingRegion.FurthestNorth) / LATSPAN) * LATSPAN;

      startLon = Math.Max(startLon, (int)Math.Round(CoveredRegion.LongitudeStart));
      finishLon = Math.Min(finishLon, (int)Math.Round(CoveredRegion.LongitudeStart + CoveredRegion.LongitudeSpan) - LONSPAN);

      startLat = Math.Max(startLat, (int)Math.Floor(CoveredRegion.FurthestSouth / LATSPAN) * LATSPAN);
      finishLat = Math.Min(finishLat, (int)Math.Round(CoveredRegion.FurthestNorth) - LATSPAN);
      
      for (int lon = startLon; lon <= finishLon; lon += LONSPAN)
      {
        // Each longitude passes through BearingUtilities.Normalize180 before it is yielded, so a
        // region crossing the 180 degree meridian still produces origins in the range the tiles
        // use.
        int fixedLon = (int)Math.Round(BearingUtilities.Normalize180(lon));

        for (int lat = startLat; lat <= finishLat; lat += LATSPAN)
        {
          yield return new Point(fixedLon, lat);
        }
      }
    }

    public string CacheFolder
    {
      get { return cacheFolder; }
    }

    public IEnumerable<CompositeWeatherInputTile> AllTiles
    {
      get { return tiles; }
    }

    public IEnumerable<CompositeWeatherInputTile> GetTilesForTimestamp(DateTime timestamp)
    {
      foreach (var tile in tiles)
      {
        // DateTime equality compares ticks and ignores Kind, so the timestamp must fall exactly on
        // the slot.
        if (tile.Timestamp == timestamp)
        {
          yield return tile;
        }
      }
    }

    public CompositeWeatherInputTile GetTileForTimestamp(DateTime timestamp, Point tilePosition)
    {
      foreach (var tile in tiles)
      {
        if (tile.Timestamp == timestamp && tile.Position == tilePosition)
        {
          return tile;
        }
      }

      return null;
    }

    public void NotifyCacheFolderContentsChanged()
    {
      bool changed = false;

      foreach (string file in FileSystem.GetFiles(CacheFolder, "*.bin"))
      {
        // Files whose names or headers cannot be read give null; they are skipped and left on
        // disk.
        var tile = CompositeWeatherInputTile.FromFile(file);

        if (tile != null)
        {
          if (ShouldCachedTileBeDeleted(DateTime.UtcNow - tile.Timestamp))
          {
            // get rid of old tile
            FileSystem.TryDeleteFile(file);
          }
          else
          {
            var oldTile = GetTileForTimestamp(tile.Timestamp, tile.Position);

            if (oldTile == null)
            {
              tiles.Add(tile);
              changed = true;
            }
            else if (oldTile.Model < tile.Model)
            {
              // use this one instead
              tiles.Remove(oldTile);
              tiles.Add(tile);
              changed = true;
            }
          }
        }
      }

      // Also removes a listed tile whose file the age check above has just deleted, because that
      // file is no longer found.
      for (int i = tiles.Count - 1; i >= 0; i--)
      {
        if (!FileSystem.FileExists(tiles[i].File))
        {
          tiles.RemoveAt(i);
          changed = true;
        }
      }

      if (changed)
      {
        OnTileAvailabilityChanged(EventArgs.Empty);
      }
    }
  }
}
