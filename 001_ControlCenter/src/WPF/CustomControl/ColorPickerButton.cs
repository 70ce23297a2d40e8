using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ControlCenter.WPF.CustomControl
{
    public class ColorPickerButton : RadioButton, INotifyPropertyChanged
    {
        public ColorPickerButton()
        {
        }

        /// <summary>
        /// IconPath is computed on each read. Bindings learn of a change only through
        /// PropertyChanged on check and uncheck, so changing Icon or CheckedIcon alone does not
        /// refresh them.
        /// </summary>
        public string IconPath
        {
            get
            {
	            string result = "";
				// IsChecked is nullable. An unchecked or indeterminate state uses Icon, and so
				// does a blank CheckedIcon.
				if (IsChecked is { })
				{
					if ((bool)IsChecked)
					{
						result = CheckedIcon;
					}
            }
            
            if (string.IsNullOrWhiteSpace(result))
            {
                result = Icon;
            }

	        return result;
        }
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string CheckedIcon
        {
            get => (string)GetValue(CheckedIconProperty);
            set => SetValue(CheckedIconProperty, value);
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(string), typeof(ColorPickerButton));
        public static readonly DependencyProperty CheckedIconProperty =
            DependencyProperty.Register(nameof(CheckedIcon), typeof(string), typeof(ColorPickerButton));

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);

            if (PropertyChanged is { })
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(IconPath)));
            }
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);

            if (PropertyChanged is { })
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(IconPath)));
            }
        }
    }
}
