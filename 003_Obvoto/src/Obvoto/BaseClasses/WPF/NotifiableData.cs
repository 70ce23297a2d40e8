using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obvoto.BaseClasses.WPF
{
	/// <summary>
	/// Base of models and view models that tell bindings when a property changes.
	/// </summary>
	public abstract class NotifiableData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Stores the value and raises PropertyChanged when it differs from the field.
		/// </summary>
		/// <returns>true when the value changed</returns>
		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			NotifyPropertyChanged(propertyName);
			return true;
		}

		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
