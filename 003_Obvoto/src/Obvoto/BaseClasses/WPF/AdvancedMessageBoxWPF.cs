/*
 * Builds and shows a WPF message box with a caption, message, explanation, icon, up to three
 * buttons, an optional do-not-show-again box and an optional more-info link. Every static Show and
 * ShowYesNoCancel overload ends in the ShowYesNoCancel that takes a handle delegate. That method
 * first asks AdvancedMessageBoxHelper for a stored answer, then builds an instance, optionally
 * passes the window handle out, and finally shows the window through ShowAdvancedMessageBox. The
 * parameterless constructor creates the window and view model, and the detailed constructor chains
 * to it, so the window exists before its owner and contents are set.
 */
using Obvoto.BaseClasses.UI;
using Obvoto.BaseClasses.WPF.ViewModels;
using Obvoto.BaseClasses.WPF.Windows;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;

namespace Obvoto.BaseClasses.WPF
{
    public class AdvancedMessageBoxWPF
    {
        /// <summary>
        /// The window and view model are created together, and the view model is the window's
        /// DataContext, so every property set on it drives what the window shows.
        /// </summary>
        private AdvancedMessageBoxWindow messageBoxWindow;
        private AdvancedMessageBoxViewModel messageBoxViewModel;

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public AdvancedMessageBoxWPF()
        {
            new Signature.SignatureCheck();
            this.messageBoxViewModel = new AdvancedMessageBoxViewModel();

            this.messageBoxWindow = new AdvancedMessageBoxWindow
            {
                DataContext = this.messageBoxViewModel
            };

            // Right-to-left layout starts from the current localisation and can be overridden
            // later with SetRightToLeft.
            this.messageBoxViewModel.IsRTL = Localization.Loc.IsRightToLeftText;
        }

        public AdvancedMessageBoxWPF(string caption, string message, string explanation, string buttonYes, string buttonNo, string buttonCancel, MessageBoxIcon icon, bool enableDoNotShowAgain, string doNotShowAgainId, Visibility showMoreInfoButton, string moreInfoURL) : this()
        {
            // GetActiveWindow returns the calling thread's active window, and the WPF window with
            // that handle becomes the owner. When none matches, SingleOrDefault yields null and
            // SetOwner centres the box on the screen.
            var hParent = GetActiveWindow();
            var window = System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault(w => new WindowInteropHelper(w).Handle == hParent);
            this.SetOwner(window);

            this.messageBoxViewModel.Caption = caption;

            Icon windowIcon = null;
            // MessageBoxIcon values that share a number fall into the same case: Error and Stop
            // map like Hand, Warning like Exclamation, and Information like Asterisk. None and any
            // other value leave the image empty.
            switch (icon)
            {
                case MessageBoxIcon.Hand:
                    windowIcon = System.Drawing.SystemIcons.Error;
                    break;
                case MessageBoxIcon.Question:
                    windowIcon = System.Drawing.SystemIcons.Question;
                    break;
                case MessageBoxIcon.Exclamation:
                    windowIcon = System.Drawing.SystemIcons.Warning;
                    break;
                case MessageBoxIcon.Asterisk:
                    windowIcon = System.Drawing.SystemIcons.Information;
                    break;
                default:
                    break;
            }

            if (windowIcon != null)
            {
                // The shared system icon is copied at its own size so that the Dispose in the
                // finally block releases only this copy.
                windowIcon = new Icon(windowIcon, windowIcon.Width, windowIcon.Height);
                if (windowIcon != null)
                {
                    // Any failure while converting the icon is swallowed and leaves the view
                    // model's Image unset, so the box still opens without an icon.
                    try
                    {
                        using (Bitmap iconBitmap = windowIcon.ToBitmap())
                        {
                            // GetHbitmap creates a GDI bitmap that disposing the Bitmap does not
                            // free, so the handle is deleted with DeleteObject once the WPF image
                            // has been built from it.
                            IntPtr hBitmap = iconBitmap.GetHbitmap();
                            try
                            {
                                ImageSource icoImg = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                                this.messageBoxViewModel.Image = icoImg;
                            }
                            finally
                            {
                                DeleteObject(hBitmap);
                            }
                        }
                    }
                    catch { }
                    finally
                    {
                        windowIcon.Dispose();
                    }
                }
            }

            this.messageBoxViewModel.Message = message;
            this.messageBoxViewModel.Explanation = explanation;
            this.messageBoxViewModel.DoNotShowAgainVisible = enableDoNotShowAgain ? Visibility.Visible : Visibility.Collapsed;
            this.messageBoxViewModel.DoNotShowAgainId = doNotShowAgainId;
            // The No button is shown only when its text is non-empty, whichever branch below runs.
            this.messageBoxViewModel.ButtonNoVisible = string.IsNullOrEmpty(buttonNo) ? Visibility.Collapsed : Visibility.Visible;

            // The button layout depends on which texts are empty. With no Cancel and no No text,
            // the single button is the Cancel slot carrying the Yes text, so Show(caption,
            // message, explanation, "OK", icon) gives one button labelled OK. With a No text but
            // no Cancel text, OK and No are shown. With a Cancel text, all three slots get their
            // texts, and No still depends on the check above.
            if (string.IsNullOrEmpty(buttonCancel))
            {
                if (string.IsNullOrEmpty(buttonNo))
                {
                    this.messageBoxViewModel.ButtonOKVisible = Visibility.Collapsed;
                    this.messageBoxViewModel.ButtonCancel = buttonYes;
                }
                else
                {
                    this.messageBoxViewModel.ButtonCancelVisible = Visibility.Collapsed;
                    this.messageBoxViewModel.ButtonOK = buttonYes;
                    this.messageBoxViewModel.ButtonNo = buttonNo;
                }
            }
            else
            {
                this.messageBoxViewModel.ButtonOK = buttonYes;
                this.messageBoxViewModel.ButtonNo = buttonNo;
                this.messageBoxViewModel.ButtonCancel = buttonCancel;
            }

            this.messageBoxViewModel.ButtonMoreInfoVisible = showMoreInfoButton;
            this.messageBoxViewModel.MoreInfoURL = moreInfoURL;

            this.messageBoxViewModel.ButtonMoreInfo = Localization.Loc.GetString("ButtonMoreInfoLocKey");
        }

        /// <summary>
        /// Passing an empty No text makes this the two-button OK and Cancel form, or a single
        /// Cancel-slot button when buttonCancel is empty too.
        /// </summary>
        protected AdvancedMessageBoxWPF(string caption, string message, string explanation, string buttonOk, string buttonCancel, MessageBoxIcon icon, bool enableDoNotShowAgain, string doNotShowAgainId, Visibility showMoreInfoButton, string moreInfoURL) : this(caption, message, explanation, buttonOk, "", buttonCancel, icon, enableDoNotShowAgain, doNotShowAgainId, showMoreInfoButton, moreInfoURL)
        {
        }

        /// <summary>
        /// The finalizer only drops the two references; it closes no window and frees nothing
        /// itself.
        /// </summary>
        ~AdvancedMessageBoxWPF()
        {
            if (this.messageBoxWindow != null)
            {
                this.messageBoxWindow = null;
            }

            if (this.messageBoxViewModel != null)
            {
                this.messageBoxViewModel = null;
            }
        }

        public void SetRightToLeft(RightToLeft rightToLeft)
        {
            this.messageBoxViewModel.IsRTL = rightToLeft == RightToLeft.Yes;
        }

        /// <summary>
        /// A WPF window cannot own itself, so the box's own window is treated like a null owner and
        /// gets screen-centred placement.
        /// </summary>
        public void SetOwner(System.Windows.Window owner = null)
        {
            if (owner != null && owner != this.messageBoxWindow)
            {
                this.messageBoxWindow.Owner = owner;
                this.messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                this.messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        public static DialogResult ShowYesNoCancel(string caption, string message, string explanation, string buttonYes, string buttonNo, string buttonCancel, MessageBoxIcon icon, bool enableDoNotShowAgain, string doNotShowAgainId, IntPtrDelegate hwndDialogDelegate, out bool messageBoxShown, bool onTop = false, Visibility showMoreInfoButton = Visibility.Collapsed, string moreInfoURL = "")
        {
            // A stored answer is looked up only when the box offers do-not-show-again and has a
            // non-empty id. If one is found, the dialog is skipped, messageBoxShown is false and
            // the stored DialogResult is returned.
            if (enableDoNotShowAgain && !string.IsNullOrEmpty(doNotShowAgainId))
            {
                if (AdvancedMessageBoxHelper.GetRegValue(doNotShowAgainId, out DialogResult prev))
                {
                    messageBoxShown = false;
                    return prev;
                }
            }

            AdvancedMessageBoxWPF advancedMessageBoxWPF = new AdvancedMessageBoxWPF(caption, message, explanation, buttonYes, buttonNo, buttonCancel, icon, enableDoNotShowAgain, doNotShowAgainId, showMoreInfoButton, moreInfoURL);

            // Topmost is set here because none of the constructors takes it.
            advancedMessageBoxWPF.messageBoxViewModel.Topmost = onTop;

            if (advancedMessageBoxWPF.messageBoxWindow != null && hwndDialogDelegate != null)
            {
                // The handle is created before ShowAdvancedMessageBox runs, so the delegate
                // receives a valid window handle.
                IntPtr hwnd = new WindowInteropHelper(advancedMessageBoxWPF.messageBoxWindow).EnsureHandle();
                hwndDialogDelegate(hwnd);
            }

            DialogResult result = advancedMessageBoxWPF.messageBoxWindow.ShowAdvancedMessageBox();
            // This line is reached only when the window was actually shown, which lets callers
            // tell a live answer from a remembered one.
            messageBoxShown = true;
            return result;
        }

        public static DialogResult ShowYesNoCancel(string caption, string message, string explanation, string buttonYes, string buttonNo, string buttonCancel, MessageBoxIcon icon, bool enableDoNotShowAgain, string doNotShowAgainId, out bool messageBoxShown, bool onTop = false, Visibility showMoreInfoButton = Visibility.Collapsed, string moreInfoURL = "")
        {
            // Forwards with a null handle delegate, so the step that hands out the window handle
            // is skipped.
            return ShowYesNoCancel(caption, message, explanation, buttonYes, buttonNo, buttonCancel, icon, enableDoNotShowAgain, doNotShowAgainId, null, out messageBoxShown, onTop, showMoreInfoButton, moreInfoURL);
        }

        public static DialogResult Show(string caption, string message, string explanation, string buttonOk, string buttonCancel, MessageBoxIcon icon, bool enableDoNotShowAgain, string doNotShowAgainId, out bool messageBoxShown, bool onTop = false, Visibility showMoreInfoButton = Visibility.Collapsed, string moreInfoURL = "")
        {
            // An empty No text gives the OK and Cancel layout, or a single button when
            // buttonCancel is empty as well.
            return ShowYesNoCancel(caption, message, explanation, buttonOk, "", buttonCancel, icon, enableDoNotShowAgain, doNotShowAgainId, out messageBoxShown, onTop, showMoreInfoButton, moreInfoURL);
        }

        public static DialogResult Show(string caption, string message, string explanation, string buttonOk, string buttonCancel, MessageBoxIcon icon, bool enableDoNotShowAgain, string doNotShowAgainId, bool onTop = false, Visibility showMoreInfoButton = Visibility.Collapsed, string moreInfoURL = "")
        {
            bool messageBoxShown = true;
            // The messageBoxShown result is discarded, and only the DialogResult reaches the
            // caller.
            return ShowYesNoCancel(caption, message, explanation, buttonOk, "", buttonCancel, icon, enableDoNotShowAgain, doNotShowAgainId, out messageBoxShown, onTop, showMoreInfoButton, moreInfoURL);
        }

        public static DialogResult Show(string caption, string message, string explanation, string buttonOk, MessageBoxIcon icon, bool enableDoNotShowAgain, string doNotShowAgainId)
        {
            bool messageBoxShown = true;
            // An empty Cancel text makes this a single-button box whose button shows buttonOk.
            return Show(caption, message, explanation, buttonOk, "", icon, enableDoNotShowAgain, doNotShowAgainId, out messageBoxShown);
        }

        public static DialogResult Show(string caption, string message, string explanation, string buttonOk, MessageBoxIcon icon, bool enableDoNotShowAgain, string doNotShowAgainId, out bool messageBoxShown)
        {
            return Show(caption, message, explanation, buttonOk, "", icon, enableDoNotShowAgain, doNotShowAgainId, out messageBoxShown);
        }

        public static DialogResult Show(string caption, string message, string explanation, string buttonOk, MessageBoxIcon icon)
        {
            bool messageBoxShown = true;
            // Do-not-show-again is turned off with an empty id, so no stored answer is read.
            return Show(caption, message, explanation, buttonOk, "", icon, false, "", out messageBoxShown);
        }

        public static DialogResult ShowYesNoCancel(string caption, string message, string explanation, string buttonYes, string buttonNo, string buttonCancel, MessageBoxIcon icon)
        {
            bool messageBoxShown = true;
            // Do-not-show-again is off, so the stored-answer lookup is skipped and the box is
            // shown.
            return ShowYesNoCancel(caption, message, explanation, buttonYes, buttonNo, buttonCancel, icon, false, "", out messageBoxShown);
        }

        public static DialogResult Show(string caption, string message, string explanation, string buttonOk, string buttonCancel, MessageBoxIcon icon, bool onTop = false, bool enableMoreInfo = false, Visibility showMoreInfoButton = Visibility.Collapsed, string moreInfoURL = "")
        {
            bool messageBoxShown = true;
            // Forwards with do-not-show-again off and an empty id, while keeping the topmost and
            // more-info settings.
            return Show(caption, message, explanation, buttonOk, buttonCancel, icon, false, "", out messageBoxShown, onTop, showMoreInfoButton, moreInfoURL);
        }

        public static void ResetDoNotShowAgainSettings()
        {
            try
            {
                // Deletes the HKEY_CURRENT_USER subkey named by
                // AdvancedMessageBoxHelper.GetRegPath(true). Any exception is ignored, including
                // the one DeleteSubKey throws when the key is missing or still has subkeys.
                Registry.CurrentUser.DeleteSubKey(AdvancedMessageBoxHelper.GetRegPath(true));
            }
            catch { }
        }
    }
}
