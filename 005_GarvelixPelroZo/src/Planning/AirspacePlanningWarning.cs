/*
 * Yellow warning for an airspace the route penetrates. It starts with one penetration and can grow
 * to cover several pieces of similar airspace, which the provision service appends through
 * PenetratedAirspaces. Its action gathers the geometry of every piece and asks the highlighting
 * service to show them all in one request.
 */
namespace Garvelix.PelroZo.Planning
{
    using System.Collections.Generic;
    using Garvelix.Aviation;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Drawing;

    internal class AirspacePlanningWarning : PlanningWarning
    {
        private List<PassedGeometryEntity<AirspaceEntity>> penetratedAirspaces;
        private double startBufferDistance;

        public AirspacePlanningWarning(PassedGeometryEntity<AirspaceEntity> penetratedAirspace, double startBufferDistance)
            : base(string.Empty, SkyDemonColorTable.YellowWarningColors)
        {
            this.penetratedAirspaces = new List<PassedGeometryEntity<AirspaceEntity>>();
            this.penetratedAirspaces.Add(penetratedAirspace);
            this.startBufferDistance = startBufferDistance;
        }

        /// <summary>
        /// Returns the live list, so pieces the provision service appends after construction become
        /// part of this warning's highlight.
        /// </summary>
        public List<PassedGeometryEntity<AirspaceEntity>> PenetratedAirspaces
        {
            get { return this.penetratedAirspaces; }
        }

        public override bool IsTheSameAs(PlanningWarning warning)
        {
            if (!base.IsTheSameAs(warning))
            {
                return false;
            }

            AirspacePlanningWarning typedWarning = warning as AirspacePlanningWarning;

            if (typedWarning == null)
            {
                return false;
            }

            // Compares the lists by reference, so only a warning that shares this very list counts
            // as the same.
            return this.penetratedAirspaces == typedWarning.penetratedAirspaces;
        }

        public override void PerformAction(ApplicationEnvironment environment)
        {
            if (this.penetratedAirspaces.Count == 0)
            {
                return;
            }

            List<Geometry> geometries = new List<Geometry>();

            foreach (PassedGeometryEntity<AirspaceEntity> warnedAirspace in this.penetratedAirspaces)
            {
                // Every collected piece adds its geometry to one list, so all of them are
                // highlighted together.
                geometries.AddRange(AirspacePlanningWarning.GetAirspaceGeometries(environment.DataManager, warnedAirspace.Airspace));
            }

            environment.HighlightingService.RequestHighlight(null, geometries);
        }

        /// <summary>
        /// Yields just the airspace's own geometry as a one-item sequence, which the caller appends
        /// with AddRange.
        /// </summary>
        public static IEnumerable<Geometry> GetAirspaceGeometries(DataManager dataManager, AirspaceEntity airspace)
        {
            yield return airspace.Geometry;
        }
    }
}
