/*
 * Lists the languages YouTube category lists can be requested in, and defines the contract for a
 * YouTube uploader: service credentials, a privacy flag, title and description limits, starting
 * and cancelling an upload, progress and finish events, and category lookup. YouTubeManager
 * implements this contract, and its GetLanguage turns each language into the code that is appended
 * to the categories download URL.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Json;
using Google.Apis.Upload;
using Google.Apis.Util.Store;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Obvoto.BaseClasses.YouTube
{
    /// <summary>
    /// Defines a language
    /// </summary>
    public enum YouTubeLanguage
    {
        ChineseSimplified,
        ChineseTraditional,
        Czech,
        Dutch,
        EnglishUK,
        EnglishUS,
        French,
        German,
        Italian,
        Japanese,
        Korean,
        Polish,
        Portuguese,
        Russian,
        SpanishSpain,
        SpanishMexico,
        Swedish,
        Arabic,
        /// <summary>
        /// Default has the same underlying value as EnglishUS, so the two compare equal and
        /// GetLanguage maps both to "en".
        /// </summary>
        Default = EnglishUS
    }

    /// <summary>
    /// Manages the upload of clips
    /// </summary>
    public interface IYouTubeManager
    {
        #region Uploading

        event Upload.UploadEventHandler UploadProgressHandler;
        event Upload.UploadEventHandler UploadFinishedHandler;

        string ApplicationName { get; set; }
        string DeveloperKey { get; set; }
        bool IsPrivate { get; set; }

        int MaxTitleLength { get; }
        int MaxDescriptionLength { get; }

        void CancelUpload(string reason);
        /// <summary>
        /// The returned bool and the settings type come from the upload base classes.
        /// </summary>
        bool ProcessFile(Obvoto.BaseClasses.Upload.UploadSettings uploadSettings);
        void SetUploadSettings(Obvoto.BaseClasses.Upload.UploadSettings uploadSettings);

        #endregion

        #region Settings

        System.Collections.Generic.List<Streaming.YouTubeStreaming.YouTubeVideoCategory> GetCategories(string languageCode, bool deprecatedOnly, Common.AccessToken token);

        #endregion


    }
}
