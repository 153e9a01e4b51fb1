/*
 * Weather overlay menu for the map, whose sections depend on whether the GPS device is open and on
 * the current map annotation. It can offer a choice of overlay source, two rows of toggle icons, a
 * radar animation button and links to wind analysis and enroute wind entry. The toggles write
 * straight into WeatherWarningOptions. While the screen is shown, an OptionsChanged handler copies
 * those options back into the selectors. Choosing an overlay source sets the annotation and
 * rebuilds the table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class WeatherToolsScreen : SimpleTableViewController
	{
		ApplicationEnvironment environment;
		/// <summary>
		/// First row of toggles: rainfall, plus flyable conditions only when the GPS device was
		/// closed at construction.
		/// </summary>
		MultiItemSelector visibilitySelector1;
		/// <summary>
		/// Second row of toggles. Its item order is 0 TAF/METAR, 1 wind, 2 GAFOR, and that order is
		/// relied on by index elsewhere in this class.
		/// </summary>
		MultiItemSelector visibilitySelector2;
		MultiItem rainfallItem;
		MultiItem compositeItem;

		public WeatherToolsScreen (ApplicationEnvironment environment)
		{
			this.environment = environment;
			Title = LanguageStrings.HeadingWeather;
			
			// Each MultiItem pairs a draw callback with a label; the static Draw methods below
			// paint an icon inside the bounds they receive.
			rainfallItem = new MultiItem (DrawRainImage, LanguageStrings.OptionRainfall);
			compositeItem = new MultiItem (DrawCompositeImage, LanguageStrings.ButtonFlyableConditions);
			
			List<MultiItem> items = new List<MultiItem>();
			items.Add (rainfallItem);
			
			// compositeItem is created either way, so UpdateWeatherSelections and
			// OnImageItemSelected can use the field even when it is not in the row.
			if (!environment.InFlightServices.GpsServices.IsDeviceOpen)
				items.Add (compositeItem);
			
			visibilitySelector1 = new MultiItemSelector (items.ToArray(), MultiSelectorBehavior.SelectMany) {
				DesiredHeight = (int)ScaledRendering.MM (12),
				FontSizeMultiplier = 0.75f
			};
			// Row one is handled item by item through ItemSelected. Row two is handled as a whole
			// through SelectionChanged.
			visibilitySelector1.ItemSelected += OnImageItemSelected;
			
			visibilitySelector2 = new MultiItemSelector (new MultiItem[] {
				new MultiItem (DrawTafMetarImage, "TAF/METAR"),
				new MultiItem (DrawWindImage, LanguageStrings.ButtonWindAloft),
				new MultiItem (DrawGaforImage, "GAFOR")
			}, MultiSelectorBehavior.SelectMany) {
				DesiredHeight = (int)ScaledRendering.MM (12),
				FontSizeMultiplier = 0.75f
			};
			visibilitySelector2.SelectionChanged += OnVisibilitySelectionChanged;

			// Required as sometimes one doesn't get drawn properly because it's overlapped by the other one.
			visibilitySelector1.SetLayerType (Android.Views.LayerType.Software, null);
			visibilitySelector2.SetLayerType (Android.Views.LayerType.Software, null);

			// Sets the initial states from the options. Later updates come only from
			// OnOptionsChanged while the screen is shown.
			UpdateWeatherSelections();
		}

		void UpdateWeatherSelections()
		{
			// The rainfall icon shows, and edits, a separate flag for the UAT overlay, chosen by
			// the current map annotation.
			if (environment.Interface.MapController.MapOptions.MapAnnotation == MapAnnotationType.UatWeather)
				rainfallItem.Selected = environment.Options.WeatherWarningOptions.ShowUatRainfall;
			else
				rainfallItem.Selected = environment.Options.WeatherWarningOptions.ShowRainfall;
			compositeItem.Selected = environment.Options.WeatherWarningOptions.CompositeType == CompositeWeatherType.FlyableConditions;

			visibilitySelector2.Items[0].Selected = environment.Options.WeatherWarningOptions.ShowTafMetar;
			visibilitySelector2.Items[1].Selected = environment.Options.WeatherWarningOptions.ShowWind;
			visibilitySelector2.Items[2].Selected = environment.Options.WeatherWarningOptions.ShowGafor;
		}

		static void DrawCompositeImage (DrawingContext context, Rectangle bounds)
		{
			context.DrawImage (PelroZoGraphicResources.FlyableIcon, bounds);
		}

		static void DrawGaforImage (DrawingContext context, Rectangle bounds)
		{
			float unit = ScaledRendering.MM (0.25f);
			float m = ScaledRendering.MM (1.25f);

			// Points lie on a 64 by 64 grid scaled to bounds. For example, 64 by 64 bounds at (0,
			// 0) put the first point at (7, 12).
			PointF[] area = new PointF[] {
				new PointF (bounds.X + bounds.Width *  7/64f,			bounds.Y + bounds.Height * 12/64f),
				new PointF (bounds.X + bounds.Width * 19/64f,			bounds.Y + bounds.Height *  7/64f),
				new PointF (bounds.X + bounds.Width * 39/64f,			bounds.Y + bounds.Height * 11/64f),
				new PointF (bounds.X + bounds.Width * 53/64f,			bounds.Y + bounds.Height *  7/64f),

				new PointF (bounds.X + bounds.Width * 58/64f,			bounds.Y + bounds.Height * 22/64f),
				new PointF (bounds.X + bounds.Width * 49/64f,			bounds.Y + bounds.Height * 38/64f),
				new PointF (bounds.X + bounds.Width * 31/64f,			bounds.Y + bounds.Height * 33/64f),
				new PointF (bounds.X + bounds.Width * 13/64f,			bounds.Y + bounds.Height * 39/64f),

				new PointF (bounds.X + bounds.Width *  5/64f,			bounds.Y + bounds.Height * 26/64f),
			};

			// Upper part: a nine-point GAFOR area polygon in Medium state. Lower part: a
			// four-point route in Low state, each with its own millimetre line sizes.
			GaforForecastOverlay.DrawGaforAreaState (context, area, GaforRouteState.Medium, unit, m);

			float graphicsUnit = ScaledRendering.MM (0.66f);
			float centreSize = ScaledRendering.MM (1.15f);

			PointF[] route = new PointF[] {
				new PointF (bounds.X + bounds.Width *  5/64f,				bounds.Y + bounds.Height * 50/64f),
				new PointF (bounds.X + bounds.Width * 23/64f,				bounds.Y + bounds.Height * 56/64f),
				new PointF (bounds.X + bounds.Width * 44/64f,				bounds.Y + bounds.Height * 49/64f),
				new PointF (bounds.X + bounds.Width * 57/64f,				bounds.Y + bounds.Height * 56/64f)
			};

			GaforForecastOverlay.DrawGaforRouteState (context, route, GaforRouteState.Low, graphicsUnit, centreSize);
		}

		static void DrawTafMetarImage (DrawingContext context, Rectangle bounds)
		{
			// Three overlapping VFR symbols are drawn bad, then good, then marginal, so each later
			// symbol paints over the earlier ones where they overlap.
			WeatherDrawing.DrawVfrConditions (context, VfrConditionsType.Bad,
				new RectangleF (bounds.X + bounds.Width * 40/64f, bounds.Y + bounds.Height * 26/64f, bounds.Width * 20/64f, bounds.Height * 20/64f), 255, false);

			WeatherDrawing.DrawVfrConditions (context, VfrConditionsType.Good,
				new RectangleF (bounds.X + bounds.Width *  4/64f, bounds.Y + bounds.Height *  4/64f, bounds.Width * 38/64f, bounds.Height * 38/64f), 255, false);

			WeatherDrawing.DrawVfrConditions (context, VfrConditionsType.Marginal,
				new RectangleF (bounds.X + bounds.Width * 21/64f, bounds.Y + bounds.Height * 38/64f, bounds.Width * 25/64f, bounds.Height * 25/64f), 255, false);
		}

		static void DrawWindImage (DrawingContext context, Rectangle bounds)
		{
			// Two fixed sample wind symbols, each 24/64 of the bounds width wide. Their velocities
			// only shape the picture.
			WeatherDrawing.DrawWind (context, new PointF (bounds.X + bounds.Width * 31/64f, bounds.Y + bounds.Height * 21/64f), (int)(bounds.Width * 24/64f), new Velocity (220, 25));
			WeatherDrawing.DrawWind (context, new PointF (bounds.X + bounds.Width * 49/64f, bounds.Y + bounds.Height * 40/64f), (int)(bounds.Width * 24/64f), new Velocity (210, 15));
		}

		static void DrawRainImage (DrawingContext context, Rectangle bounds)
		{
			// Three rainfall icons of rising size, drawn so the larger ones overlap the smaller.
			context.DrawImage (PelroZoGraphicResources.RainfallIcon, new RectangleF (bounds.X + bounds.Width * 22/64f, bounds.Y + bounds.Height *  3/64f, bounds.Width * 14/64f, bounds.Height * 22/64f));
			context.DrawImage (PelroZoGraphicResources.RainfallIcon, new RectangleF (bounds.X + bounds.Width *  4/64f, bounds.Y + bounds.Height * 16/64f, bounds.Width * 20/64f, bounds.Height * 33/64f));
			context.DrawImage (PelroZoGraphicResources.RainfallIcon, new RectangleF (bounds.X + bounds.Width * 31/64f, bounds.Y + bounds.Height * 13/64f, bounds.Width * 30/64f, bounds.Height * 48/64f));
		}

		/// <summary>
		/// Only first-row items arrive here. The rainfall flag that gets written follows the map
		/// annotation, as in UpdateWeatherSelections.
		/// </summary>
		void OnImageItemSelected (object sender, MultiItemSelectorEventArgs e)
		{
			MapOptions options = environment.Interface.MapController.MapOptions;

			if (e.Item == rainfallItem)
			{
				if (options.MapAnnotation == MapAnnotationType.UatWeather)
					environment.Options.WeatherWarningOptions.ShowUatRainfall = rainfallItem.Selected;
				else
					environment.Options.WeatherWarningOptions.ShowRainfall = rainfallItem.Selected;
			}
			else if (e.Item == compositeItem)
			{
				// Deselecting sets CompositeType to None, and the composite overlay is notified
				// only when flyable conditions are switched on.
				environment.Options.WeatherWarningOptions.CompositeType = compositeItem.Selected ? CompositeWeatherType.FlyableConditions : CompositeWeatherType.None;
				if (compositeItem.Selected)
					environment.Interface.MapController.CompositeOverlay.NotifyUserTurnedOnFlyableConditions();
			}
		}

		void OnVisibilitySelectionChanged (object sender, EventArgs e)
		{
			// All three flags are rewritten from the second row on every change, by fixed index.
			environment.Options.WeatherWarningOptions.ShowTafMetar = visibilitySelector2.Items [0].Selected;
			environment.Options.WeatherWarningOptions.ShowWind = visibilitySelector2.Items [1].Selected;
			environment.Options.WeatherWarningOptions.ShowGafor = visibilitySelector2.Items [2].Selected;
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// The subscription lasts from appearing to disappearing, so option changes refresh the
			// icons only while the screen is up.
			environment.Options.WeatherWarningOptions.OptionsChanged += OnOptionsChanged;
		}

		public override void OnDisappearing()
		{
			// The handler is removed before base.OnDisappearing runs, the reverse of the order
			// used when appearing.
			environment.Options.WeatherWarningOptions.OptionsChanged -= OnOptionsChanged;
			base.OnDisappearing();
		}

		private void OnOptionsChanged (object sender, EventArgs e)
		{
			UpdateWeatherSelections();
		}

		public override void OnAppeared()
		{
			base.OnAppeared();
		}

		/// <summary>
		/// Sections depend on state. Overlay source choice appears only with the GPS device open,
		/// and the internet warning only with it open and the internet overlay set. The selectors
		/// appear only for an internet or UAT overlay, animation only with the device closed. Wind
		/// analysis always appears, enroute wind entry only with the device closed. For example,
		/// device closed and annotation None gives the animation section and a wind section with
		/// both links.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;

			var mapOptions = environment.Interface.MapController.MapOptions;

			if (environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				items = new List<TableViewItem>();

				items.Add (new TableViewItem (LanguageStrings.DataNone) { Accessory = (mapOptions.MapAnnotation == MapAnnotationType.None ? TableCellAccessory.Checkmark : TableCellAccessory.None) });
				items [items.Count - 1].Clicked += delegate { OnSetMapAnnotation (MapAnnotationType.None); };

				items.Add (new TableViewItem ("Internet Weather") { Accessory = (mapOptions.MapAnnotation == MapAnnotationType.InternetWeather ? TableCellAccessory.Checkmark : TableCellAccessory.None) });
				items [items.Count - 1].Clicked += delegate { OnSetMapAnnotation (MapAnnotationType.InternetWeather); };

				// The UAT row is offered only when the map controller reports that it can use UAT
				// weather.
				if (environment.Interface.MapController.CanUseUatWeather())
				{
					items.Add (new TableViewItem ("UAT Weather") { Accessory = (mapOptions.MapAnnotation == MapAnnotationType.UatWeather ? TableCellAccessory.Checkmark : TableCellAccessory.None) });
					items [items.Count - 1].Clicked += delegate { OnSetMapAnnotation (MapAnnotationType.UatWeather); };
				}
				categories.Add (new TableViewCategory ("Weather Overlays", items));
			}

			if (mapOptions.MapAnnotation == MapAnnotationType.InternetWeather && environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				items = new List<TableViewItem>();

				var warning = "Internet connectivity in flight is not reliable, and you should not depend on the availability of this weather for tactical decision making.";
				items.Add (new TableViewControlHostItem (new Planning.PlanningWarningView (warning, PelroZoColorTable.YellowWarningColors, Planning.WarningActionType.None, Width), 0));

				// A bit of a hack, but this way it gets the same padding all round as the weather screens...:
				categories.Add (new TableViewCategory (null, items));
			}

			if (mapOptions.MapAnnotation == MapAnnotationType.InternetWeather || mapOptions.MapAnnotation == MapAnnotationType.UatWeather)
			{
				items = new List<TableViewItem>();
				// The same selector views are hosted again on each repopulate, not recreated, so
				// their selection states carry over.
				items.Add (new TableViewControlHostItem (visibilitySelector1, 0));
				items.Add (new TableViewControlHostItem (visibilitySelector2, 0));
				categories.Add (new TableViewCategory (null, items));
			}

			if (!environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				items = new List<TableViewItem>();
				items.Add (new TableViewItem (LanguageStrings.ButtonAnimate) { Image = PelroZoGraphicResources.AnimateIcon });
				items [items.Count - 1].Clicked += OnAnimate;
				categories.Add (new TableViewCategory (null, items));
			}

			items = new List<TableViewItem>();

			items.Add (new TableViewItem (LanguageStrings.ButtonWindAnalysis2) { Accessory = TableCellAccessory.RightArrow });
			// These rows call the static helpers with this screen's environment, so the helpers'
			// journey checks apply here too.
			items [items.Count - 1].Clicked += delegate { ShowWindAnalysis(environment); };
				
			if (!environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				items.Add (new TableViewItem (LanguageStrings.ButtonSetEnrouteWindConditions2) { Accessory = TableCellAccessory.RightArrow });
				items [items.Count - 1].Clicked += delegate { SetEnrouteWindConditions(environment); };
			}
			categories.Add (new TableViewCategory (null, items));

			return new TableViewItemSource (categories);
		}

		void OnAnimate (object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			
			// Toggles the weather animation on the map controller according to whether it is
			// currently showing.
			if (environment.Interface.MapController.WeatherAnimationShowing)
				environment.Interface.MapController.HideWeatherAnimation();
			else
				environment.Interface.MapController.ShowWeatherAnimation();
		}

		void OnSetMapAnnotation (MapAnnotationType annotation)
		{
			// The internet overlay needs UseInternetWhileFlying. If that setting is off, the user
			// is asked, and nothing changes here. The yes answer turns the setting on and calls
			// this method again, which then passes the check.
			if (annotation == MapAnnotationType.InternetWeather && !environment.Options.CommunicationOptions.UseInternetWhileFlying)
			{
				string message = "PelroZo is not currently set to use the internet while flying. Would you like to turn this setting on?" + Environment.NewLine
					+ Environment.NewLine
					+ "You can find the setting later in " + LanguageStrings.MenuNavigationOptions + ".";

				UserInterfaceServices.Instance.ShowYesNo (message, delegate 
				{
					environment.Options.CommunicationOptions.UseInternetWhileFlying = true;
					OnSetMapAnnotation (annotation);
				});
				return;
			}

			environment.Interface.MapController.MapOptions.MapAnnotation = annotation;
			// Repopulate so the sections that depend on the annotation appear or disappear.
			Populate();
		}

		/// <summary>
		/// Shows an error and stops when the selected journey has no legs, then when the aircraft
		/// is a placeholder, in that order. Otherwise it records feature use and pushes a
		/// WindAnalysisScreen for the journey.
		/// </summary>
		public static void ShowWindAnalysis(ApplicationEnvironment environment)
		{
			if (environment.Trip.SelectedJourney.Legs.Count == 0)
			{
				UserInterfaceServices.Instance.ShowErrorMessage (LanguageStrings.NoticeRouteNeeded);
				return;
			}

			if (environment.Trip.Aircraft.IsPlaceholder)
			{
				UserInterfaceServices.Instance.ShowErrorMessage (LanguageStrings.NoticeNotAvailableSimpleAircraft);
				return;
			}
			
			ApplicationEnvironment.RegisterFeatureUseInPeriod (UsageFeature.FindBestAltitudeForFlight);
			
			UserInterfaceHelpers.PushOnStack (new WindAnalysisScreen
			(
				environment.Trip.SelectedJourney,
				environment.AtmosphericModelManager,
				environment.DataManager.TerrainElevation
			));
		}

		/// <summary>
		/// Only the no-legs check applies here; a placeholder aircraft does not block enroute wind
		/// entry.
		/// </summary>
		internal static void SetEnrouteWindConditions(ApplicationEnvironment environment)
		{
			if (environment.Trip.SelectedJourney.Legs.Count == 0)
			{
				UserInterfaceServices.Instance.ShowErrorMessage (LanguageStrings.NoticeRouteNeeded);
				return;
			}
			
			UserInterfaceHelpers.PushOnStack (new EnrouteWindConditionsScreen (
			    environment.Trip.SelectedJourney,
			    environment.DataManager.WaypointManager
		    ));
		}
	}
}
