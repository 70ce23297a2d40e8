/*
 * Moves keyboard focus to the attached control each time it turns visible, by subscribing to
 * IsVisibleChanged on attach and unsubscribing on detach. A reflection helper can also set a
 * PasswordBox's selection range.
 */
using Microsoft.Xaml.Behaviors;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ControlCenter.WPF.Behaviors
{
    public class ChangeFocusOnVisibilityBehavior : Behavior<Control>
    {
        protected override void OnAttached()
        {
            if(AssociatedObject != null)
            {
                base.OnAttached();

                AssociatedObject.IsVisibleChanged += AssociatedObject_IsVisibleChanged;
            }
        }

        void AssociatedObject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the new IsVisible value; only the change to true moves focus, and hiding
            // the control leaves focus where it is.
            if ((bool)e.NewValue == true)
            {
                AssociatedObject.Focus();
            }
        }
        /// <summary>
        /// Invokes PasswordBox's non-public Select(start, length) through reflection, because the
        /// lookup asks only for non-public instance methods.
        /// </summary>
        void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod("Select",
                BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(passwordBox, new object[] { start, length });
        }

        protected override void OnDetaching()
        {
            if(AssociatedObject != null)
            {
                AssociatedObject.IsVisibleChanged -= AssociatedObject_IsVisibleChanged;
                base.OnDetaching();
            }
        }
    }
}
