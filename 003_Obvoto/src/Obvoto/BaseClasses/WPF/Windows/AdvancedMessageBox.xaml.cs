/*
 * Code-behind for a message box window that maps its button clicks to a Windows Forms
 * DialogResult. It also opens an optional more-info link and, on closing, may store the chosen
 * result under a do-not-show-again id. Which buttons are visible decides the result each button
 * produces, so the answer depends on the layout the caller shows.
 */
using System;
using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;

using Obvoto.BaseClasses.WPF.ViewModels;
using Obvoto.BaseClasses.UI;

namespace Obvoto.BaseClasses.WPF.Windows
{
	/// <summary>
	/// Interaktionslogik für AdvancedMessageBoxWindow.xaml
	/// </summary>
	public partial class AdvancedMessageBoxWindow : Window
	{
        /// <summary>
        /// Stays Cancel when the window closes without any button handler running.
        /// </summary>
        System.Windows.Forms.DialogResult returnValue = System.Windows.Forms.DialogResult.Cancel;

        public AdvancedMessageBoxWindow()
		{
			this.InitializeComponent();
		}

        public System.Windows.Forms.DialogResult ShowAdvancedMessageBox()
        {
            this.ShowDialog();
            return this.returnValue;
        }

        private void AdvancedMessageBox_OK_Click(object sender, RoutedEventArgs e)
        {
            returnValue = System.Windows.Forms.DialogResult.OK;
            // With the No button visible the window acts as a Yes/No box, so the affirmative
            // button returns Yes instead of OK.
            if (AdvancedMessageBox_No.IsVisible)
            {
                returnValue = System.Windows.Forms.DialogResult.Yes;
            }

            this.Close();
        }

        private void AdvancedMessageBox_No_Click(object sender, RoutedEventArgs e)
        {
            returnValue = System.Windows.Forms.DialogResult.No;
            this.Close();
        }

        private void AdvancedMessageBox_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // When the OK button is hidden, Cancel is the only acknowledging button and returns
            // OK.
            if (!AdvancedMessageBox_OK.IsVisible)
            {
                returnValue = System.Windows.Forms.DialogResult.OK;
            }
            else
            {
                returnValue = System.Windows.Forms.DialogResult.Cancel;
            }
            this.Close();
        }

        private void AdvancedMessageBox_MoreInfo_Click(object sender, RoutedEventArgs e)
        {
            AdvancedMessageBoxViewModel viewModel = this.DataContext as AdvancedMessageBoxViewModel;

            try
            {
                // Any exception from starting the URL, including a null view model when
                // DataContext has another type, goes to the shared error handler instead of
                // escaping the click.
                if (!String.IsNullOrEmpty(viewModel.MoreInfoURL))
                {
                    Process.Start(viewModel.MoreInfoURL);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.HandleError(ex, "Couldn't open MoreInfo URL", true);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (AdvancedMessageBox_checkBoxDoNotShowAgain.IsVisible)
            {
                // Only OK, Yes or No answers are stored, so closing with Cancel never suppresses
                // the box in future.
                if (this.DataContext != null && 
                    (System.Windows.Forms.DialogResult.OK == returnValue || 
                     System.Windows.Forms.DialogResult.Yes == returnValue || 
                     System.Windows.Forms.DialogResult.No == returnValue))
                {
                    // IsChecked is a nullable bool, so comparing with true treats an indeterminate
                    // box as unchecked.
                    if (this.AdvancedMessageBox_checkBoxDoNotShowAgain.IsChecked == true)
                    {
                        AdvancedMessageBoxViewModel viewModel = this.DataContext as AdvancedMessageBoxViewModel;
                        if (!String.IsNullOrEmpty(viewModel.DoNotShowAgainId))
                        {
                            // User chose to never show this window again, save the selected value in Registry
                            AdvancedMessageBoxHelper.SetRegValue(viewModel.DoNotShowAgainId, returnValue);
                        }
                    }
                }
            }
        }
    }
}
