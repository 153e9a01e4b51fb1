/*
 * Checks how WeatherWarningOptions turns METARs, temperature spreads and TAFs into a
 * VfrConditionsType against a set of minima. Most cases parse a report with Metar.Parse and grade
 * it through Grade against the default options held in Minima. The threshold test builds its own
 * options instead, so the shared instance keeps its defaults for every other test.
 */
using System;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class WeatherGradingTests
    {
        /// <summary>
        /// Default minima shared by the tests and never changed, since a change would shift the
        /// grades the other tests expect.
        /// </summary>
        static readonly WeatherWarningOptions Minima = new WeatherWarningOptions();

        static VfrConditionsType Grade(string metar)
        {
            return WeatherWarningOptions.GetVfrConditionsWithUnknown(Metar.Parse(metar), Minima);
        }

        [Fact]
        public void MetarsAreGradedAgainstThePilotsMinima()
        {
            Assert.Equal(VfrConditionsType.Good, Grade("EGLL 131250Z 24010KT 9999 FEW030 15/08 Q1015"));
            Assert.Equal(VfrConditionsType.Good, Grade("EGLL 131250Z 24010KT CAVOK 15/08 Q1015"));
            Assert.Equal(VfrConditionsType.Marginal, Grade("EGLL 131250Z 24010KT 5000 BKN012 12/08 Q1015"));
            Assert.Equal(VfrConditionsType.Bad, Grade("EGLL 131250Z 24010KT 1500 FG OVC003 10/10 Q1015"));
        }

        [Fact]
        public void TheWorstPartOfAReportSetsItsGrade()
        {
            // Good visibility under a low overcast is bad; a good ceiling in poor visibility is marginal.
            Assert.Equal(VfrConditionsType.Bad, Grade("EGLL 131250Z 24010KT 9999 OVC005 12/08 Q1015"));
            Assert.Equal(VfrConditionsType.Marginal, Grade("EGLL 131250Z 24010KT 4000 SCT040 12/08 Q1015"));
            // Cumulonimbus and thunderstorms are bad whatever the ceiling and visibility.
            Assert.Equal(VfrConditionsType.Bad, Grade("EGLL 131250Z 24010KT 9999 FEW040CB 20/12 Q1015"));
            Assert.Equal(VfrConditionsType.Bad, Grade("EGLL 131250Z 24010KT 9999 TSRA SCT040 20/12 Q1015"));
            // A vertical visibility is the ceiling of an obscured sky.
            Assert.Equal(VfrConditionsType.Bad, Grade("EGLL 131250Z 24010KT 9999 VV002 12/08 Q1015"));
        }

        [Fact]
        public void ThresholdsAreInclusiveAndFollowTheOptions()
        {
            // With a 3000 ft minimum, BKN030 (3000 ft) meets it and is good, while BKN029 (2900
            // ft) falls just short and is marginal.
            var minima = new WeatherWarningOptions { GoodHorizontalVisibility = 10000, GoodOvercastBrokenCloudBase = 3000 };
            // A reported 9999 means 10 km or more, so it meets a 10 km minimum; a ceiling at the minimum is good.
            Assert.Equal(VfrConditionsType.Good, WeatherWarningOptions.GetVfrConditionsWithUnknown(Metar.Parse("EGLL 131250Z 24010KT 9999 BKN030 12/08 Q1015"), minima));
            Assert.Equal(VfrConditionsType.Marginal, WeatherWarningOptions.GetVfrConditionsWithUnknown(Metar.Parse("EGLL 131250Z 24010KT 9999 BKN029 12/08 Q1015"), minima));
        }

        [Fact]
        public void ReportsThatCannotBeGradedAreUnknown()
        {
            // The cast picks the METAR overload; a null report grades as Unknown and does not
            // throw.
            Assert.Equal(VfrConditionsType.Unknown, WeatherWarningOptions.GetVfrConditionsWithUnknown((Metar)null, Minima));
            // No visibility and no CAVOK: nothing to grade.
            Assert.Equal(VfrConditionsType.Unknown, Grade("EGLL 131250Z 24010KT 12/08 Q1015"));
            // GetVfrConditions, the form without Unknown, grades the same report that has no
            // visibility as Good; only the WithUnknown form reports Unknown.
            Assert.Equal(VfrConditionsType.Good, WeatherWarningOptions.GetVfrConditions(Metar.Parse("EGLL 131250Z 24010KT 12/08 Q1015"), Minima));
        }

        [Fact]
        public void TemperatureAndDewpointSpreadWarnsOfFog()
        {
            // With the default options, a spread of 1 degree is bad, 3 is marginal and 10 is good.
            Assert.Equal(VfrConditionsType.Bad, WeatherWarningOptions.GetTemperatureConditions(Minima, new TemperatureInformation(10, 9)));
            Assert.Equal(VfrConditionsType.Marginal, WeatherWarningOptions.GetTemperatureConditions(Minima, new TemperatureInformation(10, 7)));
            Assert.Equal(VfrConditionsType.Good, WeatherWarningOptions.GetTemperatureConditions(Minima, new TemperatureInformation(15, 5)));
        }

        [Fact]
        public void TafIsGradedAtATimeWithItsTemporaryChanges()
        {
            Taf taf = Taf.Parse("TAF EGLL 130500Z 1306/1412 24010KT 9999 SCT040 TEMPO 1312/1318 4000 RA BKN012");
            // FromDate is 06Z, the start of the 1306/1412 period. Two hours later (08Z) is before
            // the TEMPO from 12Z and stays good; eight hours later (14Z) is inside it, where 4000
            // m and BKN012 make the grade marginal.
            DateTime issue = taf.FromDate;
            // The main part alone ignores the TEMPO group and stays good.
            Assert.Equal(VfrConditionsType.Good, WeatherWarningOptions.GetVfrConditionsForMainTafPartWithUnknown(taf, Minima));
            Assert.Equal(VfrConditionsType.Good, WeatherWarningOptions.GetVfrConditionsWithUnknown(taf, issue.AddHours(2), Minima));
            Assert.Equal(VfrConditionsType.Marginal, WeatherWarningOptions.GetVfrConditionsWithUnknown(taf, issue.AddHours(8), Minima));
            // Outside its period a TAF says nothing.
            Assert.Equal(VfrConditionsType.Unknown, WeatherWarningOptions.GetVfrConditionsWithUnknown(taf, taf.ToDate.AddHours(2), Minima));
        }
    }
}
