namespace Obvoto.BaseClasses.Localization
{
	using System;
	using System.Collections.Generic;
	using System.Resources;
	using System.Globalization;
	using System.Windows.Forms;
	using System.Text;
	using global::BaseClasses.Localization;

	/// <summary>
	/// This class contains the methods of a LocalizationManager
	/// </summary>
	public class LocalizationManager
	{
		/// <summary>
		/// This variable is set to true if the language is right-to-left
		/// </summary>
		private bool isRightToLeftText = false;
		
		/// <summary>
		/// Reference to the resourcemanager of all loaded Languages
		/// </summary>
		private Dictionary<string, ResourceManager> loadedLanguages = new Dictionary<string, ResourceManager>();
		/// <summary>
		/// Reference to the resourcemanager of the current language file.
		/// </summary>
		private ResourceManager myLanguage;
		/// <summary>
		/// Reference to the resourcemanager of the fallback language file
		/// </summary>
		private ResourceManager myFallBackLanguage;
		/// <summary>
		/// The Name of the current language
		/// </summary>
		private string myLanguageName = "";
		/// <summary>
		/// The name of the fallback language
		/// </summary>
		private string myFallBackLanguageName = "";
		/// <summary>
		/// The Twoletter-Code for the current language
		/// </summary>
		private string myLanguageCode = "";

		/// <summary>
		/// Initializes a new Instance of the LocalizationManager-Class with the default language files
		/// </summary>
		/// <param name="defaultStrings">(true/false)whether to load the default included strings</param>
		public LocalizationManager(bool defaultStrings)
		{
			// load the default included strings
			if (defaultStrings)
			{
				// SetLanguage can only attach a table for names already registered, so
				// registration comes before any SetLanguage call.
				this.AddLanguage("English", Strings_English.ResourceManager);

				this.AddLanguage("Chinese (Simplified)", Strings_Chinese.ResourceManager);
				// Extra keys point to the same Chinese table, so the code and the native name
				// resolve as well.
				this.AddLanguage("zh-chs", Strings_Chinese.ResourceManager);
				this.AddLanguage("中文(简体)", Strings_Chinese.ResourceManager);
				this.AddLanguage("Danish", Strings_Danish.ResourceManager);
				this.AddLanguage("Dutch", Strings_Dutch.ResourceManager);
				this.AddLanguage("French", Strings_French.ResourceManager );
				this.AddLanguage("German", Strings_German.ResourceManager );
				this.AddLanguage("Italian", Strings_Italian.ResourceManager );
				this.AddLanguage("Japanese", Strings_Japanese.ResourceManager );
				this.AddLanguage("Portuguese (Portugal)", Strings_Portuguese_Portugal.ResourceManager );
				this.AddLanguage("Portuguese (Brazil)", Strings_Portuguese_Brazil.ResourceManager );
				this.AddLanguage("Russian", Strings_Russian.ResourceManager );
				this.AddLanguage("Spanish", Strings_Spanish.ResourceManager );
				this.AddLanguage("Swedish", Strings_Swedish.ResourceManager );
				this.AddLanguage("Arabic", Strings_Arabic.ResourceManager );

				// The stored choice is applied first; the system-language block below overwrites
				// name, code and direction, and the stored choice is applied again at the end.
				this.SetLanguage(Loc.GetLanguage());
			}

			// set default language: get the native system language
			if (CultureInfo.CurrentUICulture.Parent != null && CultureInfo.InvariantCulture != CultureInfo.CurrentUICulture.Parent)
			{
				// Portugues(Brasil) 
				if ("Portuguese (Brazil)" == CultureInfo.CurrentUICulture.EnglishName ||
					"Portuguese (Portugal)" == CultureInfo.CurrentUICulture.EnglishName)
				{
					// Both Portuguese variants keep their own culture, so Brazil and Portugal map
					// to separate tables. Other cultures use their neutral parent, e.g. "German
					// (Austria)" becomes "German".
					this.myLanguageName = CultureInfo.CurrentUICulture.EnglishName;
					this.myLanguageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
					this.isRightToLeftText = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
				}
				else
				{
					this.myLanguageName = CultureInfo.CurrentUICulture.Parent.EnglishName;
					this.myLanguageCode = CultureInfo.CurrentUICulture.Parent.TwoLetterISOLanguageName;
					this.isRightToLeftText = CultureInfo.CurrentUICulture.Parent.TextInfo.IsRightToLeft;
				}
				
				
			}
			else
			{
				// Reached for a neutral culture, whose parent is the invariant culture. Its own
				// name, code and direction are used.
				this.myLanguageName = CultureInfo.CurrentUICulture.EnglishName;
				this.myLanguageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
				this.isRightToLeftText = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
			}
			
			// If English was never added, only the name is stored; AddLanguage attaches the table
			// once English is registered.
			this.SetLanguage(this.myLanguageName);
			if (defaultStrings && !string.IsNullOrEmpty(Loc.GetLanguage()))
				this.SetLanguage(Loc.GetLanguage());
			this.SetFallbackLanguage("English");
		}

		/// <summary>
		/// Add a new Language to be loaded into the Manager
		/// </summary>
		/// <param name="language">The name of the language (e.g. German).  Must match the prefix on the resource file codeName (i.e. Strings_German.resx and then "German").</param>
		/// <param name="resourceManager">The resourcemanager that contains the stringtable of the language</param>
		/// <returns>True/False whether language could added</returns>
		public bool AddLanguage(string language, ResourceManager resourceManager)
		{
		
			if (this.loadedLanguages == null)
				return false;

			if (this.loadedLanguages.ContainsKey(language))
				return false;

			this.loadedLanguages.Add(language, resourceManager);

			// A language chosen before its table existed is applied now. Name, code and direction
			// are cleared so SetLanguage recomputes them from the culture list.
			if (this.myLanguageName.Length > 0 && language == this.myLanguageName && this.myLanguage == null)
			{
				this.myLanguageName = "";
				this.myLanguageCode = "";
				this.isRightToLeftText = false;

				this.SetLanguage(language);
			}

			// Same late binding for the fallback language.
			if (this.myFallBackLanguageName.Length > 0 && language == this.myFallBackLanguageName && this.myFallBackLanguage == null)
			{
				this.myFallBackLanguageName = "";
				this.SetFallbackLanguage(language);
			}
			return true;
		}

		/// <summary>
		/// Set the language, that has to be loaded by LocalizationManager
		/// </summary>
		/// <remarks>Language has to be loaded before (else no effect)</remarks>
		/// <param name="language">The language to be loaded (the name the language was added with, <see cref="SetFallbackLanguage"/> )</param>
		/// <returns>True/False whether prefered language could set</returns>
		public bool SetLanguage(string language)
		{
			// A repeated call for the active language skips the culture scan.
			if (this.myLanguageName == language && this.myLanguage != null)
				return true;
	
			if (this.loadedLanguages == null)
				return false;
			
			// The name is stored even when no table exists for it, so a later AddLanguage with
			// this name can attach one.
			this.myLanguageName = language;

			// Matching uses the English culture name, ignoring case. If nothing matches, code and
			// direction keep their previous values.
			foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
			{
				if (culture.EnglishName.ToLower() == language.ToLower())
				{
					if (culture.Parent != null && CultureInfo.InvariantCulture != culture.Parent)
					{
						// Portugues(Brasil) 
						if ("Portuguese (Brazil)" == culture.EnglishName ||
							"Portuguese (Portugal)" == culture.EnglishName)
						{
							this.myLanguageCode = culture.TwoLetterISOLanguageName;
							this.isRightToLeftText = culture.TextInfo.IsRightToLeft;
						}
						else
						{
							this.myLanguageCode = culture.Parent.TwoLetterISOLanguageName;
							this.isRightToLeftText = culture.Parent.TextInfo.IsRightToLeft;
						}
					}
					else
					{
						this.myLanguageCode = culture.TwoLetterISOLanguageName;
						this.isRightToLeftText = culture.TextInfo.IsRightToLeft;
					}
					break;
				}
			}
			
			if (!this.loadedLanguages.ContainsKey(language))
			{
				// An unregistered name containing "chinese" takes the first registered key
				// containing "chinese" in enumeration order. Otherwise the previous table stays,
				// and true is returned either way.
				if (language.ToLower().Contains("chinese"))
				{
					foreach (string name in loadedLanguages.Keys)
					{
						if (name.ToLower().Contains("chinese"))
						{
							this.myLanguage = this.loadedLanguages[name];
							break;
						}
					}
				}
				return true;
			}
			
			this.myLanguage = this.loadedLanguages[language];
			

			return true;
		}

		/// <summary>
		/// Set the fallback language to use if better suited translation isn't available.
		/// </summary>
		/// <param name="language">The fallback language (the name the language was added with, <see cref="SetLanguage"/>)</param>
		/// <returns>True/False whether prefered fallback language could set</returns>
		public bool SetFallbackLanguage(string language)
		{
			if (this.myFallBackLanguageName == language && this.myFallBackLanguage != null)
				return true;

			if (this.loadedLanguages == null)
				return false;	

			this.myFallBackLanguageName = language;

			// An unregistered name leaves the previous fallback table in place.
			if (this.loadedLanguages.ContainsKey(language))
			{
				this.myFallBackLanguage = this.loadedLanguages[language];
			}
			return true;
		}

		/// <summary>
		/// Returns the current language
		/// </summary>
		/// <returns>current language</returns>
		public string GetLanguage()
		{
	
			return this.myLanguageName;
		}

		/// <summary>
		/// Returns the Twoletter-Code of the current language
		/// </summary>
		/// <returns>Twoletter-Code</returns>
		public string GetLanguageCode()
		{
			return this.myLanguageCode;
		}

		/// <summary>
		/// Return True/False whether the localized text is in Right-To-Left-Languages
		/// </summary>
		public bool IsRightToLeftText
		{
			get { return this.isRightToLeftText; }
		}

		/// <summary>
		/// Returns the current fallbacklanguage
		/// </summary>
		/// <returns>the fallbacklanguage</returns>
		public string GetFallbackLanguage()
		{
			return this.myFallBackLanguageName;
		}

		/// <summary>
		/// Replace the text content of and automatic passes down to child controls
		/// </summary>
		/// <param name="parentControl">the parent control ( = Window)</param>
		public void LocalizeControls(Control parentControl)
		{
			if (parentControl == null)
				return;
			
			// Children are translated before the window. The window's own key is its bare Name.
			this.LocalizeControls(parentControl, parentControl);
			this.LocalizeControl(parentControl, null);
		}

		/// <summary>
		/// Returns the stringcontent of a Resource-Key from the current LanguageFile
		/// </summary>
		/// <param name="resString">the required resourcekey</param>
		/// <returns>the value of the resourcekey</returns>
		public string GetString(string resString)
		{
			if (resString == null)
				return "";

			string returnString = null;
			
			if (this.myLanguage != null)
			{
				// ResourceManager returns null for a missing key, and only null passes the lookup
				// on to the fallback. An empty string does not.
				returnString = this.myLanguage.GetString(resString);
				if (this.IsRightToLeftText && !string.IsNullOrEmpty(returnString))
				{
					// RLM marks on both ends keep neutral characters at the edges in right-to-left
					// order.
					returnString = Loc.RLM + returnString + Loc.RLM;
				}
				
			}

			if (returnString == null && this.myFallBackLanguage != null)
			{
				returnString = this.myFallBackLanguage.GetString(resString);

				// This tests Loc's direction, not this instance's, and appends an LRM after text
				// taken from the fallback table.
				if (!string.IsNullOrEmpty(returnString) && Loc.IsRightToLeftText)
				{
					var culture = new CultureInfo("ar-EG");
					var r = new StringBuilder(returnString);
					r.AppendFormat(culture, Loc.LRM);
					returnString = r.ToString();
				}
			}

			if (returnString != null)
			{
				// Resource text may hold literal backslash-n and backslash-t; these become a real
				// newline and tab.
				returnString = returnString.Replace(@"\n", "\n");
				returnString = returnString.Replace(@"\t", "\t");
				return returnString;
			}

			// The result is never null, so callers can test Length directly.
			return "";
		}

		/// <summary>
		/// Replace the text content of a control's child controls
		/// </summary>
		/// <param name="parentControl">The parent control ( = Window)</param>
		/// <param name="control">The current control ( = Sub-Control )</param>
		private void LocalizeControls(Control parentControl, Control control)
		{
			if (parentControl == null)
				return;

			if (control == null)
				return;

			// Depth-first: each child subtree is finished before its parent.
			foreach (Control childControl in control.Controls)
			{
				this.LocalizeControls(parentControl, childControl);
			}
			this.LocalizeControl(parentControl, control);
		}

		/// <summary>
		/// Replace the text content of a control (searching for a stringresource by the control.name)
		/// </summary>
		/// <param name="parentControl">The parent control ( = Window)</param>
		/// <param name="control">The current control ( = Sub-Control )</param>
		private void LocalizeControl(Control parentControl, Control control)
		{
			if (parentControl == null)
				return;
			
			// The key is "WindowName.ControlName", e.g. "MainForm.okButton". An empty translation
			// leaves the text unchanged.
			string stringresource = parentControl.Name;

			if (control != null)
				stringresource += "." + control.Name;		
			
			string controlTranslation = this.GetString(stringresource);

			if (controlTranslation.Length > 0)
			{
				Control target = control ?? parentControl;
				target.Text = controlTranslation;
			}
		}
	}
}
