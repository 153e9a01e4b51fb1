/*
 * Writes a journey's turning points to an ASCII RTE route file, one line per point, and reports
 * that import is not supported. Each line has a fixed "R 099" prefix, a zero-based three-digit
 * sequence number, a name padded to nine characters and the position in decimal minutes. The name
 * comes from a waypoint found at or near the point, or a numbered MISC label when none is found.
 */
using System.IO;

namespace Garvelix.PelroZo.IO
{
  class RteFileImportExport : FileImportExportBase
  {
    public override string[] Extensions
    {
      get
      {
        return new string[] { "RTE" };
      }
    }

    public override string Name
    {
      get
      {
        return "RTE";
      }
    }

    public override void ExportTo(string filename, Stream stream, Aviation.Journey journey, Aviation.DataManager dataManager, string creator)
    {
      Aviation.Managers.WaypointManager waypoints = dataManager.WaypointManager;

      // RTE files are ASCII
      using (StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.ASCII))
      {
        int waypointCount = 0;
        int miscWaypointCount = 1;

        foreach (Aviation.Turningpoint t in journey.AllTurningpoints)
        {
          // The sequence number is zero-padded to three digits, so the eighth point is written as
          // "007".
          writer.Write("R 099 " + waypointCount.ToString("000", System.Globalization.CultureInfo.InvariantCulture) + " ");

          string name;
          Aviation.Waypoint w = waypoints.ResolveOrFindCloseWaypoint(t.Position);
          if (w != null)
          {
            // The identifier is preferred over the name, and either is cut to at most nine
            // characters.
            if (w.Identifier.Length > 0)
              name = w.Identifier.Substring(0, System.Math.Min(w.Identifier.Length, 9));
            else
              name = w.Name.Substring(0, System.Math.Min(w.Name.Length, 9));
          }
          else
          {
            // This counter starts at 1 and only advances for unmatched points, so they become
            // MISC1, MISC2 and so on, separate from the sequence number.
            name = "MISC" + miscWaypointCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            miscWaypointCount++;
          }

          // Padding keeps the name column exactly nine wide, so "EGKA" gains five spaces and the
          // position always starts at the same column.
          if (name.Length < 9)
            name = name + new string(' ', 9 - name.Length);
          writer.Write(name + " ");

          writer.Write(ExporterUtilities.ConvertPositionToDecimalMinutes(t.Position));
          // The CRLF line ending is written explicitly, so it does not depend on the platform's
          // default.
          writer.Write("\r\n");
          waypointCount++;
        }
      }
    }

    public override bool CanImport
    {
      get { return false; }
    }
  }
}
