using System;
using System.Net;

namespace Obvoto.BaseClasses
{
	/// <summary>
	/// A WebClient whose requests give up after TimeOut milliseconds.
	/// </summary>
	public class WebClientTimeOut : WebClient
	{
		/// <summary>Timeout of each request in milliseconds; by default that of WebRequest (100 s).</summary>
		public int TimeOut { get; set; } = 100000;

		protected override WebRequest GetWebRequest(Uri address)
		{
			WebRequest request = base.GetWebRequest(address);
			if (request != null)
				request.Timeout = TimeOut;
			return request;
		}
	}
}
