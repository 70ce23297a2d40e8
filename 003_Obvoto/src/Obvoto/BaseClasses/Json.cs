using System;
using Newtonsoft.Json;

namespace Obvoto.BaseClasses
{
	/// <summary>
	/// JSON text of objects; [DataContract] classes use their [DataMember] names.
	/// </summary>
	public static class Json
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value);
		}

		public static object Deserialize(string json, Type type)
		{
			return JsonConvert.DeserializeObject(json, type);
		}
	}
}
