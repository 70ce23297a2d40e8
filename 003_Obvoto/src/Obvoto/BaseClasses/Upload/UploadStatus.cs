using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;

namespace Obvoto.BaseClasses.Upload
{
    public enum UploadStatus
    {
        // Backwards compatibility note: These statuses are serialized by number index, so only add to the end of the list

        Converted,
        Uploading,
        Queued,
        Succeeded,
        Error,
        Cancelled,
        Cleared,
        None,
        /// <summary>
        /// ErrorDiskSpace is stored as 8; any new status must be added after it.
        /// </summary>
        ErrorDiskSpace
    }

    public delegate void UploadEventHandler(object sender, EventArgs e);
    public delegate UploadStatus UploadManagerDelegate(UploadManager manager);

}
