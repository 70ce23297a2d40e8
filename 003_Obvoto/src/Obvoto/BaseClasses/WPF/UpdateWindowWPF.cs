/*
 * Shows a modal WPF dialog announcing a newer version of a product and returns the user's choice
 * as a Windows Forms DialogResult. The static entry point builds the wrapper. Its constructor
 * creates the view model and window, finds an owner window and converts the icon. It then fills
 * the localized caption, message, version description and button texts, passes the release notes
 * to the window and hides buttons according to the update type. The window's own button handlers
 * set the result and close, so the wrapper only prepares state before ShowUpdateWindow blocks.
 */
using Obvoto.BaseClasses.AutoUpdate;
using Obvoto.BaseClasses.Signature;
using Obvoto.BaseClasses.UI;
using Obvoto.BaseClasses.WPF.Windows;
using Obvoto.BaseClasses.WPF.ViewModels;

using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Obvoto.BaseClasses.Localization;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.WPF
{
    public class UpdateWindowWPF
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        private UpdateWindow win;
        private UpdateViewModel viewModel;

        public UpdateWindowWPF()
        {
            // Do not remove the SignatureCheck. This is to discourage tampering with the code to bypass the signature checking.
            new Obvoto.BaseClasses.Signature.SignatureCheck();

            this.viewModel = new UpdateViewModel();
            this.win = new UpdateWindow();
            this.win.DataContext = this.viewModel;
        }

        public UpdateWindowWPF(string productName, System.Drawing.Image icon, string currentVersion, string newVersion, string releaseNotes, AutoUpdateType updateType)
            :this()
        {
            // The WPF window whose native handle matches the thread's active window becomes the
            // owner; without a match SetOwner centers the dialog on screen.
            IntPtr mainWindowHandle = GetActiveWindow();

            var owner = System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault(window => new WindowInteropHelper(window).Handle == mainWindowHandle);
            this.SetOwner(owner);

            if (null != icon)
            {
                using (var bitmap = new System.Drawing.Bitmap(icon))
                {
                    // GetHbitmap allocates a GDI bitmap owned by the caller, so the finally block
                    // deletes it even if conversion to a BitmapSource throws.
                    IntPtr hBitmap = bitmap.GetHbitmap();
                    try
                    {
                        var bi = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                            hBitmap,
                            IntPtr.Zero,
                            Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                        this.viewModel.Image = bi;
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }
            }

            LocalizationManager localizationManager = new LocalizationManager(true);

            this.viewModel.Caption = localizationManager.GetString("UpdateManager_Caption");

            this.viewModel.Message = string.Format(localizationManager.GetString("UpdateManager_NewVersion_Message"), productName);
            // The description format takes the product name as {0}, the new version as {1} and the
            // current version as {2}, each version cut by FormatVersion to at most four parts.
            this.viewModel.Description = string.Format(localizationManager.GetString("UpdateManager_NewVersion_Description"
                                                                                         ), productName,
                                                                                            this.FormatVersion(newVersion, 4),
                                                                                            this.FormatVersion(currentVersion, 4));
            this.viewModel.ReleaseNotesLabel = localizationManager.GetString("UpdateManager_ReleaseNotes_Label");
            this.viewModel.ButtonSkipText = localizationManager.GetString("UpdateManager_NewVersion_Button_SkipVersion");
            this.viewModel.ButtonRemindLaterText = localizationManager.GetString("UpdateManager_NewVersion_Button_Remindlater");
            this.viewModel.ButtonInstallText = localizationManager.GetString("UpdateManager_NewVersion_Button_InstallNow");

            // Whether the release notes area is shown depends only on the string; LoadReleaseNotes
            // likewise ignores null or empty text.
            this.viewModel.ShowReleaseNotes = !string.IsNullOrEmpty(releaseNotes);
            this.win.LoadReleaseNotes(releaseNotes);

            // Mandatory updates leave only the install button; beta updates hide only skip; any
            // other type keeps the view model's defaults.
            if (AutoUpdateType.Mandatory == updateType)
            {
                this.viewModel.ShowButtonRemindLater = false;
                this.viewModel.ShowButtonSkip = false;
            }
            else if (AutoUpdateType.Beta == updateType)
            {
                this.viewModel.ShowButtonSkip = false;
            }
        }

        ~UpdateWindowWPF()
        {
            this.Cleanup();
        }

        /// <summary>
        /// Only drops the window and view model references; unlike the download wrapper there is no
        /// client to dispose.
        /// </summary>
        private void Cleanup()
        {
            if (null != this.win)
            {
                this.win = null;
            }
            if (null != this.viewModel)
            {
                this.viewModel = null;
            }
        }

        /// <summary>
        /// Centers on the given owner, or on screen when owner is null or is the dialog itself.
        /// </summary>
        public void SetOwner(Window owner = null)
        {
            if (null != owner && owner != this.win)
            {
                this.win.Owner = owner;
                this.win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                this.win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private string FormatVersion(string versionString, int versionParts = 3)
        {
            string formatedVersion = versionString;

            try
            {
                // A null versionString throws here, and after the catch the method returns that
                // null.
                string[] parts = versionString.Split('.');
                if (versionParts > 0 && parts.Length >= versionParts)
                {
                    formatedVersion = parts[0];
                    for (int i = 1; i < versionParts; i++)
                    {
                        formatedVersion += "." + parts[i];
                    }
                }
                else
                {
                    if (0 == parts.Length)
                    {
                        formatedVersion = "0";
                        for (int i = 1; i < versionParts; i++)
                        {
                            formatedVersion += ".0";
                        }
                    }
                    else
                    {
                        formatedVersion = parts[0];
                        for (int i = 1; i < parts.Length; i++)
                        {
                            formatedVersion += "." + parts[i];
                        }
                    }
                }
            }
            catch
            {
                // Ignore and return raw version number
            }

            return formatedVersion;
        }

        public static DialogResult ShowUpdateWindow(string productName, System.Drawing.Image icon, string currentVersion, string newVersion, string releaseNotes, AutoUpdateType updateType)
        {
            UpdateWindowWPF app = new UpdateWindowWPF(productName, icon, currentVersion, newVersion, releaseNotes, updateType);
            // Blocks until a button handler in the window sets dialogResult and closes it.
            return app.win.ShowUpdateWindow();
        }
    }
}
