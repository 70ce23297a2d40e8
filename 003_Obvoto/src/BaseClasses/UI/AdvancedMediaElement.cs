/*
 * Extends the WPF media element so that the playback position can be bound. While playing, a
 * thread-pool timer fires every 15 ms and marshals a read of the real position onto the
 * dispatcher. That value is stored and published both as a TimeSpan and in milliseconds. Play,
 * Pause, Stop and the Position setter each update the stored position as well as calling the base
 * element. The media length is captured when the media opens.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace BaseClasses.UI
{
    public class AdvancedMediaElement : MediaElement, INotifyPropertyChanged
    {
		public event PropertyChangedEventHandler? PropertyChanged;

		private Timer timerPosition;

		protected virtual void NotifyPropertyChanged([CallerMemberName] string? propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private TimeSpan _currentPosition = new TimeSpan(0);

		public TimeSpan CurrentPositionNotifiable
		{
			get
			{
				return _currentPosition;
			}
			set
			{
				if (_currentPosition != value)
				{
					// The value is stored first, so the millisecond view reads the new
					// position from _currentPosition when notified.
					_currentPosition = value;
					NotifyPropertyChanged("CurrentPositionMSNotifiable");
					NotifyPropertyChanged("CurrentPositionNotifiable");
				}
			}
		}

		/// <summary>
		/// Hides the base Position so that a seek also updates the bound position at once, without
		/// waiting for the next timer tick.
		/// </summary>
		public new TimeSpan Position
		{
			get
			{
				return base.Position;
			}
			set
			{
				CurrentPositionNotifiable = value;
				base.Position = value;
			}
		}

		public double CurrentPositionMSNotifiable
		{
			get
			{
				return _currentPosition.TotalMilliseconds;
			}
			// A written value is never stored. When it differs from the current position, only a
			// notification is raised, so bindings read the stored position again.
			set
			{
				if (_currentPosition.TotalMilliseconds != value)
				{
					NotifyPropertyChanged("CurrentPositionMSNotifiable");
				}
			}
		}

		private double _fileDurationInMs;

		public double CurrentFileLengthInMsNotifiable
		{
			get
			{
				// A missing or zero length reads as 1.0. For example, media without a known
				// duration sets 0.0 here, and bindings then get a maximum of 1.
				return (_fileDurationInMs > 0.0) ? _fileDurationInMs : 1.0;
			}
			set
			{
				if (_fileDurationInMs != value)
				{
					_fileDurationInMs = value;
				}
				// Raised even when the value is unchanged, so reopening media of the same length
				// still refreshes bindings.
				NotifyPropertyChanged("CurrentFileLengthInMsNotifiable");
			}
		}

		public AdvancedMediaElement()
		{
			MediaOpened += new RoutedEventHandler(AdvancedMediaElement_MediaOpened);
		}

		public new void Stop()
		{
			CurrentPositionNotifiable = new TimeSpan(0);
			StopTimer();
			base.Stop();
		}

		public new void Pause()
		{
			UpdateCurrentPosition(null);
			StopTimer();
			base.Pause();
		}

		public new void Play()
		{
			UpdateCurrentPosition(null);
			StopTimer();
			// Due time 0 runs the first callback at once, and then every 15 ms on a thread-pool
			// thread.
			timerPosition = new Timer(new TimerCallback(UpdateCurrentPosition), null, 0, 15);
			base.Play();
		}

		/// <summary>
		/// Disposing stops future ticks, but a callback already running may still finish after
		/// this.
		/// </summary>
		private void StopTimer()
		{
			if (this.timerPosition != null)
			{
				this.timerPosition.Dispose();
			}
			this.timerPosition = null;
		}

		private void UpdateCurrentPosition(object state)
		{
			try
			{
				// base.Position belongs to the UI thread, so it is read through Dispatcher.Invoke;
				// called from the UI thread, as Play and Pause do, the delegate runs
				// synchronously.
				base.Dispatcher.Invoke(delegate()
				{
					CurrentPositionNotifiable = base.Position;
				});
			}
			catch
			{
				// If the dispatcher call fails, the position is reset to zero, on the calling
				// thread.
				CurrentPositionNotifiable = new TimeSpan(0);
			}
		}

		private void AdvancedMediaElement_MediaOpened(object sender, RoutedEventArgs e)
		{
			if (NaturalDuration.HasTimeSpan)
			{
				CurrentFileLengthInMsNotifiable = base.NaturalDuration.TimeSpan.TotalMilliseconds;
			}
			else
			{
				CurrentFileLengthInMsNotifiable = 0.0;
			}
		}
    }
}
