/*
 * Builds a table row for a waypoint from its friendly name with identifier, a detail line that
 * depends on its kind, and its map icon at the table's ideal height. GetDetailText tests the
 * waypoint kinds in a fixed order. It uses the data manager to resolve aerodromes by ICAO
 * identifier and to find which loaded chart contains a town. The waypoint is kept so callers can
 * read it back.
 */
using Android.Graphics;

using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;
using System;

namespace Garvelix.PelroZo.Mapping
{
    internal class WaypointTableViewItem : TableViewDetailItem
    {
        private Waypoint waypoint;

        public event EventHandler AccessoryClicked;

        public WaypointTableViewItem(Waypoint waypoint, DataManager dataManager) : base(waypoint.FriendlyNameAndIdentifier, string.Empty)
        {
            this.waypoint = waypoint;

            this.Detail = GetDetailText(waypoint, dataManager);

            this.Image = ExampleMapImages.GetImageForTableView(waypoint, SimpleTableViewController.IdealImageHeight);
        }

        public Waypoint Waypoint
        {
            get { return waypoint; }
        }

        protected virtual void OnAccessoryClicked(EventArgs e)
        {
            if (AccessoryClicked != null)
                AccessoryClicked(this, e);
        }

        private string GetDetailText(Waypoint waypoint, DataManager dataManager)
        {
            Aerodrome aerodrome = waypoint as Aerodrome;

            if (aerodrome != null)
            {
                // Aerodromes show the ICAO identifier and the elevation, joined by ", " only when
                // both exist; e.g. identifier ABCD with an elevation gives "ABCD, Elev " and the
                // formatted height, and no identifier gives just "Elev " and the height.
                string result = aerodrome.IcaoEntity != null ? aerodrome.IcaoEntity.Identifier : string.Empty;

                if (aerodrome.HasElevation)
                    result = result + (result.Length > 0 ? ", " : string.Empty) + "Elev " + FormattingOptions.Default.FormatVerticalDistance(aerodrome.Elevation);

                return result;
            }

            VisualReportingPoint vrp = waypoint as VisualReportingPoint;

            if (vrp != null)
            {
                string result = Obstruction.GetFriendlyEnum(typeof(ReportingPointType), vrp.Type);

                // Associated entities are listed after " for ". Each one is shown as an
                // aerodrome's name and identifier when it is a valid ICAO identifier the aerodrome
                // manager finds, and otherwise as its raw text.
                if (!string.IsNullOrEmpty(vrp.AssociatedEntityRaw))
                {
                    string[] identifiers = vrp.GetAssociatedEntities();
                    string[] names = new string[identifiers.Length];

                    for (int i = 0; i < identifiers.Length; i++)
                    {
                        aerodrome = IcaoEntity.IsValidIdentifier(identifiers[i]) ? dataManager.WaypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(identifiers[i])) : null;

                        names[i] = aerodrome != null ? aerodrome.FriendlyNameAndIdentifier : identifiers[i];
                    }

                    result += " for " + string.Join(", ", names);
                }

                return result;
            }

            RadioAid radioAid = waypoint as RadioAid;

            // The frequency has three decimals and at least three integer digits, so 98.5 becomes
            // "098.500".
            if (radioAid != null)
                return radioAid.Frequency.ToString("000.000");

            UserWaypoint userWaypoint = waypoint as UserWaypoint;

            if (userWaypoint != null)
                return FormattingOptions.Default.FormatPosition(userWaypoint.Position);

            Town town = waypoint as Town;

            if (town != null)
                return FindTownCountry(town, dataManager);

            // Instrument reporting points always read as the Instrument reporting-point type.
            if (waypoint is InstrumentReportingPoint)
                return Obstruction.GetFriendlyEnum(typeof(ReportingPointType), ReportingPointType.Instrument);

            return string.Empty;
        }

        private string FindTownCountry(Town town, DataManager dataManager)
        {
            // Searches every town in every loaded chart and returns the name of the first chart
            // whose town package holds a town equal by == to this one, or an empty string if none
            // does.
            foreach (LoadedChartFile chart in dataManager.ChartLoader.GetLoadedCharts())
                foreach (EntityPackageBase package in chart.EntityPackages)
                {
                    EntityPackage<Town> typedPackage = package as EntityPackage<Town>;

                    if (typedPackage == null)
                        continue;

                    foreach (Town t in typedPackage.Entities)
                    {
                        if (t == town)
                            return chart.Chart.Name;
                    }
                }

            return string.Empty;
        }
    }
}
