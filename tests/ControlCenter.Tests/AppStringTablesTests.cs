/*
 * Checks that the string tables give the chosen language's text and fall back to English for a
 * language whose table is empty.
 */
using Xunit;

namespace ControlCenter.Tests
{
    public class AppStringTablesTests
    {
        [Fact]
        public void TablesGiveTheLanguageAndFallBackToEnglish()
        {
            var tables = App.CreateStringTables();

            tables.SetLanguage("Portuguese (Brazil)");
            Assert.Equal("Voltar", tables.GetString("AddWifiAccessoryWindow_Back"));

            // The German table holds no texts yet.
            tables.SetLanguage("German");
            Assert.Equal("Back", tables.GetString("AddWifiAccessoryWindow_Back"));
        }
    }
}
