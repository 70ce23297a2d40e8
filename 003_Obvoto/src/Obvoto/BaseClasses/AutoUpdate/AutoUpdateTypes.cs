/*
 * Plain data classes that XmlSerializer maps to and from an auto-update XML document: one version
 * entry with its download links and release notes in several languages.
 */
using System;
using System.Xml.Serialization;
namespace Obvoto.BaseClasses.AutoUpdate
{
	#region Classes
	public class AutoUpdateContent_Version
	{
		[XmlAttribute("Enabled")]
		public Boolean enabled = false;
		[XmlAttribute("Version")]
		public String version = fi.bra(1554);
		[XmlAttribute("Date")]
		public String date = "";
		[XmlElement("DownloadUrl")]
		public String downloadUrl = "";
		[XmlElement("DownloadUrl64")]
		public String downloadUrl64 = "";
		/// <summary>
		/// Serialized as a ReleaseNotes element that wraps LocalizedText items; it defaults to
		/// null, so code reading it must handle a missing list.
		/// </summary>
		[XmlArrayItem("LocalizedText")]
		[XmlArray("ReleaseNotes")]
		public AutoUpdateContent_LocalizedText[] releaseNotes = null;
	};
	public class AutoUpdateContent_LocalizedText
	{
		[XmlAttribute("Default")]
		public Boolean defaultLanguage = false;
		[XmlAttribute("Language")]
		public String language = "";
		[XmlAttribute("Url")]
		public String url = "";
		[XmlElement("Text")]
		public String text = "";
	};
	#endregion
}
