/*
 * Defines one static class per language, each exposing a ResourceManager for the table named
 * Strings_<language> in this assembly. Every class gets its manager from StringTables.Table once,
 * when that class is first used. A table with no resources shows up only when a string is looked
 * up through it.
 */
using System.Resources;

namespace BaseClasses.Localization
{
	// The library's string tables, one per language (Strings_<language>.resx beside this file).
	// Only the English table holds texts; LocalizationManager falls back to it for the others.

	internal static class Strings_English { internal static ResourceManager ResourceManager { get; } = StringTables.Table("English"); }
	internal static class Strings_Chinese { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Chinese"); }
	internal static class Strings_Danish { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Danish"); }
	internal static class Strings_Dutch { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Dutch"); }
	internal static class Strings_French { internal static ResourceManager ResourceManager { get; } = StringTables.Table("French"); }
	internal static class Strings_German { internal static ResourceManager ResourceManager { get; } = StringTables.Table("German"); }
	internal static class Strings_Italian { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Italian"); }
	internal static class Strings_Japanese { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Japanese"); }
	internal static class Strings_Portuguese_Brazil { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Portuguese_Brazil"); }
	internal static class Strings_Portuguese_Portugal { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Portuguese_Portugal"); }
	internal static class Strings_Russian { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Russian"); }
	internal static class Strings_Spanish { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Spanish"); }
	internal static class Strings_Swedish { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Swedish"); }
	internal static class Strings_Arabic { internal static ResourceManager ResourceManager { get; } = StringTables.Table("Arabic"); }

	/// <summary>
	/// Builds every table's manager from its language name, so the names in the calls above must
	/// match the resource names in the assembly.
	/// </summary>
	internal static class StringTables
	{
		internal static ResourceManager Table(string language)
		{
			// For "German" the base name is BaseClasses.Localization.Strings_German. Every call
			// makes a new manager, but each language class calls only once.
			return new ResourceManager("BaseClasses.Localization.Strings_" + language, typeof(StringTables).Assembly);
		}
	}
}
