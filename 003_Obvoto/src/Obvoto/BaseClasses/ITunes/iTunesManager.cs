/*
 * Opens iTunes on the upload thread, switches it to its video view and releases it, then reports
 * success with the first output path as the upload URL. Any exception is logged and reported as an
 * error finish.
 */
using System;

using Obvoto.BaseClasses.Upload;
using Obvoto.BaseClasses.iTunes;

namespace Obvoto.BaseClasses.ITunes {
	public class ITunesManager : UploadManager {

		public ITunesManager(int id) : base(id) {}

		protected override void UploadThread(Object threadUploadSettings) {
			
			try {
				iTunesHelper iTunes = new iTunesHelper();
				try {
					iTunes.Initialize();
					iTunes.SetView_Videos();
				} finally {
					// Release runs even if Initialize or SetView_Videos throws, before the
					// exception reaches the outer catch.
					iTunes.Release();
				}
				//--- Simply start iTunes... 
				UploadSettings outUploadSettings = (UploadSettings)threadUploadSettings; 
				if (outUploadSettings != null && outUploadSettings.outFilePathes.Count > 0) {
					uploadUrl = outUploadSettings.outFilePathes[0];
				}
				OnFinished(UploadStatus.Succeeded, null);
			} catch(Exception ex) {
				// A failure is logged and reported as the finished status.
				Common.WriteExceptionToEventLog(ex);
				OnFinished(UploadStatus.Error, ex.Message);
			}
		}
	}
}
