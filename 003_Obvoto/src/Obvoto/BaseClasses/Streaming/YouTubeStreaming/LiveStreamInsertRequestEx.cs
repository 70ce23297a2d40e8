/*
 * Overrides the body of a live-stream insert request. The library's LiveStream is copied into a
 * LiveStreamEx before sending, and its single cdn format string is split into resolution and frame
 * rate.
 */
using Google.Apis.Services;
using System;

namespace Obvoto.BaseClasses.Streaming.YouTubeStreaming
{
	public class LiveStreamInsertRequestEx : Google.Apis.Youtube.v3.LiveStreamsResource.InsertRequest
	{
		public LiveStreamInsertRequestEx(IClientService service, Google.Apis.Youtube.v3.Data.LiveStream body, string part)
			: base(service, body, part)
		{
		}

		protected override object GetBody()
		{
			LiveStreamEx v = new LiveStreamEx();

			v.etag = this.Body.ETag;
			v.id = this.Body.Id;
			v.kind = this.Body.Kind;
			v.snippet = this.Body.Snippet;
			v.status = this.Body.Status;

			// When the source has no cdn, the sent body has a null cdn.
			if (this.Body.Cdn != null)
			{
				v.cdn = new LiveStreamCdnEx();
				v.cdn.resolution = this.Body.Cdn.Format;
				// For example, "1080p60" becomes resolution "1080" at "60fps". A format without
				// "p60", such as "720p", is kept whole at "30fps".
				if (v.cdn.resolution.Contains("p60"))
				{
					v.cdn.resolution = v.cdn.resolution.Replace("p60", "");
					v.cdn.frameRate = "60fps";
				}
				else
				{
					v.cdn.frameRate = "30fps";
				}

				v.cdn.ingestionInfo = this.Body.Cdn.IngestionInfo;
				v.cdn.ingestionType = this.Body.Cdn.IngestionType;
			}

			return v;
		}
	}
}
