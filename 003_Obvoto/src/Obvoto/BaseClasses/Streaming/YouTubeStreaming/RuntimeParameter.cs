/*
 * A settable IParameter that describes a request parameter added at runtime, as
 * LiveBroadcastsListRequestEx does for "default". Name, IsRequired and ParameterType can be set
 * only from inside this assembly. Pattern, DefaultValue and EnumValues have no setters, so they
 * stay null.
 */
using Google.Apis.Discovery;
using System.Collections.Generic;

namespace Obvoto.BaseClasses.Streaming.YouTubeStreaming
{
	public class RuntimeParameter : IParameter
	{
		public string Name 
		{ 
			get 
			{ 
				return this._name; 
			} 
			
			internal set 
			{ 
				this._name = value; 
			} 
		}

		public string Pattern 
		{ 
			get 
			{ 
				return this._pattern; 
			} 
		}

		public bool IsRequired 
		{ 
			get 
			{ 
				return this._isRequired; 
			} 
			
			internal set 
			{ 
				this._isRequired = value; 
			} 
		}

		/// <summary>
		/// Set to "query" by LiveBroadcastsListRequestEx.
		/// </summary>
		public string ParameterType 
		{ 
			get 
			{ 
				return this._parameterType;
			} 
			
			internal set
			{ 
				this._parameterType = value; 
			} 
		}

		public string DefaultValue		
		{ 
			get 
			{ 
				return this._defaultValue; 
			} 
		}
		
		public IEnumerable<string> EnumValues 
		{ 
			get 
			{ 
				return this._enumValues; 
			} 
		}

		private string _name;

		private string _pattern;

		private bool _isRequired;

		private string _parameterType;

		private string _defaultValue;

		private IEnumerable<string> _enumValues;
	}
}
