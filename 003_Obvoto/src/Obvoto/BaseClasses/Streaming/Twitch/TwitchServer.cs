/*
 * Represents one selectable Twitch server in an image combo box and measures its latency by timing
 * a TCP connect to port 1935 of the host in url_template. A System.Threading.Timer calls
 * UpdateResponseStatus, which probes timerRepeatCount times per tick. After the first probe it
 * smooths results over up to five recent samples, maps the value to a ResponseStatus and raises
 * StatusChanged. Callers start probing with StartResponseTimer and call StopResponseTimer or
 * Dispose to release the timer.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Obvoto.BaseClasses;
using Obvoto.BaseClasses.UI;
using Obvoto.BaseClasses.Localization;
using System.Linq;
using System.Xml.Linq;

namespace Obvoto.BaseClasses.Streaming.Twitch
{
	/// <summary>
	/// 响应状态枚举。
	/// </summary>
	public enum ResponseStatus
	{
		Unknown = 0,
		Bad = 1,
		Medium = 2,
		Good = 3
	}

	/// <summary>
	/// Twitch 服务器类型
	/// </summary>
	public class TwitchServer : ImageComboBoxItem, IDisposable
	{
		public string name = "";
		public string url_template = "";

		private ResponseStatus responseStatus = ResponseStatus.Unknown;
		private System.Threading.Timer responseTimer;
		/// <summary>
		/// -1 means no successful measurement, and both DropDownText and GetResponseStatus treat
		/// any negative value as unknown.
		/// </summary>
		private long responseMs = -1;
		private event EventHandler ts;
		/// <summary>
		/// The first probe's result is reported as is and is never added to responseHistory.
		/// </summary>
		private bool firstConnect = true;
		private List<long> responseHistory = new List<long>();
		/// <summary>
		/// Number of probes per timer tick; StopResponseTimer resets it to 1.
		/// </summary>
		private int timerRepeatCount = 1;

		public TwitchServer()
		{
		}

		public ResponseStatus Status
		{
			get { return responseStatus; }
		}

		public long ResponseMs
		{
			get { return responseMs; }
		}

		public string Text
		{
			get { return name + Loc.LRM; }
		}

		public string DropDownText
		{
			get
			{
				if (responseMs >= 0)
				{
					string name_ = name;
					// Names of 25 or more characters are cut to 25 and given an ellipsis, so a
					// 30-character name shows its first 25 characters plus "…".
					if (name_.Length >= 25)
					{
						name_ = name_.Substring(0, 25);
						name_ += "…";
					}
					name_ = string.Format(new System.Globalization.CultureInfo("en-US"), "{0} ({1}ms)" + Loc.LRM, name_, responseMs); // en-US for number format
					return name_;
				}
				return name;
			}
		}

		public event EventHandler StatusChanged
		{
			add { ts = (EventHandler)Delegate.Combine(ts, value); }
			remove { ts = (EventHandler)Delegate.Remove(ts, value); }
		}

		public void Dispose()
		{
			StopResponseTimer();
		}

		public void StartResponseTimer(int intervalMs)
		{
			StopResponseTimer();
			responseTimer = new Timer(new TimerCallback(TimerCallback), null, 0, intervalMs);
		}

		public void StartResponseTimer(int intervalMs, int repeatCount)
		{
			StopResponseTimer();
			// Counts outside 1 to 10 leave timerRepeatCount at the 1 that StopResponseTimer just
			// set.
			if (repeatCount >= 1 && repeatCount <= 10)
			{
				timerRepeatCount = repeatCount;
			}
			responseTimer = new Timer(new TimerCallback(TimerCallback), null, 0, intervalMs);
		}

		public void StopResponseTimer()
		{
			timerRepeatCount = 1;
			if (responseTimer != null)
			{
				responseTimer.Dispose();
				responseTimer = null;
			}
		}

		private void TimerCallback(Object state)
		{
			UpdateResponseStatus();
		}

		public void UpdateResponseStatus()
		{
			for (int i=0; i < timerRepeatCount; ++i) {
				responseMs = GetResponseTimeMs(url_template);
				
				if (!firstConnect) {
					// Limit to max 5 recent values.
					if (responseMs >= 0)
					{
						// Failed probes (-1) skip the history and are reported directly, so one
						// failure shows Unknown even with good earlier samples.
						if (responseHistory.Count >= 5)
						{
							responseHistory.RemoveAt(0);
						}
						responseHistory.Add(responseMs);

						// Take an average of the history.
						long total = 0;
						foreach (long response in responseHistory)
						{
							total += response;
						}
						// Integer average of the window: samples 80, 90 and 95 give 265 / 3 = 88.
						responseMs = (long)(total / responseHistory.Count);
					}
				}
				else
				{
					firstConnect = false;
				}


				responseStatus = GetResponseStatus(responseMs);
				if (ts != null)
				{
					ts(this, new EventArgs());
				}
			}
		}

		static private long GetResponseTimeMs(string url)
		{
			long responseMs = -1;

			if (!string.IsNullOrEmpty(url))
			{
				try
				{
					Uri rtmpUri = new Uri(url);
					Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					if (s != null)
					{
						Stopwatch sw = new Stopwatch();
						// The wait is capped at 1500 ms, and a timeout or any exception in the
						// probe leaves the result at -1.
						IAsyncResult result = s.BeginConnect(rtmpUri.Host, 1935, null, null);
						sw.Start();
						bool success = result.AsyncWaitHandle.WaitOne(1500);
						sw.Stop();

						try
						{
							if (success)
							{
								s.EndConnect(result);
								responseMs = sw.ElapsedMilliseconds;
							}
						}
						finally
						{
							s.Close();
						}
					}
				}
				catch
				{
				}
			}

			return responseMs;
		}

		public override string ToString()
		{
			if (name == ImageComboBox.SEPARATOR)
			{
				return name;
			}
			else
			{
				return name + Loc.LRM;
			}
		}

		private ResponseStatus GetResponseStatus(long responseMs)
		{
			// Examples: 100 ms maps to Good, 150 ms to Medium and 201 ms to Bad.
			if (responseMs <= -1)
			{
				return ResponseStatus.Unknown;
			}
			else if (responseMs <= 100)
			{
				return ResponseStatus.Good;
			}
			else if (responseMs <= 200)
			{
				return ResponseStatus.Medium;
			}
			else
			{
				return ResponseStatus.Bad;
			}
		}
	}
}
