/*
 * Loads map geography for one clipping region and scale on the calling thread, then passes the
 * result to FinishedLoading listeners. Go walks every loaded chart and opens its file only when a
 * scenery file passes the region and scale test. LoadFromPackedFile picks a reader by the embedded
 * file's name suffix and appends shapes and points to lists shared across all charts. After all
 * charts are read, both lists are sorted by map layer and wrapped in packages for
 * GeographyEntityEventArgs. Cancel, which may come from another thread, makes Go return early
 * without raising the event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
    // Wrapper class around a geography loader that loads objects for a single (possibly complex region)
    // Objects loaded in the foreground with no progress indicator
    internal class RegionalGeographyLoader
    {
        // Data massaged on input to constructor that define what is being loaded
        SphereRegion clippingRegion;
        /// <summary>
        /// Enumerated once per Go call; each chart contributes its own scenery files.
        /// </summary>
        IEnumerable<LoadedChartFile> loadedCharts;
        /// <summary>
        /// Map scale used both to choose scenery files and, in AdjustRoadRailwayPackage, to decide
        /// whether roads and railways are background.
        /// </summary>
        float scale;

        // Progress output
        volatile bool cancelled;

        // Parameters for loads
        ChartLoadingEnvironment loadingEnvironment;

        // Processing stage
        bool raiseMapDataChangedEvent;

        // Event fired when all loads complete
        public event EventHandler<GeographyEntityEventArgs> FinishedLoading;

        public RegionalGeographyLoader(SphereRegion clippingRegion,
                                       IEnumerable<LoadedChartFile> loadedCharts,
                                       float scale,
                                       ChartLoadingEnvironment loadingEnvironment,
                                       bool raiseMapDataChangedEvent)
        {
            // An empty region is rejected up front and reported as ArgumentNullException under the
            // parameter name.
            if (clippingRegion.IsEmpty)
            {
                throw new ArgumentNullException("clippingRegion");
            }

            this.clippingRegion = clippingRegion;
            this.loadedCharts = loadedCharts;
            this.scale = scale;
            this.loadingEnvironment = loadingEnvironment;
            this.raiseMapDataChangedEvent = raiseMapDataChangedEvent;
        }

        protected virtual void OnFinishedLoading(GeographyEntityEventArgs e)
        {
            // Skipped when nothing is subscribed, so a load with no listener simply discards its
            // results.
            if (FinishedLoading != null)
            {
                FinishedLoading(this, e);
            }
        }

        public void Cancel()
        {
            // Only sets the volatile flag; Go sees it after the current embedded file has finished
            // loading, not partway through a read.
            cancelled = true;
        }

        public void Go()
        {
            // Both lists collect entities from all charts and files before sorting; 100 is only
            // the starting capacity.
            List<GeographyEntity> shapeGeography = new List<GeographyEntity>(100);
            List<PointGeography> pointGeography = new List<PointGeography>(100);

            int loadStartTime = Environment.TickCount;           

            foreach (LoadedChartFile chartFile in loadedCharts)
            {
                bool allowLegacyTerrainLoad = ShouldAllowLegacyTerrainLoad(chartFile.SceneryFiles);

                // Opened lazily, so a chart with no matching scenery file never opens its file on
                // disk.
                Stream chartStream = null;

                try
                {
                    foreach (SceneryFile sceneryFile in chartFile.SceneryFiles)
                    {
                        // Ensure that this file matches the active density and priority selection, and that it's in the map region
                        if (SceneryFileMatchesMapState(sceneryFile, chartFile.SceneryFiles, clippingRegion, scale))
                        {
                            // Load the map data
                            if (chartStream == null)
                            {
                                chartStream = File.OpenRead(chartFile.Chart.Filename);
                            }
                            // NaN is passed as the line complexity to every reader.
                            LoadFromPackedFile(chartStream, sceneryFile.File, float.NaN, shapeGeography, pointGeography, loadingEnvironment, allowLegacyTerrainLoad);
                            // Returning here still runs the finally block, so the chart stream is
                            // disposed before Go leaves.
                            if (cancelled)
                            {
                                return;
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure in a chart, from opening the file to parsing a scenery file,
                    // abandons the rest of that chart and moves on to the next one, while
                    // geography already appended stays in the lists. With a debugger attached the
                    // exception is rethrown instead.
                    if (Debugger.IsAttached)
                    {
                        throw;
                    }
                }
                finally
                {
                    if (chartStream != null)
                    {
                        chartStream.Dispose();
                    }
                }
                
                if (cancelled)
                {
                    return;
                }
            }

            // sort the loaded entities by their map layer
            shapeGeography.Sort((Comparison<GeographyEntity>)((GeographyEntity s1, GeographyEntity s2) =>
            {
                // List.Sort is not stable, so entities that share a MapLayer may end up in any
                // relative order; only ascending layer order is guaranteed.
                return ((Entity)s1).MapLayer.CompareTo(((Entity)s2).MapLayer);
            }));
            EntityPackage<GeographyEntity> entityPackage = new EntityPackage<GeographyEntity>((IReadOnlyList<GeographyEntity>)shapeGeography);
            pointGeography.Sort((Comparison<PointGeography>)((PointGeography s1, PointGeography s2) =>
            {
                return ((Entity)s1).MapLayer.CompareTo(((Entity)s2).MapLayer);
            }));
            EntityPackage<PointGeography> pointPackage = new EntityPackage<PointGeography>((IReadOnlyList<PointGeography>)pointGeography);

            // From here on the variable holds the elapsed milliseconds of the load.
            loadStartTime = (Environment.TickCount - loadStartTime);

            // Raised synchronously on the thread that called Go, with both packages in ascending
            // MapLayer order.
            OnFinishedLoading(new GeographyEntityEventArgs(entityPackage, pointPackage, raiseMapDataChangedEvent));
        }

        /// <summary>
        /// Returns false only if some scenery file's name ends with .SHAPES.SKG, contains .land.,
        /// and has ScaleGreaterThan exactly 750000. For example, a.land.shapes.skg at 750000
        /// disables legacy terrain, but the same file at 500000 does not. The check covers all of
        /// the chart's scenery files, not only those that match the map state.
        /// </summary>
        private static bool ShouldAllowLegacyTerrainLoad(List<SceneryFile> sceneryFiles)
        {
            bool found = false;

            foreach (SceneryFile sceneryFile in sceneryFiles)
            {
                if (sceneryFile.File.Filename.EndsWith(".SHAPES.SKG", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (sceneryFile.File.Filename.IndexOf(".land.", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        if (sceneryFile.ScaleGreaterThan == 750000)
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }

            if (found)
            {
                // Some coverage has shapes based terrain, so legacy terrain is out.
                return false;
            }

            return true;
        }

        private bool SceneryFileMatchesMapState(SceneryFile sceneryFile, List<SceneryFile> sceneryFiles, SphereRegion clippingRegion, float scale)
        {
            // Delegates to the scenery file's own test against the region and scale passed in.
            return sceneryFile.MatchesMapState(clippingRegion, scale);
        }

        void LoadFromPackedFile(Stream chartStream, ChartFileEmbeddedFile packedFile, float lineComplexity, List<GeographyEntity> shapeGeography, List<PointGeography> pointGeography, ChartLoadingEnvironment loadingEnvironment, bool allowLegacyTerrainLoad)
        {
            // Every embedded file passed in is opened, but a name with none of the recognised
            // suffixes loads nothing.
            using (Stream sceneryStream = packedFile.Read(chartStream))
            {
                if (packedFile.Filename.EndsWith(".POINTS.SKG", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The reader is given the clipping region; a null or empty result adds
                    // nothing.
                    EntityPackage<PointGeography> newPointGeography = PointGeographyLoader.ReadBinaryGeography(packedFile.Filename, sceneryStream, clippingRegion, loadingEnvironment);
                    if (newPointGeography != null && newPointGeography.EntityCount != 0)
                    {
                        pointGeography.AddRange(newPointGeography.Entities);
                    }
                }
                else if (packedFile.Filename.EndsWith(".SHAPES.SKG", StringComparison.InvariantCultureIgnoreCase))
                {
                    // File names containing .c( are read as coastline data.
                    bool isCoastlineFile = packedFile.Filename.IndexOf(".c(", StringComparison.InvariantCultureIgnoreCase) != -1;

                    EntityPackage<GeographyEntity> newShapeGeography = ShapeGeographyLoader.ReadBinaryGeography(packedFile.Filename, sceneryStream, clippingRegion, lineComplexity, loadingEnvironment, isCoastlineFile);
                    // Road and railway files are matched by name fragments after loading, and both
                    // get the same background treatment.
                    if (packedFile.Filename.IndexOf(".roads.", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        AdjustRoadRailwayPackage(newShapeGeography, packedFile);
                    }
                    else if (packedFile.Filename.IndexOf(".railways.", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        AdjustRoadRailwayPackage(newShapeGeography, packedFile);
                    }
                    if (newShapeGeography != null && newShapeGeography.EntityCount != 0)
                    {
                        shapeGeography.AddRange(newShapeGeography.Entities);
                    }
                }
                else if (packedFile.Filename.EndsWith(".LAND.SKG", StringComparison.InvariantCultureIgnoreCase) && allowLegacyTerrainLoad)
                {
                    // The legacy terrain reader is reached only when ShouldAllowLegacyTerrainLoad
                    // allowed it for this chart.
                    EntityPackage<GeographyEntity> newShapeGeography = SkgLoader.LoadGeography(packedFile.Filename, sceneryStream, clippingRegion, lineComplexity, loadingEnvironment);
                    if (newShapeGeography != null && newShapeGeography.EntityCount != 0)
                    {
                        shapeGeography.AddRange(newShapeGeography.Entities);
                    }
                }
            }
        }

        void AdjustRoadRailwayPackage(EntityPackage<GeographyEntity> package, ChartFileEmbeddedFile packedFile)
        {
            // Roads and railways are marked as background only when the scale is above 100000: at
            // a scale of 250000 Background is true, and at exactly 100000 it is false.
            bool isBackground = scale > 100000;

            foreach (GeographyEntity entity in package.Entities)
            {
                // Entities that are neither Road nor Railway are left unchanged.
                Road road = entity as Road;
                if (road != null)
                {
                    road.Background = isBackground;
                }
                Railway railway = entity as Railway;
                if (railway != null)
                {
                    railway.Background = isBackground;
                }
            }
        }
    }

    // EventArgs class that holds loaded geography entities
    internal class GeographyEntityEventArgs : EventArgs
    {
        // Entities loaded from geography file
        EntityPackage<GeographyEntity> shapeGeography;
        EntityPackage<PointGeography> pointGeography;

        // Constructor
        internal GeographyEntityEventArgs(EntityPackage<GeographyEntity> geography, EntityPackage<PointGeography> pointGeography, bool raiseMapDataChangedEvent)
        {
            this.shapeGeography = geography;
            this.pointGeography = pointGeography;
            RaiseMapDataChangedEvent = raiseMapDataChangedEvent;
        }

        // Loaded entities
        public EntityPackage<GeographyEntity> ShapeGeography
        {
            get { return shapeGeography; }
        }

        public EntityPackage<PointGeography> PointGeography
        {
            get { return pointGeography; }
        }

        /// <summary>
        /// Copied from the loader's constructor argument and set only in this class's constructor,
        /// since the setter is private.
        /// </summary>
        public bool RaiseMapDataChangedEvent
        {
            get;
            private set;
        }
    }
}
