/*
 * Builds the HTML body of an aerodrome's administrative information page as a single string.
 * GenerateAdminInformation writes a tappable header, then appends contact details, fuel, and sun
 * times, all into one shared StringBuilder. Each helper writes its own section title and emits
 * nothing when it has no data. Fuel entries merge the aerodrome's declared fuels with live prices
 * from the feedback manager. Sun times are calculated for the current UTC moment, so the output
 * changes each time it is generated.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

namespace Garvelix.PelroZo.Briefing
{
    static class AdminInformationHtmlOutput
    {
        /// <summary>
        /// Returns HtmlParts whose title is the localized window title, whose second argument is
        /// empty, and whose body is the generated markup, with three stylesheets attached and
        /// borders turned off.
        /// </summary>
        public static HtmlParts GenerateAdminInformation(
            ApplicationEnvironment environment,
            Aerodrome airfield)
        {
            var html = new StringBuilder();
            html.AppendLine("<div class=\"sections\">");

            // The whole header is wrapped in a link with the ios:showLocation() href, so tapping
            // anywhere on the logo, name or subtitle triggers that command.
            html.AppendLine("<a class=\"noattributes\" href=\"ios:showLocation()\">");
            html.AppendLine("<div class=\"pageheader\">");

            var logo = AirfieldHtmlOutput.ProduceAirfieldImage(
                airfield,
                new Size(96, 96),
                null);

            html.AppendLine("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(logo) + "\" />");
            html.AppendLine("<div class=\"textcontainer\">");
            html.AppendLine("<div class=\"title\">" + HtmlOutput.HtmlEncode(airfield.Name) + "</div>");

            // The subtitle prefers the ICAO identifier and falls back to the local identifier.
            // Elevation and the availability are then appended, comma-separated. For example, an
            // ICAO aerodrome with elevation and PPR yields "identifier, formatted elevation, PPR".
            var subtitle = airfield.IcaoEntity != null ?
                            airfield.IcaoEntity.Identifier :
                            airfield.LocalIdentifier;

            if (airfield.HasElevation)
            {
                // The separator is added only when text already exists, so an empty identifier
                // does not leave a leading comma.
                if (subtitle.Length != 0) subtitle += ", ";
                subtitle += FormattingOptions.Default.FormatVerticalDistance(airfield.Elevation);
            }

            if (airfield.Availability == AirfieldAvailability.PPR || airfield.Availability == AirfieldAvailability.CustomsOnRequest)
            {
                if (subtitle.Length != 0) subtitle += ", ";
                // Only the PPR and CustomsOnRequest values are shown, written with the enum's own
                // name.
                subtitle += airfield.Availability;
            }

            html.AppendLine("<div class=\"subtitle\">");
            html.AppendLine(HtmlOutput.HtmlEncode(subtitle) + "<br />");
            html.AppendLine("</div>");

            html.AppendLine("</div>");
            html.AppendLine("</div>");
            html.AppendLine("</a>");

            // The sections appear in the order contact, fuel, then sun. The closing div that
            // follows ends the outer "sections" container opened at the top.
            AppendContact(html, airfield);

            AppendFuel(html, airfield, environment.AirfieldFeedbackManager);

            AppendSun(html, airfield);

            html.AppendLine("</div>");

            var html2 = new HtmlParts(
                LanguageStrings.WindowAdminInformation,
                string.Empty,
                html.ToString());

            html2.EmbeddedStylesheets = new string[] {
                "general.css",
                "airfields.css",
                "buttons.css"
            };

            html2.NoBorder = true;

            return html2;
        }

        /// <summary>
        /// Writes sunrise and sunset rows by comparing two calculations for the same position and
        /// moment. The second calculation passes true and supplies the values labelled MCT and ECT.
        /// DateTime.MinValue marks a time that was not found.
        /// </summary>
        private static void AppendSun(
            StringBuilder html,
            Aerodrome airfield)
        { 
            var utcNow = DateTime.UtcNow;

            var sun = SunCalculations.ForDate(
                airfield.Position.LatitudeInDegrees,
                airfield.Position.LongitudeInDegrees,
                utcNow,
                false);

            var sunMct = SunCalculations.ForDate(
                airfield.Position.LatitudeInDegrees,
                airfield.Position.LongitudeInDegrees,
                utcNow,
                true);

            // If no time was found in either calculation, the whole section, including its title,
            // is left out.
            if (sun.Sunrise == DateTime.MinValue &&
                sun.Sunset == DateTime.MinValue &&
                sunMct.Sunrise == DateTime.MinValue &&
                sunMct.Sunset == DateTime.MinValue)
            {
                return;
            }

            html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingSunTimes) + "</div>");

            var kv = new HtmlKeyValueStrip(HtmlKeyValueStripStyle.Horizontal);

            // The MCT/sunrise pair needs both sunrise values. The sunset/ECT pair needs all four
            // values, so it can be dropped even when the sunrise pair is shown.
            if (sun.Sunrise != DateTime.MinValue && sunMct.Sunrise != DateTime.MinValue)
            {
                kv.Entries.Add(new HtmlKeyValue("MCT", FormatSunTime(utcNow, sunMct.Sunrise)));
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelSunrise, FormatSunTime(utcNow, sun.Sunrise)));
            }

            if (sun.Sunrise != DateTime.MinValue && sun.Sunset != DateTime.MinValue &&
                sunMct.Sunrise != DateTime.MinValue && sunMct.Sunset != DateTime.MinValue)
            {
                kv.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelSunset, FormatSunTime(utcNow, sun.Sunset)));
                kv.Entries.Add(new HtmlKeyValue("ECT", FormatSunTime(utcNow, sunMct.Sunset)));
            }

            html.AppendLine(kv.GenerateHtml());
        }

        /// <summary>
        /// Shows only the time when the result falls on the day before, the same day as, or the day
        /// after the base date, and the full date and time otherwise. For example, a result two
        /// days after the base date gets a date, while one on the next day does not.
        /// </summary>
        private static string FormatSunTime(DateTime baseDate, DateTime result)
        {
            if (result.Date > baseDate.Date.AddDays(1) || result.Date < baseDate.Date.AddDays(-1))
            {
                return FormattingOptions.Default.FormatDateTime(result, false);
            }
            else
            {
                return FormattingOptions.Default.FormatTime(result);
            }
        }

        /// <summary>
        /// Appends telephone, email and website button strips, opening hours and informational
        /// metadata, each only when non-empty.
        /// </summary>
        private static void AppendContact(
            StringBuilder html,
            Aerodrome airfield)
        {
            var telephone = new List<AirfieldContact>(AirfieldContact.ParseContactList(airfield.Telephone));

            if (telephone.Count != 0)
            {
                html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.LabelTelephone) + "</div>");
                html.AppendLine("<div class=\"verticalbuttonstrip\">");

                foreach (var tel in telephone)
                {
                    // The tel: link uses the sanitized number, while the visible title keeps the
                    // contact text as entered.
                    html.Append("<a class=\"button\" href=\"tel:" + AirfieldContact.SanitizeTelephoneNumber(tel.Contact) + "\">");
                    html.Append("<div class=\"textcontainer\">");
                    html.Append("<div class=\"buttontitle\">" + HtmlOutput.HtmlEncode(tel.Contact) + "</div>");
                    html.Append("<div class=\"buttonsubtitle\">" + HtmlOutput.HtmlEncode(tel.Description) + "</div>");
                    html.Append("</div>");
                    html.AppendLine("</a>");
                }

                html.AppendLine("</div>");
            }

            var email = new List<AirfieldContact>(AirfieldContact.ParseContactList(airfield.Email));

            if (email.Count != 0)
            {
                html.AppendLine("<div class=\"sectiontitle\">Email</div>");
                html.AppendLine("<div class=\"verticalbuttonstrip\">");

                foreach (var em in email)
                {
                    html.Append("<a class=\"button\" href=\"mailto:" + HtmlOutput.HtmlEncode(em.Contact) + "\">");
                    html.Append("<div class=\"textcontainer\">");
                    html.Append("<div class=\"buttontitle\">" + HtmlOutput.HtmlEncode(em.Contact) + "</div>");
                    html.Append("<div class=\"buttonsubtitle\">" + HtmlOutput.HtmlEncode(em.Description) + "</div>");
                    html.Append("</div>");
                    html.AppendLine("</a>");
                }

                html.AppendLine("</div>");
            }

            var urls = new List<AirfieldContact>(AirfieldContact.ParseContactList(airfield.Url));

            if (urls.Count != 0)
            {
                html.AppendLine("<div class=\"sectiontitle\">Website</div>");
                html.AppendLine("<div class=\"verticalbuttonstrip\">");

                foreach (var url in urls)
                {
                    html.Append("<a class=\"button\" href=\"" + HtmlOutput.HtmlEncode(url.Contact) + "\">");
                    html.Append("<div class=\"textcontainer\">");
                    html.Append("<div class=\"buttontitle\">" + HtmlOutput.HtmlEncode(url.Contact) + "</div>");
                    html.Append("<div class=\"buttonsubtitle\">" + HtmlOutput.HtmlEncode(url.Description) + "</div>");
                    html.Append("</div>");
                    html.AppendLine("</a>");
                }

                html.AppendLine("</div>");
            }

            if (airfield.OpeningHours.Length != 0)
            {
                html.AppendLine("<div class=\"sectiontitle\">Opening Hours</div>");
                html.AppendLine("<div class=\"infoappearance\"><div class=\"openinghours\">");

                // Lines are split on CRLF only, and empty lines are dropped.
                var lines = airfield.OpeningHours.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    // A line fully wrapped in parentheses is shown in bold without them. For
                    // example, "(Summer)" renders as bold "Summer".
                    if (line.StartsWith("(") && line.EndsWith(")"))
                    {
                        html.Append("<span style=\"font-weight: bold\">" + HtmlOutput.HtmlEncode(line.Substring(1, line.Length - 2)) + "</span> ");
                    }
                    else
                    {
                        html.Append(HtmlOutput.HtmlEncode(line) + " ");
                    }

                    html.AppendLine("<br />");
                }

                html.AppendLine("</div></div>");
            }

            if (!airfield.Metadata.IsEmpty)
            {
                foreach (var section in airfield.Metadata.Sections)
                {
                    // Only sections whose purpose is Information are rendered. A section without a
                    // header still gets its entries block.
                    if (section.Purpose == AerodromeMetadataSectionPurpose.Information)
                    {
                        if (!String.IsNullOrEmpty(section.Header))
                        {
                            html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(section.Header) + "</div>");
                        }

                        html.AppendLine("<div class=\"infoappearance\">");

                        foreach (var entry in section.Entries)
                        {
                            // An entry with an empty key is shown as a single free-text block.
                            // Otherwise the key and value are shown as a two-column list entry.
                            if (entry.Key.Length == 0)
                            {
                                html.AppendLine("<div class=\"openinghours\">" + HtmlOutput.HtmlEncode(entry.Value) + "</div>");
                            }
                            else
                            {
                                html.Append("<div class=\"listentry\">");
                                html.Append("<div>" + HtmlOutput.HtmlEncode(entry.Key) + "</div>");
                                html.Append("<div>" + HtmlOutput.HtmlEncode(entry.Value) + "</div>");
                                html.Append("</div>");
                            }
                        }

                        html.AppendLine("</div>");
                    }
                }
            }
        }

        /// <summary>
        /// Collects live fuel prices for the aerodrome's position and copies each price, stamping
        /// it with the live data's currency. It then lists the declared fuels, followed by any
        /// priced fuel types that were not declared.
        /// </summary>
        private static void AppendFuel(
            StringBuilder html,
            Aerodrome airfield,
            AirfieldLiveDataManager fuelPriceManager)
        {
            var liveData = fuelPriceManager.FindLiveData(airfield.Position);
            List<FuelPriceEntry> fuelPrices = new List<FuelPriceEntry>();

            if (liveData != null && liveData.HasFuelPrices)
            {
                foreach (var fuelPrice in liveData.FuelPrices)
                {
                    fuelPrices.Add(new FuelPriceEntry
                    {
                        FuelType = fuelPrice.FuelType,
                        Price = fuelPrice.Price,
                        Recorded = fuelPrice.Recorded,
                        Currency = liveData.Currency
                    });
                }
            }
            
            // When there are neither declared fuels nor live prices, no fuel heading is written.
            if (airfield.Fuel.Length == 0 && fuelPrices.Count == 0)
            {
                return;
            }

            html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingFuel) + "</div>");

            var kv = new HtmlKeyValueStrip(HtmlKeyValueStripStyle.Vertical);
            // Records which types the declared fuels have already listed, so the second loop adds
            // only priced types that are missing. Those extra rows get no comment qualifier.
            var fuelTypes = new HashSet<FuelType>();

            foreach (var fuel in airfield.Fuel)
            {
                AppendFuelEntry(kv, fuel.Type, fuel.Comments, fuelPrices);
                fuelTypes.Add(fuel.Type);
            }

            foreach (var fuelPrice in fuelPrices)
            {
                if (!fuelTypes.Contains(fuelPrice.FuelType))
                {
                    AppendFuelEntry(kv, fuelPrice.FuelType, String.Empty, fuelPrices);
                }
            }

            html.AppendLine(kv.GenerateHtml());
        }

        /// <summary>
        /// Adds one row per fuel type. If a price exists, the value reads as currency per volume
        /// unit, followed by the recorded day and month. Otherwise it reads "Available".
        /// </summary>
        private static void AppendFuelEntry(
            HtmlKeyValueStrip kv,
            FuelType fuelType,
            string comments,
            List<FuelPriceEntry> fuelPrices)
        {
            string name = WeightBalanceFuel.GetFriendlyFuelType(fuelType);

            string value;
            var price = FindFuelPrice(fuelPrices, fuelType);
            if (price != null)
            {
                // The stored price is passed through ConvertLiquidVolumeBack before formatting, so
                // the figure matches the unit name appended after the slash.
                var priceAsDecimal = FormattingOptions.Default.ConvertLiquidVolumeBack((double)price.Price);
                var formattedPrice = CurrencyInformation.FormatCurrency(price.Currency, (decimal)priceAsDecimal);
                // The recorded date uses the invariant culture, so the month abbreviation does not
                // change with the user's locale.
                value = formattedPrice + "/" + FormattingOptions.Default.GetLiquidVolumeUnits() + ", " + price.Recorded.ToString("d MMM", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                value = "Available";
            }

            kv.Entries.Add(new HtmlKeyValue(name, value)
            {
                Qualifier = !String.IsNullOrEmpty(comments) ? comments : null
            });
        }

        /// <summary>
        /// Returns the first entry in list order that matches the fuel type, or null if none does.
        /// </summary>
        private static FuelPriceEntry FindFuelPrice(List<FuelPriceEntry> fuelPrices, FuelType fuelType)
        {
            foreach (var fuelPrice in fuelPrices)
            {
                if (fuelPrice.FuelType == fuelType)
                    return fuelPrice;
            }
            return null;
        }
    }
}
