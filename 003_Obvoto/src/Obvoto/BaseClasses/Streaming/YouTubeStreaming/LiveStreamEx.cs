/*
 * Defines the live-stream body that LiveStreamInsertRequestEx sends in place of the library's
 * LiveStream. It keeps the stream's etag, id, kind, snippet and status as they are. The cdn member
 * is swapped for LiveStreamCdnEx, which carries resolution and frame rate as two separate strings.
 */
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Google.Apis.Youtube.v3.Data;

namespace Obvoto.BaseClasses.Streaming.YouTubeStreaming
{
	/// <summary>
	/// Property names are lower-case. Implementing IDirectResponseSchema gives the type an ETag
	/// member.
	/// </summary>
	public class LiveStreamEx : IDirectResponseSchema
	{
		/// <summary>
		/// Typed as LiveStreamCdnEx rather than the library's cdn type. It stays null when the
		/// source stream has no cdn.
		/// </summary>
		public virtual LiveStreamCdnEx cdn
		{ 
			get 
			{ 
				return this._cdn;
			}
			
			set 
			{ 
				this._cdn = value;
			}
		}

		public virtual string etag
		{ 
			get 
			{ 
				return this._etag; 
			} 
			
			set 
			{ 
				this._etag = value; 
			} 
		}

		/// <summary>
		/// Reads and writes through etag, so ETag and etag always hold the same value.
		/// </summary>
		public virtual string ETag 
		{ 
			get 
			{ 
				return this.etag; 
			} 
			set 
			{ 
				this.etag = value; 
			} 
		}

		public virtual string id 
		{ 
			get 
			{ 
				return this._id; 
			}
			
			set 
			{ 
				this._id = value;
			}
		}

		public virtual string kind 
		{ 
			get 
			{ 
				return this._kind;
			}
			
			set 
			{
				this._kind = value;
			}
		}

		public virtual LiveStreamSnippet snippet 
		{ 
			get 
			{ 
				return this._snippet;
			}
			
			set 
			{
				this._snippet = value;
			}
		}

		public virtual LiveStreamStatus status 
		{
			get 
			{
				return this._status;
			}
			
			set 
			{ 
				this._status = value;
			}
		}

		private LiveStreamCdnEx _cdn;

		private string _etag;

		private string _id;

		private string _kind;

		private LiveStreamSnippet _snippet;

		private LiveStreamStatus _status;
	}

	/// <summary>
	/// Has no single format string. GetBody fills resolution and frameRate from the source format
	/// instead.
	/// </summary>
	public class LiveStreamCdnEx
	{	
		public virtual string resolution 
		{ 
			get 
			{ 
				return this._resolution;
			}
			
			set 
			{ 
				this._resolution = value;
			}
		}

		public virtual string frameRate 
		{ 
			get 
			{ 
				return this._frameRate; 
			} 
			
			set 
			{ 
				this._frameRate = value;
			}
		}

		/// <summary>
		/// Reuses the library's ingestion-info type unchanged.
		/// </summary>
		public virtual LiveStreamCdnIngestionInfo ingestionInfo 
		{ 
			get 
			{ 
				return this._ingestionInfo; 
			} 
			
			set 
			{ 
				this._ingestionInfo = value; 
			} 
		}

		public virtual string ingestionType 
		{ 
			get 
			{ 
				return this._ingestionType; 
			} 
			
			set 
			{ 
				this._ingestionType = value; 
			} 
		}

		private string _resolution;

		private string _frameRate;

		private LiveStreamCdnIngestionInfo _ingestionInfo;

		private string _ingestionType;
	}
}
