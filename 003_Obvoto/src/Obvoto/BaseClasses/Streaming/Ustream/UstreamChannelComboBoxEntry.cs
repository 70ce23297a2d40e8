/*
 * Pairs a name with a channel id, and ToString yields only the name for display.
 */
using System;

namespace Obvoto.BaseClasses.Streaming.Ustream
{
	public class UstreamChannelComboBoxEntry
	{
		public String Name = "";
		public String ChannelId = "";
		/// <summary>
		/// Null arguments replace the empty-string defaults.
		/// </summary>
		public UstreamChannelComboBoxEntry(String name, String channelId)
		{
			this.Name = name;
			this.ChannelId = channelId;
		}

		public override String ToString()
		{
			return Name;
		}
	}
}
