using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Obvoto.BaseClasses.Localization
{
	/// <summary>
	/// The program-wide language. Looks keys up in the registered string tables (the program's
	/// first, then this library's own) in the current language, falling back to English.
	/// </summary>
	public static class Loc
	{
		/// <summary>Left-to-right mark.</summary>
		public const string LRM = "\u200E";

		/// <summary>Right-to-left mark.</summary>
		public const string RLM = "\u200F";

		// Set before the library's manager is made: its constructor asks for GetLanguage().
		private static string language;
		private static readonly List<LocalizationManager> managers = new List<LocalizationManager>();
		private static readonly LocalizationManager library = new LocalizationManager(true);

		static Loc()
		{
			managers.Add(library);
		}

		/// <summary>
		/// Adds the program's string tables. They are asked before the ones added earlier and
		/// before the library's own; the manager is switched to the current language.
		/// </summary>
		public static void AddLocalizationManager(LocalizationManager manager)
		{
			lock (managers)
			{
				manager.SetLanguage(GetLanguage());
				managers.Insert(0, manager);
			}
		}

		/// <summary>Switches every registered manager to the language (its English name, e.g. "German").</summary>
		public static void SetLanguage(string languageName)
		{
			lock (managers)
			{
				language = languageName;
				foreach (LocalizationManager manager in managers)
					manager.SetLanguage(languageName);
			}
		}

		/// <summary>The English name of the current language; by default the system's.</summary>
		public static string GetLanguage()
		{
			return language ?? library?.GetLanguage() ?? "";
		}

		/// <summary>The two-letter code of the current language.</summary>
		public static string GetLanguageCode()
		{
			return library.GetLanguageCode();
		}

		public static bool IsRightToLeftText => library != null && library.IsRightToLeftText;

		/// <summary>The text of the key, or "" when no table holds it.</summary>
		public static string GetString(string key)
		{
			lock (managers)
			{
				foreach (LocalizationManager manager in managers)
				{
					string text = manager.GetString(key);
					if (text.Length > 0)
						return text;
				}
			}
			return "";
		}

		/// <summary>
		/// Gives each named element of the window whose name is a key the key's text: the title
		/// of the window, the content of buttons, labels and check boxes that show text, the header
		/// of tab items and expanders, the text of text blocks.
		/// </summary>
		public static void LocalizeWindow(Window window)
		{
			LocalizeElement(window);
		}

		private static void LocalizeElement(object element)
		{
			if (element is FrameworkElement frameworkElement && !string.IsNullOrEmpty(frameworkElement.Name))
			{
				string text = GetString(frameworkElement.Name);
				if (text.Length > 0)
				{
					if (element is Window window)
						window.Title = text;
					else if (element is HeaderedContentControl headered)
						headered.Header = headered.Header == null || headered.Header is string ? text : headered.Header;
					else if (element is ContentControl content)
						content.Content = content.Content == null || content.Content is string ? text : content.Content;
					else if (element is TextBlock textBlock)
						textBlock.Text = text;
				}
			}

			if (element is DependencyObject dependencyObject)
			{
				foreach (object child in LogicalTreeHelper.GetChildren(dependencyObject))
					LocalizeElement(child);
			}
		}
	}

	/// <summary>Formats of localized texts.</summary>
	public static class LocConstants
	{
		/// <summary>Short date and time of the current culture.</summary>
		public const string FORMAT_DATETIME_SHORT = "g";
	}
}
