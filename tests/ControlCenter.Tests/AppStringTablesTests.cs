using Obvoto.BaseClasses.Localization;
using Xunit;

namespace ControlCenter.Tests
{
    public class AppStringTablesTests
    {
        [Fact]
        public void TablesGiveTheLanguageAndFallBackToEnglish()
        {
            AppTestSetup.InitializeApp();
            var language = Loc.GetLanguage();
            try
            {
                Loc.SetLanguage("Portuguese (Brazil)");
                Assert.Equal("Voltar", Loc.GetString("AddWifiAccessoryWindow_Back"));

                // The German table holds no texts yet.
                Loc.SetLanguage("German");
                Assert.Equal("Back", Loc.GetString("AddWifiAccessoryWindow_Back"));
            }
            finally
            {
                Loc.SetLanguage(language);
            }
        }
    }
}
