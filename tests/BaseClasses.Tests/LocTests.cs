/*
 * Tests the static Loc front end over a LocalizationManager built from in-memory tables. A lookup
 * uses the program's table in the chosen language first, then falls back to the program's English
 * text and to the library's strings. An unknown key gives an empty string. Each test restores the
 * language in finally, because Loc keeps the choice as state shared by all tests.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using Obvoto.BaseClasses.Localization;
using Xunit;

namespace BaseClasses.Tests
{
	public class LocTests
	{
		/// <summary>
		/// Answers GetString from a dictionary and returns null for a missing name, so a lookup
		/// falls through to the next table.
		/// </summary>
		private class TableResourceManager : ResourceManager
		{
			private readonly Dictionary<string, string> table;

			public TableResourceManager(Dictionary<string, string> table)
			{
				this.table = table;
			}

			public override string GetString(string name, CultureInfo culture)
			{
				return table.TryGetValue(name, out string text) ? text : null;
			}
		}

		[Fact]
		public void GetString_UsesProgramTableInItsLanguage_FallsBackToEnglishAndLibrary()
		{
			var program = new LocalizationManager(false);
			program.AddLanguage("English", new TableResourceManager(new Dictionary<string, string> { ["Greeting"] = "Hello", ["OnlyEnglish"] = "Only in English" }));
			program.AddLanguage("German", new TableResourceManager(new Dictionary<string, string> { ["Greeting"] = "Hallo", ["BC_DIALOG_BUTTON_OK"] = "Gut" }));
			Loc.AddLocalizationManager(program);
			string before = Loc.GetLanguage();
			try
			{
				Loc.SetLanguage("German");
				Assert.Equal("German", Loc.GetLanguage());
				Assert.Equal("de", Loc.GetLanguageCode());
				Assert.Equal("Hallo", Loc.GetString("Greeting"));
				Assert.Equal("Only in English", Loc.GetString("OnlyEnglish"));
				// the program's table is asked before the library's
				Assert.Equal("Gut", Loc.GetString("BC_DIALOG_BUTTON_OK"));
				// the library's German table is empty: its English text is used
				Assert.Equal("Cancel", Loc.GetString("BC_DIALOG_BUTTON_CANCEL"));
				Assert.Equal("", Loc.GetString("NO_SUCH_KEY"));

				Loc.SetLanguage("English");
				Assert.Equal("Hello", Loc.GetString("Greeting"));
			}
			finally
			{
				Loc.SetLanguage(before);
			}
		}

		[Fact]
		public void NewManagerWithDefaultStrings_UsesLanguageChosenInLoc()
		{
			string before = Loc.GetLanguage();
			CultureInfo uiBefore = CultureInfo.CurrentUICulture;
			try
			{
				// An en-US UI culture makes sure a German result comes from the language chosen in
				// Loc, not from the system culture.
				CultureInfo.CurrentUICulture = new CultureInfo("en-US");
				Loc.SetLanguage("German");
				var manager = new LocalizationManager(true);
				Assert.Equal("German", manager.GetLanguage());
				Assert.Equal("de", manager.GetLanguageCode());
			}
			finally
			{
				CultureInfo.CurrentUICulture = uiBefore;
				Loc.SetLanguage(before);
			}
		}
	}
}
