using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obvoto.BaseClasses
{
	/// <summary>
	/// One event of an MParticleRequest batch: its type and its data.
	/// </summary>
	[DataContract]
	public class MParticleEvent
	{
		public MParticleEvent(string eventType, MParticleEventData data)
		{
			EventType = eventType;
			Data = data;
		}

		[DataMember(Name = "event_type")]
		public string EventType { get; private set; }

		[DataMember(Name = "data")]
		public MParticleEventData Data { get; private set; }
	}

	/// <summary>
	/// The data every event carries: the session it belongs to and when it happened.
	/// </summary>
	[DataContract]
	public abstract class MParticleEventData
	{
		protected MParticleEventData(Guid sessionKey, Dictionary<string, object> customAttributes = null)
		{
			SessionUUID = sessionKey.ToString();
			TimestampUnixtimeMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			CustomAttributes = customAttributes;
		}

		[DataMember(Name = "session_uuid", EmitDefaultValue = false)]
		public string SessionUUID { get; private set; }

		[DataMember(Name = "timestamp_unixtime_ms")]
		public long TimestampUnixtimeMs { get; private set; }

		[DataMember(Name = "custom_attributes", EmitDefaultValue = false)]
		public Dictionary<string, object> CustomAttributes { get; private set; }
	}

	[DataContract]
	public class MParticleEventSessionStart : MParticleEventData
	{
		public MParticleEventSessionStart(Guid sessionKey, Dictionary<string, object> customAttributes)
			: base(sessionKey, customAttributes)
		{
		}
	}

	[DataContract]
	public class MParticleEventSessionEnd : MParticleEventData
	{
		public MParticleEventSessionEnd(Guid sessionKey, ulong sessionDurationMs)
			: base(sessionKey)
		{
			SessionDurationMs = sessionDurationMs;
		}

		[DataMember(Name = "session_duration_ms")]
		public ulong SessionDurationMs { get; private set; }
	}

	[DataContract]
	public class MParticleEventScreenView : MParticleEventData
	{
		public MParticleEventScreenView(Guid sessionKey, string screenName)
			: base(sessionKey)
		{
			ScreenName = screenName;
		}

		[DataMember(Name = "screen_name")]
		public string ScreenName { get; private set; }
	}

	[DataContract]
	public class MParticleEventCustomEvent : MParticleEventData
	{
		public MParticleEventCustomEvent(Guid sessionKey, string eventName, MParticleCustomEventType eventType, Dictionary<string, object> customAttributes)
			: base(sessionKey, customAttributes)
		{
			EventName = eventName;
			CustomEventType = eventType;
		}

		[DataMember(Name = "event_name")]
		public string EventName { get; private set; }

		public MParticleCustomEventType CustomEventType { get; private set; }

		/// <summary>The type as the API names it, in lower case.</summary>
		[DataMember(Name = "custom_event_type")]
		private string CustomEventTypeName => CustomEventType.ToString().ToLowerInvariant();
	}

	/// <summary>The kind of a custom event.</summary>
	public enum MParticleCustomEventType
	{
		Other,
	}

	/// <summary>The platform a device reports.</summary>
	public enum MParticlePlatform
	{
		out_of_band,
	}

	/// <summary>Where the events were raised; no position is reported.</summary>
	[DataContract]
	public class MParticleLocation
	{
	}
}
