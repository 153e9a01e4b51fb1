/*
 * Builds the HTML for the flight details page and for a warnings-only page, each returned as
 * HtmlParts with inline CSS and two embedded stylesheets. GenerateHtmlOutput writes the aircraft
 * block and its warnings, then a strip of buttons for level, flight rules, speed or power and
 * takeoff time, then a strip of computed values, then the planning warnings. Every button and
 * warning links to an ios: URL. A warning's URL carries its index in the warningsLookup list
 * returned through the out parameter, so the caller needs that list to map a tapped warning back
 * to its object. Static helpers also format and parse cruising levels and compute flight cost.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Planning
{
	internal static class FlightDetailsHtmlOutput
	{
		/// <summary>
		/// Writes the page in a fixed order inside one "sections" div: aircraft block, button
		/// strip, optional value strip, warnings. warningsLookup is filled by AddWarnings and
		/// matches the viewpw indices in the HTML.
		/// </summary>
		public static HtmlParts GenerateHtmlOutput(ApplicationEnvironment environment, Journey journey, out List<PlanningWarning> warningsLookup)
		{
			StringBuilder html = new StringBuilder();
			html.AppendLine("<div class=\"sections\">");

			AddAircraft(html, journey);

			html.AppendLine("<div class=\"verticalbuttonstrip\">");
			AddNameValueButton(html, FlightLogPrinter.TrimColon(LanguageStrings.LabelCruisingLevel), FormatLevel(journey.Level), "ios:chooseLevel()");
			// The flight rules button appears when IFR planning is enabled, or when the journey is
			// already non-VFR, so a non-VFR journey can still be changed.
			if (environment.Options.PlanningOptions.Ifr || journey.FlightRules != JourneyFlightRules.Vfr)
			{
				AddNameValueButton(html, FlightLogPrinter.TrimColon(LanguageStrings.LabelFlightRules), Obstruction.GetFriendlyEnum(typeof(JourneyFlightRules), journey.FlightRules), "ios:chooseFlightRules()");
			}
			// A placeholder aircraft has no cruise profile to choose, so a fixed default airspeed
			// is shown instead.
			if (journey.Trip.Aircraft.IsPlaceholder)
			{
				AddNameValueButton(html, FlightLogPrinter.TrimColon(LanguageStrings.LabelCruisingSpeed), FormattingOptions.Default.FormatSpeed(Aircraft.DefaultAircraftAirspeed), "ios:chooseSimpleAirspeed()");
			}
			else
			{
				AddNameValueButton(html, FlightLogPrinter.TrimColon(LanguageStrings.LabelCruisePower), journey.CruiseProfile.Text, "ios:chooseCruisePower()");
			}

			string takeoffTime;
			// DateTime.MinValue marks an unplanned takeoff; the label then comes from the
			// service's takeoff window, and any other window value throws.
			if (journey.TakeoffTime != DateTime.MinValue)
				takeoffTime = FormattingOptions.Default.FormatDateTime(journey.TakeoffTime, true);
			else if (environment.PlanningServices.TakeoffTimeWindow == UnplannedTakeoffTimeWindow.Today)
				takeoffTime = LanguageStrings.LabelToday;
			else if (environment.PlanningServices.TakeoffTimeWindow == UnplannedTakeoffTimeWindow.TodayOrTomorrow)
				takeoffTime = LanguageStrings.LabelTodayOrTomorrow;
			else
				throw new NotSupportedException();
			// The button gets the warning style only for a planned takeoff time earlier than now,
			// compared against UTC.
			AddNameValueButton(html, FlightLogPrinter.TrimColon(LanguageStrings.LabelTakeoff), takeoffTime, "ios:chooseTakeoffTime()",
				journey.TakeoffTime != DateTime.MinValue && journey.TakeoffTime < DateTime.UtcNow);
			html.AppendLine("</div>");

			var keyValueStrip = new HtmlKeyValueStrip(HtmlKeyValueStripStyle.Horizontal);

			// Endurance needs real fuel tanks and a cruise profile, so placeholder and tankless
			// aircraft skip it.
			if (!journey.Trip.Aircraft.IsPlaceholder && journey.Trip.Aircraft.HasFuelTanks)
			{
				double totalFuel;
				var endurance = WeightBalanceFuel.CalculateEndurance(journey.CruiseProfile, journey.WeightBalanceFuel.GetTotalPlannedFuel(out totalFuel), journey.Level, journey.WeightBalanceFuel.FuelResults);
				keyValueStrip.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelEndurance, FormattingOptions.Default.FormatTimeSpan(endurance)));
			}

			if (!journey.Trip.Aircraft.IsPlaceholder && journey.Legs.Count != 0)
			{
				keyValueStrip.Entries.Add(new HtmlKeyValue(FlightLogPrinter.TrimColon(LanguageStrings.LabelFlightCost), FormattingOptions.Default.FormatCurrency(GetFlightCost(journey, environment.Options.FuelOptions))));
			}

			// Landing time is takeoff plus total flight time, e.g. 10:00 + 1:45 = 11:45, and is
			// shown only when takeoff is planned and legs exist.
			if (journey.Legs.Count != 0 && journey.TakeoffTime != DateTime.MinValue)
			{
				var landingTime = journey.TakeoffTime + journey.TotalTime;
				keyValueStrip.Entries.Add(new HtmlKeyValue(FlightLogPrinter.TrimColon(LanguageStrings.LabelLandingAt), FormattingOptions.Default.FormatTime(landingTime)));
			}

			// The strip is written only if at least one value was added, so an empty strip never
			// appears.
			if (keyValueStrip.Entries.Count > 0)
				html.AppendLine(keyValueStrip.GenerateHtml());

			AddWarnings(html, environment, out warningsLookup);

			string css = airfieldsCss;
			// The accessory column rule is appended only for the details page; the warnings-only
			// page uses airfieldsCss unchanged.
			css += "<style>\r\n.accessorycolumn { width: 0mm }\r\n</style>";

			html.AppendLine("</div>");

			var result = new HtmlParts("SkyDemon Flight Details", css, html.ToString());
			result.EmbeddedStylesheets = new[] { "general.css", "buttons.css" };
			return result;
		}

		/// <summary>
		/// Writes the same warnings as the details page, but with no aircraft or level controls.
		/// warningsLookup is always assigned, even when empty.
		/// </summary>
		public static HtmlParts GenerateWarningsOnlyHtmlOutput(ApplicationEnvironment environment, out List<PlanningWarning> warningsLookup)
		{
			StringBuilder html = new StringBuilder();
			html.AppendLine("<div class=\"sections\">");

			AddWarnings(html, environment, out warningsLookup);

			// With no warnings, a ready-made empty-state page is returned and the HTML built so
			// far is discarded.
			if (warningsLookup.Count == 0)
				return HtmlParts.GenerateEmpty(LanguageStrings.NoticeEmptyPlanningWarningsWithRoute);

			html.AppendLine("</div>");

			var result = new HtmlParts("SkyDemon Planning Warnings", airfieldsCss, html.ToString());
			result.EmbeddedStylesheets = new[] { "general.css", "buttons.css" };
			return result;
		}

		/// <summary>
		/// Writes every non-airspace warning first, in service order, then gathers the airspace
		/// warnings under one heading. Each warning is appended to warningsLookup before its HTML
		/// is written, so the index in its viewpw(n) link matches its list position. For example,
		/// two general warnings get 0 and 1, and the first airspace warning gets 2.
		/// </summary>
		private static void AddWarnings(StringBuilder html, ApplicationEnvironment environment, out List<PlanningWarning> warningsLookup)
		{
			warningsLookup = new List<PlanningWarning>();

			List<AirspacePlanningWarning> airspaceWarnings = new List<AirspacePlanningWarning>();

			foreach (var warning in environment.PlanningServices.PlanningWarningService.Warnings)
			{
				// Airspace warnings are held back so they can be drawn together in their own strip
				// after all the others.
				var airspaceWarning = warning as AirspacePlanningWarning;
				if (airspaceWarning != null)
				{
					airspaceWarnings.Add(airspaceWarning);
					continue;
				}

				warningsLookup.Add(warning);
				// The index is formatted with the invariant culture so the link text never depends
				// on the user's locale.
				string okHandler = "ios:viewpw(" + (warningsLookup.Count - 1).ToString(CultureInfo.InvariantCulture) + ")";
				warning.AddHtml(html, environment, okHandler);
			}

			if (airspaceWarnings.Count > 0)
			{
				html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingPenetratedAirspace) + "</div>");
				html.AppendLine("<div class=\"verticalbuttonstrip\">");

				foreach (AirspacePlanningWarning warning in airspaceWarnings)
				{
					warningsLookup.Add(warning);
					html.AppendLine("<a class=\"button\" href=\"ios:viewpw(" + (warningsLookup.Count - 1).ToString(CultureInfo.InvariantCulture) + ")\">");

					List<AirspaceEntity> airspaces = new List<AirspaceEntity>();
					foreach (var pe in warning.PenetratedAirspaces)
						airspaces.Add(pe.Airspace);
					const int imageSizeMM = 7;
					// The 7 mm size is converted to pixels for the square thumbnail.
					int imageSize = (int)ScaledRendering.MM(imageSizeMM);
					using (Bitmap bitmap = ExampleMapImages.CreateExampleImage(imageSize, imageSize, (context, bounds) =>
					{
						Rectangle area = new Rectangle(0, 0, imageSize, imageSize);
						// Shrinks the drawing area by 5% of the size on each side; at 100 px that
						// is a 90 px square at offset 5,5.
						area.Inflate(-(int)(imageSize * 0.05), -(int)(imageSize * 0.05));
						ExampleMapImages.DrawExampleAirspace(context, airspaces.ToArray(), area);
					}))
					{
						html.AppendLine("<div class=\"imagecontainer\"><img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(bitmap) + "\" /></div>");
					}
					// The first penetrated airspace supplies the title and details, so each
					// airspace warning needs at least one entry, or the index throws.
					AirspaceEntity firstAirspace = warning.PenetratedAirspaces[0].Airspace;

					html.AppendLine("<div class=\"textcontainer\">");
					html.AppendLine("<div class=\"buttontitle\">" + HtmlOutput.HtmlEncode(firstAirspace.GetNameForDisplay()) + "</div>");

					string subTitle;
					// Several parts show only a count, e.g. "3 parts". A single part shows its
					// vertical limits, plus its class unless it is G or Unknown or its SubType is
					// empty.
					if (warning.PenetratedAirspaces.Count != 1)
					{
						subTitle = warning.PenetratedAirspaces.Count + " parts";
					}
					else
					{
						subTitle = AirspaceEntity.FormatFriendlyVerticalGeometry(firstAirspace.VerticalGeometry, false, false) ?? "";
						if (firstAirspace.Classification != AirspaceClassification.G && firstAirspace.Classification != AirspaceClassification.Unknown && firstAirspace.SubType.Length != 0)
							subTitle += "; Class " + firstAirspace.Classification;
					}

					html.AppendLine("<div class=\"buttonsubtitle\">" + HtmlOutput.HtmlEncode(subTitle) + "</div>");
					// Only NOTAM and AUP activation add a third line; other activation states add
					// nothing.
					if (firstAirspace.Active == AirspaceActive.ByNotam)
					{
						html.AppendLine("<div class=\"buttonsubtitle\">Active by NOTAM</div>");
					}
					else if (firstAirspace.Active == AirspaceActive.ByAup)
					{
						html.AppendLine("<div class=\"buttonsubtitle\">Active by AUP</div>");
					}
					html.AppendLine("</div>");

					html.AppendLine("<div class=\"accessorycontainer\"><img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(PelroZoGraphicResources.BinocularsIcon) + "\" style=\"width: 1.2em\" /></div>");

					html.AppendLine("</a>");
				}

				html.AppendLine("</div>");
			}
		}

		/// <summary>
		/// Cost is total hours times the hourly rate, plus fuel cost when the rate excludes fuel,
		/// rounded up to a whole unit. For example, 1.5 h at 120 gives 180; 60 volume units at 2.5
		/// adds 150, so the result is 330.
		/// </summary>
		public static decimal GetFlightCost(Journey journey, FuelOptions options)
		{
			try
			{
				decimal hourCost = (decimal)(journey.TotalTime.TotalHours * journey.Trip.Aircraft.HourlyCost);
				if (!journey.Trip.Aircraft.HourlyCostIncludesFuel)
				{
					decimal fuelPrice;
					// The price is picked by the aircraft's fuel type; any type not listed throws
					// NotSupportedException.
					switch (journey.Trip.Aircraft.FuelType)
					{
					case FuelType.AvGas100LL: fuelPrice = (decimal)options.AvGasPrice; break;
					case FuelType.JetA: fuelPrice = (decimal)options.JetAPrice; break;
					case FuelType.Mogas: fuelPrice = (decimal)options.MogasPrice; break;
					case FuelType.AvGasUL91: fuelPrice = (decimal)options.UL91Price; break;
					case FuelType.MoDiesel: fuelPrice = (decimal)options.DieselPrice; break;
					default:
						throw new NotSupportedException();
					}

					var fuelResults = journey.WeightBalanceFuel.FuelResults;
					// Taxi, cruise and landing fuel are summed. Weight-measured fuel is first
					// converted to volume so that the price per volume applies.
					double totalFuel = fuelResults.TaxiFuel + fuelResults.CruiseFuel + fuelResults.LandingFuel;
					if (journey.Trip.Aircraft.FuelMeasurementType == FuelMeasurementType.Weight)
						totalFuel = WeightBalanceFuel.GetFuelVolume(totalFuel, journey.Trip.Aircraft.FuelType);
					hourCost += (decimal)totalFuel * fuelPrice;
				}
				// Math.Ceiling rounds any fraction up, e.g. 329.2 becomes 330.
				return Math.Ceiling(hourCost);
			}
			catch (OverflowException)
			{
				var fuelResults = journey.WeightBalanceFuel.FuelResults;
				throw new Exception("tt " + journey.TotalTime.TotalHours.ToString() + ", hc " + journey.Trip.Aircraft.HourlyCost.ToString() + ", av " + options.AvGasPrice.ToString() + ", mo " + options.MogasPrice.ToString() + ", ja " + options.JetAPrice.ToString() + ", ul " + options.UL91Price.ToString() + ", di " + options.DieselPrice.ToString() + ", fr " + (fuelResults.TaxiFuel + fuelResults.CruiseFuel + fuelResults.LandingFuel).ToString());
			}
		}

		/// <summary>
		/// An altitude goes through the vertical distance formatter, so it is shown in the user's
		/// units. A flight level uses VerticalPosition's own text, and any other type throws.
		/// </summary>
		public static string FormatLevel(VerticalPosition level)
		{
			switch (level.Type)
			{
			case VerticalPositionType.Altitude:
				return FormattingOptions.Default.FormatVerticalDistance(level.Value);
			case VerticalPositionType.FlightLevel:
				return level.ToString();
			default:
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Reads a user-typed level and returns VerticalPosition.Invalid when it can't be read. An
		/// empty string fails every test and comes back Invalid; a null string throws at
		/// StartsWith.
		/// </summary>
		public static VerticalPosition ParseLevel(string input)
		{
			int fl;
			// With an "FL" prefix, the digits must give 1–999, e.g. "FL085" gives FL85. "FL0" and
			// "FL1000" are Invalid.
			if (input.StartsWith("FL", StringComparison.InvariantCultureIgnoreCase))
			{
				if (int.TryParse(input.Substring(2), out fl) && fl > 0 && fl <= 999)
					return new VerticalPosition(VerticalPositionType.FlightLevel, fl);
				else
					return VerticalPosition.Invalid;
			}

			// A trailing "m" means metres, converted to feet by dividing by 0.3048: "300m" gives
			// 300 / 0.3048 ≈ 984.25, stored as altitude 984.
			if (input.EndsWith("m", StringComparison.InvariantCultureIgnoreCase))
			{
				input = input.Substring(0, input.Length - 1);
				if (Int32.TryParse(input, out fl))
				{
					fl = (int)Math.Round(fl / 0.3048);
					return VerticalPosition.Altitude(fl);
				}
			}

			// A bare number below 200 that is a multiple of 5 is taken as a flight level, so "95"
			// gives FL95. Other values up to 99999, such as "97" or "2500", are read as altitude
			// in the user's units and converted back.
			if (int.TryParse(input, out fl))
			{
				if (fl > 0 && fl < 200 && fl % 5 == 0)
					return new VerticalPosition(VerticalPositionType.FlightLevel, fl);
				else if (fl > 0 && fl < 100000)
					return VerticalPosition.Altitude((int)Math.Round(FormattingOptions.Default.ConvertVerticalDistanceBack(fl)));
			}

			return VerticalPosition.Invalid;
		}

		/// <summary>
		/// Writes the aircraft button, then any aircraft warnings, then the fuel and weight
		/// buttons. The fuel and weight buttons are written only for a real aircraft, and the fuel
		/// button only for one that has tanks.
		/// </summary>
		private static void AddAircraft(StringBuilder html, Journey journey)
		{
			Aircraft aircraft = journey.Trip.Aircraft;
			html.AppendLine("<div class=\"horizontalbuttonstrip aircraft\">");

			html.AppendLine("<a class=\"button\" href=\"ios:chooseAircraft()\">");
			var symbolSize = new Size((int)ScaledRendering.MM(14), (int)ScaledRendering.MM(14));
			using (Bitmap bitmap = ProduceAircraftImage(aircraft.AirframeType, symbolSize))
			{
				html.Append("<img class=\"aircraftsymbol\" src=\"" + HtmlOutput.GenerateEmbeddedImageSource(bitmap) + "\" />");
			}
			html.AppendLine("<div class=\"aircrafttext\">");
			html.AppendLine("<div class=\"aircraftname\">" + HtmlOutput.HtmlEncode(aircraft.Name) + "</div>");
			// A registration is shown when present; otherwise a placeholder aircraft shows help
			// text, and a real aircraft without a registration shows nothing.
			if (aircraft.Registration.Length != 0)
			{
				html.AppendLine("<div class=\"aircraftregistration\">" + HtmlOutput.HtmlEncode(aircraft.Registration) + "</div>");
			}
			else if (aircraft.IsPlaceholder)
			{
				html.AppendLine("<div class=\"aircraftregistration\">" + HtmlOutput.HtmlEncode(LanguageStrings.HelpSimpleAircraft) + "</div>");
			}
			html.AppendLine("</div>");
			html.AppendLine("</a>");

			html.AppendLine("</div>");

			bool fuelWarning, weightWarning;
			AddAircraftWarnings(html, journey, out fuelWarning, out weightWarning);

			if (!aircraft.IsPlaceholder)
			{
				html.AppendLine("<div class=\"horizontalbuttonstrip aircraftconfigbuttons\">");

				if (aircraft.HasFuelTanks)
				{
					html.AppendLine("<a class=\"button\" href=\"ios:chooseFuel()\"><div class=\"textcontainer\">");
					double overload;
					double fuel = journey.WeightBalanceFuel.GetTotalPlannedFuel(out overload);
					html.AppendLine("<div class=\"buttonsubtitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingFuel) + "</div><div class=\"buttontitle\">" + HtmlOutput.HtmlEncode(aircraft.FormatFuel(fuel)) + "</div>");
					html.AppendLine("</div></a>");
				}

				html.AppendLine("<a class=\"button\" href=\"ios:showWeightBalance()\"><div class=\"textcontainer\">");
				// The weight shown is the total of the initial situation, before any fuel is
				// burned.
				var totalCalculationEntry = journey.WeightBalanceFuel.Results.InitialSituation.Total;
				html.AppendLine("<div class=\"buttonsubtitle\">" + HtmlOutput.HtmlEncode(FlightLogPrinter.TrimColon(LanguageStrings.LabelWeight)) + "</div><div class=\"buttontitle\">" + HtmlOutput.HtmlEncode(FormattingOptions.Default.FormatMass(totalCalculationEntry.Weight)) + "</div>");
				html.AppendLine("</div></a>");

				html.AppendLine("</div>");
			}
		}

		/// <summary>
		/// Each problem becomes its own panel. The two flags report whether any fuel or weight
		/// panel was written.
		/// </summary>
		public static void AddAircraftWarnings(StringBuilder html, Journey journey, out bool fuelWarning, out bool weightWarning)
		{
			fuelWarning = false;
			if (journey.Trip.Aircraft.HasFuelTanks)
			{
				double totalFuel;
				journey.WeightBalanceFuel.GetTotalPlannedFuel(out totalFuel);

				// Tank capacity is checked before planned fuel, so at most one fuel panel appears;
				// when capacity is short, the planned-fuel panel is skipped.
				if (journey.WeightBalanceFuel.FuelResults.MinimumFuel > journey.WeightBalanceFuel.GetMaximumUsableFuel())
				{
					AddAircraftWarning(html, LanguageStrings.NoticeInsufficientFuelCapacity);
					fuelWarning = true;
				}
				else if (journey.WeightBalanceFuel.FuelResults.MinimumFuel > totalFuel)
				{
					AddAircraftWarning(html, LanguageStrings.NoticeInsufficientFuelPlanned);
					fuelWarning = true;
				}
			}

			weightWarning = false;
			// When the aircraft is overweight, the envelope checks are skipped. Otherwise both
			// longitudinal and lateral panels can appear together.
			if (journey.WeightBalanceFuel.Results.InitialSituation.Overweight)
			{
				AddAircraftWarning(html, LanguageStrings.NoticeWeightBalanceOverweight);
				weightWarning = true;
			}
			else
			{
				if (!journey.WeightBalanceFuel.Results.AllLongitudinalWithinLimits)
				{
					AddAircraftWarning(html, LanguageStrings.NoticeWeightBalanceEnvelope);
					weightWarning = true;
				}
				if (!journey.WeightBalanceFuel.Results.AllLateralWithinLimits)
				{
					AddAircraftWarning(html, LanguageStrings.NoticeWeightBalanceEnvelopeLateral);
					weightWarning = true;
				}
			}

			// Legs with no flight model mean the model could not be built for this journey.
			if (journey.Legs.Count != 0 && journey.Model == null)
			{
				AddAircraftWarning(html, LanguageStrings.NoticeFlightModelFailed);
			}

			if (!journey.Trip.Aircraft.IsPlaceholder)
			{
				// Extra time at the start of each leg is summed, and the panel shows only when the
				// total is positive, e.g. 5 + 10 minutes gives 15.
				TimeSpan extraTotal = TimeSpan.Zero;
				foreach (var leg in journey.Legs)
					extraTotal += leg.ExtraTimeAtStart;
				if (extraTotal.TotalMinutes > 0)
				{
					string warning = String.Format(LanguageStrings.NoticeExtraTime, FormattingOptions.Default.FormatTimeSpan(extraTotal));
					AddAircraftWarning(html, warning);
				}
			}
		}

		private static void AddAircraftWarning(StringBuilder html, string s)
		{
			html.AppendLine("<div class=\"panel seriouswarningpanel aircraftwarning\">" + HtmlOutput.HtmlEncode(s) + "</div>");
		}

		public static void AddNameValueButton(StringBuilder html, string title, string value, string url)
		{
			AddNameValueButton(html, title, value, url, false);
		}

		/// <summary>
		/// The title and value are HTML-encoded, and warning adds the buttonwarning class, which
		/// airfieldsCss gives a pink background.
		/// </summary>
		public static void AddNameValueButton(StringBuilder html, string title, string value, string url, bool warning)
		{
			html.AppendLine("<a class=\"button" + (warning ? " buttonwarning" : "") + "\" href=\"" + url + "\">");
			html.AppendLine("<div class=\"textcontainer\">" + HtmlOutput.HtmlEncode(title) + "</div>");
			html.AppendLine("<div class=\"valuecontainer\">" + HtmlOutput.HtmlEncode(value) + "</div>");
			html.AppendLine("</a>");
		}

		private static Bitmap ProduceAircraftImage(AircraftSymbolType symbolType, Size size)
		{
			return ExampleMapImages.CreateExampleImage(size.Width, size.Height, (context, bounds) =>
			{
				AircraftDisplayOptions airdOptions = new AircraftDisplayOptions();
				// Converts the bitmap width from pixels to millimetres (pixels / DPI × 25.4) so
				// the symbol fills the image; 165 px at 300 dpi gives about 13.97 mm.
				airdOptions.SymbolSizeMM = (float)bounds.Width / ScaledRendering.DotsPerInch * 25.4f;

				AircraftRendering.DrawPlanAircraft(context, symbolType, airdOptions, new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2), 10);
			});
		}

		/// <summary>
		/// Inline CSS used by both pages. It places the aircraft symbol above the aircraft text,
		/// colours the value text and styles warning buttons.
		/// </summary>
		private const string airfieldsCss = "<style>\r\n.aircraftwarning\r\n{\r\n\ttext-align: center;\r\n}\r\n\r\n.valuecontainer\r\n{\r\n\ttext-align: right;\r\n}\r\n\r\ndiv.aircraftconfigbuttons .buttonsubtitle\r\n{\r\n\tcolor: black;\r\n}\r\n\r\ndiv.aircraftconfigbuttons .buttontitle, .valuecontainer\r\n{\r\n\tcolor: #005caf;\r\n}\r\n\r\na.shadowbutton\r\n{\r\n\t\tbackground: white;\r\n\t\tborder-radius: 50%;\r\n\t\ttext-decoration: none;\r\n\t\tcolor: #000;\r\n\t\tline-height: 1.5;\r\n\t\tfont-weight: bold;\r\n\t\ttext-align: center;\r\n\t\t-webkit-box-shadow: 0px 1px 5px 1px rgba(0,0,0,0.15);\r\n\t\t-moz-box-shadow: 0px 1px 5px 1px rgba(0,0,0,0.15);\r\n\t\tbox-shadow: 0px 1px 5px 1px rgba(0,0,0,0.15);\r\n}\r\n\r\n\ta.spanner {\r\n\t\twidth: 2em;\r\n\t\theight: 2em;\r\n\t\tdisplay: flex;\r\n\t\talign-items: center;\r\n\t\tjustify-content: center;\r\n\t\tmargin: 0em;\r\n\t}\r\n\r\ndiv.aircraft\r\n{\r\n\tmargin: 0.5em 0em 0em 0em;\r\n\tposition: relative;\r\n}\r\n\r\nimg.aircraftsymbol\r\n{\r\n\twidth: 3.3em;\r\n\tposition: absolute;\r\n\tleft: 50%;\r\n\ttop: -1.4em;\r\n\ttransform: translate(-50%, 0px);\r\n}\r\n\r\n.aircrafttext\r\n{\r\n\tpadding-top: 1.8em;\r\n}\r\n\r\n.aircraftname\r\n{\r\n\tfont-size: 110%;\r\n\tfont-weight: bold;\r\n}\r\n\r\n.aircraftregistration\r\n{\r\n\tcolor: #666;\r\n}\r\n\r\n.buttonwarning\r\n{\r\n\tbackground: #FFDBDB;\r\n}\r\n</style>\r\n";
	}
}
