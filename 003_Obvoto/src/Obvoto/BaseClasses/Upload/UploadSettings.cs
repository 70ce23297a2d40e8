/*
 * Holds the parameters of one upload as public fields: credentials, output file paths, metadata,
 * and size and duration limits. UploadManager keeps its own instance made through DeepCopy, while
 * the copy constructor and Reset give a copy or a blank state.
 */
using System.Collections.Generic;
using Obvoto.BaseClasses.Signature;


namespace Obvoto.BaseClasses.Upload
{
    public class UploadSettings
    {
        #region member

        /// <summary>
        /// Never null after construction or Reset, which both create an empty list.
        /// </summary>
        public List<string> outFilePathes = new List<string>();
        public string username;
        public string password;
        public string clipDir;
        public string category;
        public string title;
        public string description;
        public string url;
        /// <summary>
        /// Both limits start at 0, and Reset returns them to 0.
        /// </summary>
        public long maxSize;
        public long maxDurationMs;

        #endregion

        #region construction
        public UploadSettings()
        {
        }

        /// <summary>
        /// Copies each field, but outFilePathes is assigned by reference, so both objects share one
        /// list; DeepCopy gives each object its own list. The argument must be non-null.
        /// </summary>
        public UploadSettings(UploadSettings uploadSettings)
        {
            username = uploadSettings.username;
            password = uploadSettings.password;
            clipDir = uploadSettings.clipDir;
            outFilePathes = uploadSettings.outFilePathes;
            category = uploadSettings.category;
            title = uploadSettings.title;
            description = uploadSettings.description;
            url = uploadSettings.url;
            maxSize = uploadSettings.maxSize;
            maxDurationMs = uploadSettings.maxDurationMs;
        }
        #endregion

        #region Methodes

        /// <summary>
        /// MemberwiseClone keeps the runtime type, so a derived settings class is cloned with its
        /// own fields copied shallowly.
        /// </summary>
        public virtual UploadSettings DeepCopy()
        {
            // MemberwiseClone copies field values only, so outFilePathes is copied separately.
            var copy = (UploadSettings)MemberwiseClone();
            // A null list stays null rather than becoming empty.
            copy.outFilePathes = outFilePathes == null ? null : new List<string>(outFilePathes);
            return copy;
        }

        public virtual void Reset()
        {
            username = null;
            password = null;
            clipDir = null;
            // A new empty list is created instead of clearing the old one, so a list shared
            // through the copy constructor is left intact.
            outFilePathes = new List<string>();
            title = null;
            category = null;
            description = null;
            url = null;
            maxSize = 0;
            maxDurationMs = 0;
        }

        #endregion
    }
}
