/*
 * Turns a NOTAM into map geometry and raises a highlight request for it through
 * MapHighlightingService. That service's overloads wrap their arguments in
 * HighlightRequestedEventArgs and raise the HighlightRequested event. HighlightNotam tries the
 * NOTAM's override representation first. Otherwise it falls back to coordinates parsed from item
 * E, together with the area built from the NOTAM's position and radius. Every call raises exactly
 * one request.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Scraping;

namespace Garvelix.PelroZo.Mapping
{
	internal static class MapHighlightingUtilities
	{
		public static void HighlightNotam( MapHighlightingService highlightingService, global::Garvelix.Aviation.Notam notam,
			global::Garvelix.Aviation.DataManager dataManager, bool zoomAndScrollMap )
		{
			// The representation types are tested in order. An airspace representation with no
			// airspaces falls through to the item E parsing below, as does a reference whose
			// Airspaces is still null after resolving.
			var alteration = notam.OverrideRepresentation;
			if (alteration != null)
			{
				if (alteration is NotamAirspaceRepresentation airAlt && airAlt.Airspace.Count > 0)
				{
					var list = new List<Geometry>();
					foreach (var entity in airAlt.Airspace)
						list.Add(entity.Geometry);

					highlightingService.RequestHighlight(new HighlightRequestedEventArgs(notam, list)
					{
						ZoomAndScrollMap = zoomAndScrollMap
					});
					return;
				}

				if (alteration is NotamRouteRepresentation rtAlt)
				{
					var list = new List<Geometry>();
					list.Add(rtAlt.Geometry);

					highlightingService.RequestHighlight(new HighlightRequestedEventArgs(notam, list)
					{
						ZoomAndScrollMap = zoomAndScrollMap
					});
					return;
				}

				if (alteration is NotamPositionsRepresentation posAlt)
				{
					var list = new List<Geometry>();
					foreach (var geometry in posAlt.Positions)
						list.Add(new PositionGeometry(geometry));

					highlightingService.RequestHighlight(new HighlightRequestedEventArgs(notam, list)
					{
						ZoomAndScrollMap = zoomAndScrollMap
					});
					return;
				}

				if (alteration is NotamReferenceToExistingAirspace resAlt)
				{
					// Resolve runs only when the reference is not yet resolved, so an earlier
					// result is reused.
					if (!resAlt.Resolved)
						resAlt.Resolve(dataManager.AirspaceManager, dataManager.AirspaceAlterationsManager);

					if (resAlt.Airspaces != null)
					{
						var list = new List<Geometry>();

						foreach (var entity in resAlt.Airspaces)
							list.Add(entity.Geometry);

						highlightingService.RequestHighlight(new HighlightRequestedEventArgs(notam, list.ToArray())
						{
							ZoomAndScrollMap = zoomAndScrollMap
						});
						return;
					}
				}
			}

			// Attempt to understand item E as positions so that we can show custom-shaped NOTAMs
			// otherwise revert to using item Q as a radius
			var matchesE = ScrapingUtilities.FindCleanCoordinateMatches(notam.ItemE);
			var positions = ScrapingUtilities.ConvertCoordinateMatches(matchesE);
			// With two or more parsed positions, the positions are highlighted along with the
			// position-and-radius area. With fewer, or a null result, only that area is
			// highlighted.
			if ( positions != null && positions.Length > 1 )
			{
				var geometries = new List<Geometry>();

				geometries.AddRange(PositionGeometry.CreateForPositions(positions));
				geometries.Add(Notam.CreateNotamLateralGeometry(notam.Position, notam.Radius));

				highlightingService.RequestHighlight( new HighlightRequestedEventArgs( notam, geometries )
				{
					ZoomAndScrollMap = zoomAndScrollMap,
				} );
			}
			else
			{
				var geometry = Notam.CreateNotamLateralGeometry(notam.Position, notam.Radius);
				highlightingService.RequestHighlight( new HighlightRequestedEventArgs( notam, geometry )
				{
					ZoomAndScrollMap = zoomAndScrollMap,
				} );
			}
		}
	}

	internal class MapHighlightingService
	{
		/// <summary>
		/// Raised once per request, and with no subscribers the request is dropped.
		/// </summary>
		public event EventHandler<HighlightRequestedEventArgs> HighlightRequested;

		public MapHighlightingService()
		{
		}

		public void RequestHighlight( object o )
		{
			OnHighlightRequested( new HighlightRequestedEventArgs( o ) );
		}

		public void RequestHighlight( object o, Geometry geometry )
		{
			OnHighlightRequested( new HighlightRequestedEventArgs( o, geometry ) );
		}

		public void RequestHighlight( object o, IEnumerable<Geometry> geometries )
		{
			OnHighlightRequested( new HighlightRequestedEventArgs( o, geometries ) );
		}

		public void RequestHighlight( HighlightRequestedEventArgs e )
		{
			OnHighlightRequested( e );
		}

		/// <summary>
		/// Being protected virtual, this lets a subclass intercept each request before the event
		/// fires.
		/// </summary>
		protected virtual void OnHighlightRequested( HighlightRequestedEventArgs e )
		{
			HighlightRequested?.Invoke( this, e );
		}
	}
}
