/*
 * Uploads a local video file through a YouTube streaming manager and reports the outcome to the
 * upload base class. It also provides XML types for a category document and static helpers for
 * channel links and language strings. UploadThread filters the tags, measures the first output
 * file, then hands the settings to the streaming manager along with two callbacks.
 * UploadProgressChanged and UploadVideoFinished can arrive in either order. The shared dummyData
 * record, guarded by lockObject, holds whichever half arrives first, so OnFinished fires once both
 * the status and the video id are known, and the inherited finishCalled flag keeps a terminal
 * progress status from being acted on twice.
 */
namespace Obvoto.BaseClasses.YouTube
{
  
  /// <summary>
  /// XmlSerializer maps the root element named categories in the app namespace onto this type, and
  /// each child category element in the Atom namespace becomes one entry of Categories.
  /// </summary>
  [System.Xml.Serialization.XmlRootAttribute("categories", Namespace = "http://www.w3.org/2007/app")]
  public class ParseYouTubeCategories
  {
    [System.Xml.Serialization.XmlElementAttribute("category", Namespace = "http://www.w3.org/2005/Atom")]
    public Obvoto.BaseClasses.YouTube.ParseYouTubeCategory[] Categories;
  }

  /// <summary>
  /// One category entry: Term and Label come from attributes and stay empty strings when the
  /// attribute is absent, while deprecated and browsable are child elements in the gdata namespace.
  /// </summary>
  public class ParseYouTubeCategory
  {
    /// <summary>
    /// Only presence matters here: the field stays null when no deprecated element appears and
    /// holds an empty instance when one does.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("deprecated", Namespace = "http://gdata.youtube.com/schemas/2007")]
    public Obvoto.BaseClasses.YouTube.ParseYouTubeDeprecated Deprecated;
    [System.Xml.Serialization.XmlAttribute("term")]
    public string Term = "";
    [System.Xml.Serialization.XmlAttribute("label")]
    public string Label = "";
    /// <summary>
    /// Because of the initializer, Browsable is not null after deserialization even when the
    /// category has no browsable element; Regions is then an empty string.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("browsable", Namespace = "http://gdata.youtube.com/schemas/2007")]
    public Obvoto.BaseClasses.YouTube.ParseYouTubeBrowsable Browsable = new Obvoto.BaseClasses.YouTube.ParseYouTubeBrowsable();
  }

  public class ParseYouTubeBrowsable
  {
    [System.Xml.Serialization.XmlAttribute("regions")]
    public string Regions = "";
  }

  /// <summary>
  /// Has no members, so deserialization records nothing about a deprecated element beyond the fact
  /// that it exists.
  /// </summary>
  public class ParseYouTubeDeprecated
  {
  }

  public class YouTubeManagerV3 : Obvoto.BaseClasses.Upload.UploadManager, Obvoto.BaseClasses.YouTube.IYouTubeManager
  {

    /// <summary>
    /// Static link and feed strings shared with callers; OpenChannelUrl builds its address from
    /// YOUTUBE_WEBSITE.
    /// </summary>
    public static string YOUTUBE_WEBSITE = fi.bra(17781);

    public static string YOUTUBE_USERNAME_FEED = fi.bra(17562);

    public static string YOUTUBE_CATEGORIES_DOWNLOAD = fi.bra(17581);

    public static string YOUTUBE_USER_UPLOAD_LINK = fi.bra(17652);

    public static string YOUTUBE_MY_VIDEOS_LINK = fi.bra(17441);

    public static string YOUTUBE_TERMS_OF_USE_LINK = fi.bra(17472);

    public static string YOUTUBE_SIGNUP_LINK = fi.bra(17517);

    /// <summary>
    /// Holds the message of the last exception swallowed by CancelUpload; UploadVideoFinished has a
    /// parameter of the same name, so that method never writes this field.
    /// </summary>
    private string errorMessage;

    private string mDeveloperKey = "";

    private string mApplicationName = "";

    private bool mIsPrivate = false;

    /// <summary>
    /// Performs the actual upload and category lookup; when it is null, UploadThread reports Error
    /// at once, CancelUpload only logs and GetCategories returns null.
    /// </summary>
    private Obvoto.BaseClasses.Streaming.YouTubeStreaming.YouTubeStreamingManager mStreamingManager;

    /// <summary>
    /// Byte length of the file being uploaded, measured in UploadThread; it stays -1 until a file
    /// is opened and is the denominator for progress percentages.
    /// </summary>
    private long uploadedDataLength = -1;

    /// <summary>
    /// Kept for callers; no method in this class invokes CreateChannel or UpdateTokensInSettings.
    /// </summary>
    public Obvoto.BaseClasses.YouTube.YouTubeManagerV3.CreateChannelDelegate CreateChannel;

    public Obvoto.BaseClasses.Streaming.UpdateTokensInSettingsDelegate UpdateTokensInSettings;

    /// <summary>
    /// Guards dummyData, which both the progress callback and the finished callback read and
    /// replace.
    /// </summary>
    private object lockObject = new object();

    /// <summary>
    /// Pairing slot for the two completion callbacks: the first to arrive stores its half here, and
    /// the second fills in the rest, calls Finish and clears it back to null.
    /// </summary>
    Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData dummyData;

    /// <summary>
    /// Passes id 0 to the upload base; only the four-argument constructor sets the id and the two
    /// delegates.
    /// </summary>
    public YouTubeManagerV3() : base(0)
    {
    }

    public YouTubeManagerV3(Obvoto.BaseClasses.Streaming.YouTubeStreaming.YouTubeStreamingManager YTStreamingManager) : base(0)
    {
      mStreamingManager = YTStreamingManager;
    }

    public YouTubeManagerV3(int id, Obvoto.BaseClasses.Streaming.YouTubeStreaming.YouTubeStreamingManager YTStreamingManager, Obvoto.BaseClasses.YouTube.YouTubeManagerV3.CreateChannelDelegate createChannel, Obvoto.BaseClasses.Streaming.UpdateTokensInSettingsDelegate updateTokensInSettings) : base(id)
    {
      mStreamingManager = YTStreamingManager;
      CreateChannel = createChannel;
      UpdateTokensInSettings = updateTokensInSettings;
    }

    public string ApplicationName
    {
      get
      {
        return mApplicationName;
      }

      set
      {
        // The setter skips the assignment when the value is unchanged; it has no other effect
        // either way.
        if (value == mApplicationName)
        {
          return;
        }

        mApplicationName = value;
      }
    }

    public string DeveloperKey
    {
      get
      {
        return mDeveloperKey;
      }

      set
      {
        if (value == mDeveloperKey)
        {
          return;
        }

        mDeveloperKey = value;
      }
    }

    public bool IsPrivate
    {
      get
      {
        return mIsPrivate;
      }

      set
      {
        if (value == mIsPrivate)
        {
          return;
        }

        mIsPrivate = value;
      }
    }

    /// <summary>
    /// Fixed limits exposed to callers; nothing in this class trims titles or descriptions to them.
    /// </summary>
    public int MaxTitleLength
    {
      get
      {
        return 60;
      }
    }

    public int MaxDescriptionLength
    {
      get
      {
        return 5000;
      }
    }

    public Obvoto.BaseClasses.Streaming.YouTubeStreaming.YouTubeStreamingManager StreamingManager
    {
      get
      {
        return mStreamingManager;
      }
    }

    /// <summary>
    /// The base cancel runs first, then the streaming manager is told to stop; an exception from
    /// that call is logged and kept in errorMessage instead of propagating.
    /// </summary>
    public override void CancelUpload(string reason)
    {
      Obvoto.BaseClasses.Log.Instance.TraceIn(fi.bra(18248), fi.bra(18303));
      base.CancelUpload(reason);

      if (mStreamingManager == null)
      {
        Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, fi.bra(18282));
      }
      else
      {
        try
        {
          mStreamingManager.CancelUpload();
        }
        catch (System.Exception ex)
        {
          Obvoto.BaseClasses.Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, fi.bra(18072) + ex.Message);
          errorMessage = ex.Message;
        }
      }

      Obvoto.BaseClasses.Log.Instance.TraceOut(fi.bra(18248), fi.bra(18303));
    }

    protected override void UploadThread(object threadUploadSettings)
    {
      Log.Instance.TraceInit();
      Log.Instance.TraceIn(fi.bra(18248), fi.bra(18054));

      // Clears the link left by any earlier upload, so a failed run does not report the previous
      // upload's address.
      this.uploadUrl = null;

      // Without settings there is nothing to upload: Error is reported unless a finish was already
      // signalled, and tracing is closed before returning.
      if (threadUploadSettings == null)
      {
        if (!finishCalled)
        {
          OnFinished(Obvoto.BaseClasses.Upload.UploadStatus.Error, fi.bra(18097));
          finishCalled = true;
        }

        Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, fi.bra(18137));
        Log.Instance.TraceOut(fi.bra(18248), fi.bra(18054));
        Log.Instance.TraceTerminate();
        return;
      }

      // The cast expects YouTube upload settings; any other object throws InvalidCastException
      // here.
      Obvoto.BaseClasses.YouTube.YouTubeUploadSettings upSettings = (Obvoto.BaseClasses.YouTube.YouTubeUploadSettings) threadUploadSettings;
      System.Collections.Generic.List<string> tags = new System.Collections.Generic.List<string>();

      // Each tag passes through CheckTag, tags it rejects are dropped, and the filtered list
      // replaces the original in the settings sent to the streaming manager.
      if (upSettings.tags != null)
      {
        foreach (string tag in upSettings.tags)
        {
          string checkedTag = CheckTag(tag);

          if (!string.IsNullOrEmpty(checkedTag))
          {
            tags.Add(checkedTag);
          }
        }
      }

      // The opt-in tag is appended after filtering, so it does not pass through CheckTag.
      if (upSettings.addToObvotoGaming)
      {
        Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, fi.bra(18114));
        tags.Add(fi.bra(18164));
      }

      upSettings.tags = tags;

      System.IO.FileStream uploadedFile = null;
      string failMessage = null;
      bool uploadStarted = false;

      try
      {
        // Only the first output path is used, and an open failure supplies the message for the
        // Error report further down.
        if (upSettings.outFilePathes.Count > 0)
        {
          Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, fi.bra(18150));
          uploadedFile = new System.IO.FileStream(upSettings.outFilePathes[0], System.IO.FileMode.Open);
        }
      }
      catch (System.Exception ex)
      {
        Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, ex.Message);
        failMessage = ex.Message;
      }

      if (uploadedFile != null)
      {
        // The measured length drives the percentages; the stream is closed right away because only
        // the settings, not this stream, are handed to the streaming manager.
        uploadedDataLength = uploadedFile.Length;
        Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, fi.bra(17948) + uploadedFile.Length);
        uploadedFile.Close();
        uploadedFile.Dispose();

        // An empty file or a missing streaming manager leaves uploadStarted false, so Error is
        // reported with failMessage, which is null when no exception occurred.
        if (uploadedDataLength > 0 && mStreamingManager != null)
        {
          // Resetting finishCalled and dummyData before the call keeps state from a previous
          // upload out of the callback pairing.
          finishCalled = false;

          lock (lockObject)
          {
            dummyData = null;
          }

          Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, fi.bra(17932));
          // The streaming manager receives the settings plus a progress callback and a completion
          // callback; the outcome is reported from those callbacks, not from here.
          mStreamingManager.UploadVideo(upSettings, new System.Action<Google.Apis.Upload.IUploadProgress>(UploadProgressChanged), new Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadVideoFinishedDelegate(UploadVideoFinished));
          uploadStarted = true;
        }
      }

      if (!uploadStarted)
      {
        OnFinished(Obvoto.BaseClasses.Upload.UploadStatus.Error, failMessage);
        finishCalled = true;
      }

      Log.Instance.TraceOut(fi.bra(18248), fi.bra(18054));
      Log.Instance.TraceTerminate();
    }

    /// <summary>
    /// On success, if the progress callback already stored its status, the video id is added, the
    /// link and id are copied to the inherited fields and Finish reports the stored status;
    /// otherwise the id is parked in a new record for the progress callback to complete.
    /// uploadDurationMs is not read.
    /// </summary>
    private void UploadVideoFinished(Obvoto.BaseClasses.Upload.UploadStatus result, string videoId, string errorMessage, long uploadDurationMs)
    {
      Log.Instance.TraceIn(fi.bra(18248), fi.bra(17975));

      lock (lockObject)
      {
        if (result == Obvoto.BaseClasses.Upload.UploadStatus.Succeeded)
        {
          Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, fi.bra(18011));

          if (dummyData != null)
          {
            dummyData.VideoId = videoId;
            this.uploadUrl = dummyData.VideoLink;
            this.videoId = dummyData.VideoId;
            dummyData.Finish();
            dummyData = null;
          }
          else
          {
            dummyData = new Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData(videoId);
          }
        }
        else
        {
          // A failure is reported at once with this callback's status and message, replacing any
          // record the progress callback left, so no pairing is needed.
          string str = string.Format(fi.bra(17994), result.ToString(), errorMessage);
          Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, str);
          dummyData = new Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData(result, errorMessage, new Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData.OnFinishedDelegate(OnFinished));
          dummyData.Finish();
          dummyData = null;
        }
      }

      Log.Instance.TraceOut(fi.bra(18248), fi.bra(17975));
    }

    /// <summary>
    /// Handles the Google API progress states: Uploading updates the percentage, Completed and
    /// Failed produce the terminal status, Starting sets the status text, and any other state is
    /// only logged.
    /// </summary>
    public void UploadProgressChanged(Google.Apis.Upload.IUploadProgress progress)
    {
      Log.Instance.TraceIn(fi.bra(18248), fi.bra(18019));

      if (progress.Status == Google.Apis.Upload.UploadStatus.Uploading)
      {
        // statusMessage is inherited and becomes the finish message when progress ends without an
        // exception.
        statusMessage = loc.GetString(fi.bra(17813));
        long bytesCompleted = progress.BytesSent;
        // Integer progress in whole percent, computed from the length measured in UploadThread.
        // For example, 12,500,000 bytes sent of 50,000,000 gives 25.
        int percentage = (int) (bytesCompleted * 100 / uploadedDataLength);
        OnSetProgress(percentage, bytesCompleted, uploadedDataLength);
        string message = string.Format(fi.bra(17853), bytesCompleted / 1024.0 / 1024.0, uploadedDataLength / 1024.0 / 1024.0, percentage);
        Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, message);
      }
      else if (progress.Status == Google.Apis.Upload.UploadStatus.Completed)
      {
        Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, fi.bra(17878));

        // Only the first terminal status is acted on; finishCalled stays set until UploadThread
        // resets it for the next upload.
        if (!finishCalled)
        {
          // Completed counts as success unless the progress carries an exception, in which case
          // the exception text becomes the message.
          Obvoto.BaseClasses.Upload.UploadStatus result = Obvoto.BaseClasses.Upload.UploadStatus.Succeeded;

          if (progress.Exception != null)
          {
            result = Obvoto.BaseClasses.Upload.UploadStatus.Error;

            if (progress.Exception != null)
            {
              Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, fi.bra(17859) + progress.Exception.Message);
            }
            else
            {
              Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, fi.bra(17915));
            }
          }

          string msg = null;

          if (progress.Exception != null)
          {
            msg = progress.Exception.Message;
          }
          else
          {
            msg = statusMessage;
          }

          lock (lockObject)
          {
            // If UploadVideoFinished already parked the video id, this completes the pair and
            // reports now; otherwise the status waits in a new record until the id arrives and
            // sets VideoId.
            if (dummyData != null)
            {
              dummyData.msg = msg;
              dummyData.result = result;
              dummyData.OnFinished = new Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData.OnFinishedDelegate(OnFinished);
              this.uploadUrl = dummyData.VideoLink;
              this.videoId = dummyData.VideoId;
              dummyData.Finish();
              dummyData = null;
            }
            else
            {
              dummyData = new Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData(result, msg, new Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData.OnFinishedDelegate(OnFinished));
            }
          }

          finishCalled = true;
        }
      }
      else if (progress.Status == Google.Apis.Upload.UploadStatus.Failed)
      {
        Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, fi.bra(17916));

        if (!finishCalled)
        {
          // A failure without an exception is treated as a cancellation; with an exception it is
          // an error.
          Obvoto.BaseClasses.Upload.UploadStatus result = Obvoto.BaseClasses.Upload.UploadStatus.Cancelled;

          if (progress.Exception != null)
          {
            result = Obvoto.BaseClasses.Upload.UploadStatus.Error;
            Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, fi.bra(17859) + progress.Exception.Message);
          }

          string msg = null;

          if (progress.Exception != null)
          {
            msg = progress.Exception.Message;
          }
          else
          {
            msg = statusMessage;
          }

          lock (lockObject)
          {
            // Same pairing as the Completed branch: the report goes out here only if
            // UploadVideoFinished stored its half first.
            if (dummyData != null)
            {
              dummyData.msg = msg;
              dummyData.result = result;
              dummyData.OnFinished = new Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData.OnFinishedDelegate(OnFinished);
              this.uploadUrl = dummyData.VideoLink;
              this.videoId = dummyData.VideoId;
              dummyData.Finish();
              dummyData = null;
            }
            else
            {
              dummyData = new Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData(result, msg, new Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData.OnFinishedDelegate(OnFinished));
            }
          }

          finishCalled = true;
        }
      }
      else if (progress.Status == Google.Apis.Upload.UploadStatus.Starting)
      {
        Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, fi.bra(17895));
        statusMessage = loc.GetString(fi.bra(17813));
      }
      else
      {
        Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, (progress.Status.ToString() + fi.bra(26725)));
      }

      Log.Instance.TraceOut(fi.bra(18248), fi.bra(18019));
    }

    /// <summary>
    /// Builds the channel address from YOUTUBE_WEBSITE, the fi.bra(28664) value and the display
    /// name, then hands it to Process.Start; an empty name or any exception from Process.Start
    /// yields false.
    /// </summary>
    public static bool OpenChannelUrl(string displayName)
    {
      if (string.IsNullOrEmpty(displayName))
      {
        return false;
      }

      string url = YOUTUBE_WEBSITE + fi.bra(28664) + displayName;

      try
      {
        System.Diagnostics.Process.Start(url);
      }
      catch
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Maps each language to a fixed string; EnglishUS and the default case share fi.bra(26771), so
    /// an unlisted value gets the same result as EnglishUS.
    /// </summary>
    public static string GetLanguage(Obvoto.BaseClasses.YouTube.YouTubeLanguage language)
    {
      switch (language)
      {
        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.Arabic:
          return fi.bra(17693);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.ChineseSimplified:
          return fi.bra(17687);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.ChineseTraditional:
          return fi.bra(17673);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.Czech:
          return fi.bra(17667);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.Dutch:
          return fi.bra(17669);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.EnglishUK:
          return fi.bra(17727);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.EnglishUS:
          return fi.bra(26771);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.French:
          return fi.bra(17713);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.German:
          return fi.bra(17707);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.Italian:
          return fi.bra(17709);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.Japanese:
          return fi.bra(17703);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.Korean:
          return fi.bra(17753);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.Polish:
          return fi.bra(17747);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.Portuguese:
          return fi.bra(17749);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.Russian:
          return fi.bra(17743);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.SpanishSpain:
          return fi.bra(17729);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.SpanishMexico:
          return fi.bra(17787);

        case Obvoto.BaseClasses.YouTube.YouTubeLanguage.Swedish:
          return fi.bra(17789);

        default:
          return fi.bra(26771);
      }
    }

    /// <summary>
    /// Signature of the completion callback passed to UploadVideo: final status, new video id,
    /// error text and a duration in milliseconds.
    /// </summary>
    public delegate void UploadVideoFinishedDelegate(Obvoto.BaseClasses.Upload.UploadStatus result, string videoId, string errorMessage, long uploadDurationMs);

    /// <summary>
    /// Holds the half-assembled outcome of one upload: the status and message for the report, the
    /// callback that delivers them, and the video id with its derived link.
    /// </summary>
    public class UploadFinishedData
    {
      public Obvoto.BaseClasses.Upload.UploadStatus result;

      public string msg;

      static public string YOUTUBE_LINK_ID_PREFIX = fi.bra(19339);

      public delegate void OnFinishedDelegate(Obvoto.BaseClasses.Upload.UploadStatus result, string msg);

      public Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData.OnFinishedDelegate OnFinished;

      string videoId;

      string videoLink;

      public string VideoId
      {
        get
        {
          return videoId;
        }

        // Setting a new id rebuilds the link as YOUTUBE_LINK_ID_PREFIX plus the id, so an id abc
        // gives the prefix followed by abc; a null or empty id clears the link, and an unchanged
        // id leaves both as they are.
        set
        {
          if (value != videoId)
          {
            videoId = value;

            if (!string.IsNullOrEmpty(value))
            {
              videoLink = Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData.YOUTUBE_LINK_ID_PREFIX + value;
            }
            else
            {
              videoLink = null;
            }
          }
        }
      }

      public string VideoLink
      {
        get
        {
          return videoLink;
        }
      }

      /// <summary>
      /// Used when the status arrives first; VideoId and VideoLink stay null until the id is set.
      /// </summary>
      public UploadFinishedData(Obvoto.BaseClasses.Upload.UploadStatus result, string msg, Obvoto.BaseClasses.YouTube.YouTubeManagerV3.UploadFinishedData.OnFinishedDelegate onFinished)
      {
        this.result = result;
        this.msg = msg;
        OnFinished = onFinished;
      }

      /// <summary>
      /// Used when the id arrives first; result, msg and OnFinished keep their defaults and are
      /// filled in by the progress callback before Finish.
      /// </summary>
      public UploadFinishedData(string videoId)
      {
        VideoId = videoId;
      }

      /// <summary>
      /// Delivers the stored status and message through OnFinished, so that delegate must be
      /// assigned before this call.
      /// </summary>
      public void Finish()
      {
        OnFinished.Invoke(result, msg);
      }
    }

    /// <summary>
    /// Signature of the create-channel callback; this class only stores it.
    /// </summary>
    public delegate void CreateChannelDelegate(bool create);

    /// <summary>
    /// Forwards the language and token to the streaming manager; deprecatedOnly is not passed on,
    /// and without a streaming manager the result is null.
    /// </summary>
    public System.Collections.Generic.List<Obvoto.BaseClasses.Streaming.YouTubeStreaming.YouTubeVideoCategory> GetCategories(string languageCode, bool deprecatedOnly, Common.AccessToken token)
    {
      if (mStreamingManager != null)
      {
        return mStreamingManager.GetCategories(languageCode, token);
      }

      return null;
    }

    /// <summary>
    /// A tag of length 1 or less, or longer than 30, returns null and is dropped by UploadThread; a
    /// tag containing a space is wrapped in the fi.bra(17783) value on both sides, and any other
    /// tag is returned unchanged. For example, a 2-character tag is kept and a 31-character one is
    /// dropped.
    /// </summary>
    private string CheckTag(string tag)
    {
      if (tag.Length <= 1)
      {
        return null;
      }

      if (tag.Length > 30)
      {
        return null;
      }

      if (tag.IndexOf(' ') == -1)
      {
        return tag;
      }
      else
      {
        return fi.bra(17783) + tag + fi.bra(17783);
      }
    }
  }
}
