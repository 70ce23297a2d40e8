/*
 * Adds an optional boolean "default" query parameter to the YouTube live-broadcast list request.
 * The constructor registers its metadata, and the Default property holds the value sent.
 */
using Google.Apis.Services;
using Google.Apis.Util;
using System.Collections.Generic;

namespace Obvoto.BaseClasses.Streaming.YouTubeStreaming
{
	public class LiveBroadcastsListRequestEx : Google.Apis.Youtube.v3.LiveBroadcastsResource.ListRequest
	{
		public LiveBroadcastsListRequestEx(IClientService service, string part)
			: base(service, part)
		{
			// The inherited parameter table is copied into a new dictionary, which then replaces
			// it. Add throws if "default" is already a key.
			Dictionary <string, Google.Apis.Discovery.IParameter> newDictionary = new Dictionary<string, Google.Apis.Discovery.IParameter>(this._requestParameters);
			newDictionary.Add("default", new RuntimeParameter() { Name = "default", IsRequired = false, ParameterType = "query" });
			this._requestParameters = newDictionary;
		}

		[RequestParameter("default", RequestParameterType.Query)]
		public virtual bool? Default
		{
			get
			{
				return this._default;
			}
			set
			{
				this._default = value;
			}
		}

		private bool? _default;
	}
}
