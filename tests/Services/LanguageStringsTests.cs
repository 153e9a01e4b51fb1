/*
 * Checks that LanguageStrings follows the culture set on it, reading the satellite tables for
 * German and French, and restores the previous culture afterwards.
 */
using System.Globalization;
using Garvelix.PelroZo.Properties;
using Xunit;

namespace GarvelixPelroZo.Tests.Services
{
    public class LanguageStringsTests
    {
        [Fact]
        public void StringsFollowTheChosenCulture()
        {
            CultureInfo previous = LanguageStrings.Culture;
            try
            {
                LanguageStrings.Culture = new CultureInfo("de-DE");
                // The language's own name comes from its satellite table; the other strings fall
                // back to the neutral table.
                Assert.Equal("Deutsch", LanguageStrings.LanguageName);
                Assert.Equal("Log in", LanguageStrings.ButtonLogIn);

                LanguageStrings.Culture = new CultureInfo("en-GB");
                Assert.Equal("English", LanguageStrings.LanguageName);
                // Asking the ResourceManager for an explicit culture reads the French table
                // without changing the current culture.
                Assert.Equal("Français", LanguageStrings.ResourceManager.GetString("LanguageName", new CultureInfo("fr-FR")));
            }
            finally
            {
                LanguageStrings.Culture = previous;
            }
        }
    }
}
