using System.Resources;

namespace Obvoto.BaseClasses.Properties
{
	/// <summary>The library's own texts (Resources.resx beside this file).</summary>
	internal static class Resources
	{
		private static readonly ResourceManager resourceManager = new ResourceManager("Obvoto.BaseClasses.Properties.Resources", typeof(Resources).Assembly);

		/// <summary>"{0} {1}": product name and version.</summary>
		internal static string Label_Version => resourceManager.GetString("Label_Version");
	}
}
