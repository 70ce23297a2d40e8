/*
 * Shows a modal WPF dialog that downloads one file from a URL to a local path and reports the
 * outcome as a Windows Forms DialogResult. The static entry point builds the wrapper. Its
 * constructor fills the view model, binds it to the window and starts an asynchronous WebClient
 * download before the dialog is shown. WebClient progress and completion events then update the
 * view model, and the cancel button either cancels a running download or closes the finished
 * dialog. Each exit path sets the window's dialogResult before closing it, then calls Cleanup,
 * which drops the client, window and view model.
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
using System.Net;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.WPF
{
    public class UpdateDownloadWindowWPF
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();

        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// The dialog whose dialogResult field carries the outcome; Cleanup sets it to null, which
        /// ShowUpdateDownloadWindow uses to detect that the dialog was already closed during
        /// construction.
        /// </summary>
        private UpdateDownloadWindow win;
        private UpdateDownloadViewModel viewModel;
        /// <summary>
        /// Shared by the constructor and the progress and completion handlers for the caption,
        /// labels, button texts and the progress status format.
        /// </summary>
        private LocalizationManager localizationManager = new LocalizationManager(true);
        /// <summary>
        /// Assigned only in StartWebClientDownload; the cancel handler checks IsBusy on it to
        /// choose between cancelling a running download and closing the dialog.
        /// </summary>
        private WebClient webClient;

        public UpdateDownloadWindowWPF()
        {
            // Do not remove the SignatureCheck. This is to discourage tampering with the code to bypass the signature checking.
            new Obvoto.BaseClasses.Signature.SignatureCheck();

            this.viewModel = new UpdateDownloadViewModel();
            this.win = new UpdateDownloadWindow();
            this.win.DataContext = this.viewModel;

            // The window's cancel button is bound through the view model, so every press of it
            // ends up in buttonCancel_Click.
            this.viewModel.CancelButtonCommand = new RelayCommand(this.buttonCancel_Click);
        }

        public UpdateDownloadWindowWPF(string productName, System.Drawing.Image icon, string downloadUrl, string filePath)
            :this()
        {
            // GetActiveWindow returns the calling thread's active native window; the WPF window
            // with the same handle becomes the owner, and with no match owner is null and SetOwner
            // centers the dialog on screen.
            IntPtr mainWindowHandle = GetActiveWindow();

            var owner = System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault(window => new WindowInteropHelper(window).Handle == mainWindowHandle);
            this.SetOwner(owner);

            this.viewModel.Caption = string.Format(this.localizationManager.GetString("UpdateManager_DownloadWindow_Caption"), productName);

            if (null != icon)
            {
                using (var bitmap = new System.Drawing.Bitmap(icon))
                {
                    // GetHbitmap allocates a GDI bitmap that the caller owns, so the finally block
                    // deletes it even when creating the BitmapSource throws.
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
            this.viewModel.Message = this.localizationManager.GetString("UpdateManager_DownloadWindow_Label");
            this.viewModel.ProgressText = "";
            this.viewModel.CancelButtonText = this.localizationManager.GetString("Obvoto_MessageBox_CancellButtonText");

            // Runs before the dialog is shown; if starting throws, the catch closes the window and
            // Cleanup nulls it, which ShowUpdateDownloadWindow then reports as Cancel.
            this.StartWebClientDownload(downloadUrl, filePath);
        }

        ~UpdateDownloadWindowWPF()
        {
            this.Cleanup();
        }

        /// <summary>
        /// Every step checks for null first, so a second call, such as from the finalizer after an
        /// explicit close, does nothing more.
        /// </summary>
        private void Cleanup()
        {
            if (null != this.webClient)
            {
                this.webClient.Dispose();
                this.webClient = null;
            }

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

        private void buttonCancel_Click()
        {
            // While the download runs, the button only requests cancellation; the completion
            // handler then sees Cancelled, sets Abort and closes. After completion, or with no
            // download running, the same button closes with OK.
            if (null != this.webClient && this.webClient.IsBusy)
            {
                this.webClient.CancelAsync();
                return;
            }
            else
            {
                this.win.dialogResult = System.Windows.Forms.DialogResult.OK;
            }
            this.win.Close();
            this.Cleanup();
        }

        private void StartWebClientDownload(string downloadUrl, string filePath)
        {
            try
            {
                // The handlers are attached before DownloadFileAsync starts. A malformed URL makes
                // the Uri constructor throw, which the catch turns into a Cancel result.
                this.webClient = new WebClient();
                this.webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(this.webClient_DownloadFileCompleted);
                this.webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.webClient_DownloadProgressChanged);
                this.webClient.DownloadFileAsync(new Uri(downloadUrl), filePath);
            }
            catch
            {
                this.win.dialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.win.Close();
                this.Cleanup();
            }
        }

        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.viewModel.ProgressPercent = e.ProgressPercentage;
            // The status format gets received and total sizes as {0} and {1}, each passed through
            // FormatSize.
            this.viewModel.ProgressText = string.Format(this.localizationManager.GetString("UpdateManager_DownloadWindow_Status"),
                this.FormatSize(e.BytesReceived),
                this.FormatSize(e.TotalBytesToReceive));
        }
        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancellation requested by the cancel button ends with Abort; a failed download
            // ends with Cancel.
            if (e.Cancelled)
            {
                this.win.dialogResult = System.Windows.Forms.DialogResult.Abort;
                this.win.Close();
                this.Cleanup();
                return;
            }
            if (null != e.Error)
            {
                this.win.dialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.win.Close();
                this.Cleanup();
                return;
            }

            // On success the dialog stays open: progress is hidden, the message shows completion
            // and the button reads Close, so the next press goes through buttonCancel_Click and
            // returns OK.
            this.viewModel.ProgressPercent = 100;
            this.viewModel.Message = this.localizationManager.GetString("UpdateManager_DownloadWindow_Complete");
            this.viewModel.ShowProgress = false;
            this.viewModel.CancelButtonText = this.localizationManager.GetString("Obvoto_Generic_Close");
        }
        private string FormatSize(long sizeBytes)
        {
            string res;
            // Truncates to whole kilobytes first, then picks the unit: 512,000 bytes gives 500 KB,
            // 5,242,880 bytes gives 5120 KB and prints 5.0 MB, and fewer than 1024 bytes prints 0
            // KB.
            int size = (int)(sizeBytes / 1024);
            if (size < 1024)
            {
                res = string.Format("{0} KB", size);
            }
            else if (size < 1024 * 1024)
            {
                res = string.Format("{0:f1} MB", (double)size / 1024);
            }
            else
            {
                res = string.Format("{0:f1} GB", (double)size / 1024 / 1024);
            }
            return res;
        }

        public static DialogResult ShowUpdateDownloadWindow(string productName, System.Drawing.Image icon, string downloadUrl, string filePath)
        {
            // Both strings must be non-empty; otherwise no window is created and Cancel is
            // returned.
            bool isInputValid = downloadUrl.Length > 0;
            isInputValid &= filePath.Length > 0;
            if (isInputValid)
            {
                UpdateDownloadWindowWPF app = new UpdateDownloadWindowWPF(productName, icon, downloadUrl, filePath);
                // Null here means starting the download threw in the constructor, whose catch
                // already closed the window and ran Cleanup.
                if (null == app.win)
                {
                    return DialogResult.Cancel;
                }

                // Blocks in ShowDialog until the window closes, then returns the dialogResult set
                // by whichever handler closed it.
                return app.win.ShowUpdateDownloadWindow();
            }
            return DialogResult.Cancel;
        }
    }
}
