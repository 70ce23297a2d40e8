/*
 * Uploads one local PNG, JPG, JPEG or MP4 file to Twitter in chunks through Tweetinvi and can
 * publish a tweet that references the resulting media id. A caller constructs the uploader with
 * client info and an access token, then calls UploadFileAsync, which starts a new thread, or
 * UploadFileSync; both run InternalUpload, which checks the file, sets the Tweetinvi user
 * credentials, appends the chunks and hands over to FinalizeUpload. When Twitter reports that
 * processing is still running, SendStatusRequest sends a STATUS request through Hammock, and
 * StatusCallback either reports the result or waits and polls again within a 30-second budget.
 * Most paths end in UploadEnded, which may publish the tweet, invokes both caller callbacks and
 * closes the file stream. The cancelUpload and threadRunning flags are shared between the calling
 * thread, the upload thread and the Hammock callback thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Hammock;
using Hammock.Authentication.OAuth;
using Hammock.Web;
using Newtonsoft.Json;
using TweetSharp;
using Tweetinvi;
using Tweetinvi.Core.Web;
using Tweetinvi.Models;
using Tweetinvi.Parameters;
using Obvoto.BaseClasses.Common;
using Obvoto.BaseClasses.Upload;
using Obvoto.BaseClasses.Properties;

namespace Obvoto.BaseClasses.Twitter
{
    /// <summary>
    /// Holds the state of one file upload: the file name, the token, the callbacks, the open stream
    /// and the chunk position all live on the instance. A second InternalUpload is refused while
    /// threadRunning is set.
    /// </summary>
    public class TwitterAsyncUploader
    {
        /// <summary>
        /// Receives the final status and the media id, which is 0 when no id is known.
        /// </summary>
        public delegate void UploadEndedDelegate(UploadStatus status, long mediaId);

        /// <summary>
        /// Receives a percentage, the start offset of the chunk just appended and the total file
        /// size in bytes.
        /// </summary>
        public delegate void ProgressCallbackDelegate(int progress, long position, long completeSize);

        /// <summary>
        /// The message is an empty string when polling reports success and null on every other
        /// path.
        /// </summary>
        public delegate void FinishedCallbackDelegate(UploadStatus result, string msg);

        /// <summary>
        /// Shape of the JSON reply to the STATUS request; StatusCallback reads only
        /// processing_info.state and processing_info.check_after_secs.
        /// </summary>
        public class Twitter_Finalize_Answer_Json
        {
            [JsonProperty(PropertyName = "media_id")] public string media_id = "";
            [JsonProperty(PropertyName = "media_id_string")] public string media_id_string = "";
            [JsonProperty(PropertyName = "expires_after_secs")] public string expires_after_secs = "";
            [JsonProperty(PropertyName = "processing_info")] public Twitter_Finalize_Answer_Processing_Info_Json processing_info;

            public class Twitter_Finalize_Answer_Processing_Info_Json
            {
                [JsonProperty(PropertyName = "state")] public string state = "";
                /// <summary>
                /// Stays -1 when the reply omits the field; StatusCallback treats any value of 0 or
                /// less in a pending reply as an error.
                /// </summary>
                [JsonProperty(PropertyName = "check_after_secs")] public int check_after_secs = -1;
            }
        }

        /// <summary>
        /// Static, so it applies to every instance; while it is true the 512 MB check in
        /// InternalUpload is skipped.
        /// </summary>
        public static bool AllowUploadsOverSizeLimit = true;

        /// <summary>
        /// Passed to AccessToken when a token is built from strings, and used again for DecryptKey
        /// and DecryptSecrect whenever the plain token is needed.
        /// </summary>
        public const string TokenEncryptionKey = "TOKEN_ENCRYPTION_KEY_PLACEHOLDER";


        // Max file size official limits for twitter media
        public const long MaxAllowedSize = 512 * (1024 * 1024); // 512 mb per file

        /// <summary>
        /// InternalUpload clamps the requested chunk size to this before the 1000-segment
        /// adjustment, which can raise it again.
        /// </summary>
        public const int MaxChunkSizeInByte = 2 * (1024 * 1024); // 2mb per chunk is max allowed by twitter !!!
        public const int DefaultChunkSizeInByte = 1 * (1024 * 1024); // default 1 mb per chunk
        /// <summary>
        /// Written by CancelUpload on the caller's thread and read by the upload loop between
        /// chunks. Nothing resets it, so after a cancel every later InternalUpload on this instance
        /// fails its first check.
        /// </summary>
        private volatile bool cancelUpload;

        /// <summary>
        /// Set once InternalUpload has accepted the file type, and cleared by UploadEnded or by the
        /// early catch.
        /// </summary>
        private volatile bool threadRunning;
        private UploadEndedDelegate uploadEndedDelegate;
        private ProgressCallbackDelegate getUploadProgress;
        private FinishedCallbackDelegate finishedCallback;
        /// <summary>
        /// Opened by InternalUpload and closed by UploadEnded.
        /// </summary>
        private FileStream sourceFile;
        /// <summary>
        /// Number of chunks read so far, used to work out how many bytes remain; it is never reset,
        /// so it carries over into any later upload on the same instance.
        /// </summary>
        private int uploadsegmentIndex;
        private string fileToUpload = "";
        /// <summary>
        /// Set only by FinalizeUpload; its MediaId is what gets reported when the upload ends.
        /// </summary>
        private IMedia media = null;
        private AccessToken accessToken;
        private TwitterClientInfo clientInfo;
        private int chunkSizeInByte = DefaultChunkSizeInByte;
        private string tweetContentForUpload;
        /// <summary>
        /// Builds new Hammock OAuth credentials on each access, with an HMAC-SHA1 signature in the
        /// Authorization header and the token decrypted again each time; only SendStatusRequest
        /// uses them.
        /// </summary>
        private OAuthCredentials credentials
        {
            get
            {
                return new OAuthCredentials
                {
                    Type = OAuthType.AccessToken,
                    SignatureMethod = OAuthSignatureMethod.HmacSha1,
                    ParameterHandling = OAuthParameterHandling.HttpAuthorizationHeader,
                    ConsumerKey = clientInfo.ConsumerKey,
                    ConsumerSecret = clientInfo.ConsumerSecret,
                    Token = accessToken.DecryptKey(TokenEncryptionKey),
                    TokenSecret = accessToken.DecryptSecrect(TokenEncryptionKey)
                };
            }
        }

        /// <summary>
        /// Wraps the raw token key and secret in an AccessToken together with TokenEncryptionKey.
        /// The chunk size is stored as given and the file is not checked until InternalUpload runs.
        /// </summary>
        public TwitterAsyncUploader(TwitterClientInfo twitterClientInfo, string tokenKey, string tokenSecret, string fileName, int chunksizeInByte = 1024 * 1024, string tweetContentForUpload = null)
        {
            fileToUpload = fileName;
            clientInfo = twitterClientInfo;
            accessToken = new AccessToken(tokenKey, tokenSecret, null, null, TokenEncryptionKey);
            chunkSizeInByte = chunksizeInByte;
            this.tweetContentForUpload = tweetContentForUpload;
            Log.Instance.TraceLine(TraceLevel.Info, Resources.TTC_ASYNC_UPLOADER + fileName + ", Chunksize: " + chunksizeInByte.ToString());
        }

        /// <summary>
        /// The supplied token has to decrypt with TokenEncryptionKey, because both the Tweetinvi
        /// login and the STATUS request decrypt it with that key.
        /// </summary>
        public TwitterAsyncUploader(TwitterClientInfo twitterClientInfo, AccessToken token, string fileName, int chunksizeInByte = 1024 * 1024, string tweetContentForUpload = null)
        {
            fileToUpload = fileName;
            clientInfo = twitterClientInfo;
            accessToken = token;
            chunkSizeInByte = chunksizeInByte;
            this.tweetContentForUpload = tweetContentForUpload;
            Log.Instance.TraceLine(TraceLevel.Info, Resources.TTC_ASYNC_UPLOADER + fileName + ", Chunksize: " + chunksizeInByte.ToString());
        }

        /// <summary>
        /// Has an effect only while an upload is running; otherwise it just logs. The loop checks
        /// the flag before each chunk, so a chunk already being appended still completes.
        /// </summary>
        public void CancelUpload()
        {
            if (threadRunning)
            {
                // we set the cancelUpload flag
                // when the upload thread checks the flag it exits the background thread skipping all further 
                // action so that the finished event is _not_ fired
                cancelUpload = true;
            }
            Log.Instance.TraceLine(TraceLevel.Info, Resources.TTC_ASYNC_UPLOADER_CANCEL + fileToUpload);
        }

        /// <summary>
        /// Runs the whole upload on the current thread. Every early exit still reports through
        /// UploadEnded, except the successful hand-over to FinalizeUpload, which does its own
        /// reporting.
        /// </summary>
        private void InternalUpload()
        {
            // Hint we set the status in all subsequent code parts accordingly to what happend
            UploadStatus status = UploadStatus.Failed;
            // An earlier cancel, an upload already in progress, an empty name or a missing file
            // all go to the else branch at the end and are reported as Failed.
            if (!cancelUpload && !threadRunning && !string.IsNullOrEmpty(fileToUpload) && System.IO.File.Exists(fileToUpload))
            {
                var fileextension = System.IO.Path.GetExtension(fileToUpload);

                var mediaCategory = "";
                var mediaType = "";
                // Only the four extensions known to GetMediaTypeAndCategory pass; any other file
                // is logged and reported as Failed without threadRunning ever being set.
                if (GetMediaTypeAndCategory(fileextension, ref mediaCategory, ref mediaType))
                {
                    // Setting this before any network work makes a second call on the same
                    // instance take the "already in progress" branch.
                    threadRunning = true;
                    var uploader = Tweetinvi.Upload.CreateChunkedUploader();
                    try
                    {
                        // Sets Tweetinvi's user credentials, which the chunked uploader and
                        // Tweet.PublishTweet then use.
                        Auth.SetUserCredentials(clientInfo.ConsumerKey, clientInfo.ConsumerSecret, accessToken.DecryptKey(TokenEncryptionKey), accessToken.DecryptSecrect(TokenEncryptionKey));
                        var user = User.GetAuthenticatedUser();
                        sourceFile = File.OpenRead(fileToUpload);
                    }
                    catch (Exception e)
                    {
                        // A login or file-open failure ends the upload at once as Failed with
                        // media id 0.
                        Log.Instance.TraceLine(TraceLevel.Error, Resources.TTC_ASYNC_UPLOAD_FAILED_EXCEPTION + e.Message);
                        threadRunning = false;
                        UploadEnded(status, 0);
                        return;
                    }
                    var fileSize = sourceFile.Length;
                    // Oversized files are rejected only when AllowUploadsOverSizeLimit is false; a
                    // rejected file falls through to the final Failed report.
                    if (MaxAllowedSize < fileSize && AllowUploadsOverSizeLimit == false)
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, Resources.TTC_ASYNC_UPLOADER_FILE_TO_BIG);
                    }
                    else
                    {
                        // needed by twitter api:
                        // The size, in bytes, of each chunk. 
                        // Note that media segments can only be a maximum size of 5 megabytes, 
                        // and chunk sizes should be under 2MB for mobile clients, 
                        // and under 5MB for non-mobile clients. 
                        // last chunk may be smaller 
                        // recalculate chunksize to ensure 1000 max segments ...
                        chunkSizeInByte = Math.Min(MaxChunkSizeInByte, chunkSizeInByte);
                        // Keeps the file within 1000 chunks: for a 200,000,000-byte file and a
                        // requested 100,000-byte chunk, (200,000,000 + 999) / 1000.0 gives
                        // 200,000, so 1000 chunks are sent. Above about 2,097,152,000 bytes this
                        // raises the chunk size past MaxChunkSizeInByte.
                        chunkSizeInByte = Math.Max(chunkSizeInByte, (int)((fileSize + 999) / 1000.0));
                        var parameters = new Tweetinvi.Core.Web.ChunkUploadInitParameters();
                        parameters.MediaCategory = mediaCategory;
                        parameters.MediaType = mediaType;
                        parameters.TotalBinaryLength = (int)fileSize;

                        // Becomes true only after every byte has been read and appended, which is
                        // the one case in which FinalizeUpload runs.
                        bool doFinalize = false;
                        try
                        {
                            if (uploader.Init(parameters) == true)
                            {
                                while (!cancelUpload)
                                {
                                    // Long arithmetic gives the bytes still left, capped at the
                                    // chunk size. For a 2,500,000-byte file with 1,048,576-byte
                                    // chunks it gives 1,048,576, then 1,048,576, then 402,848,
                                    // then a negative value that ends the loop.
                                    var realChunkSize = (int)Math.Min(this.sourceFile.Length - (long)chunkSizeInByte * (long)this.uploadsegmentIndex, chunkSizeInByte);
                                    if (realChunkSize < 1)
                                    {
                                        doFinalize = true;
                                        break;
                                    }
                                    // The index is advanced before the read, so the next pass
                                    // computes the remainder after this chunk.
                                    this.uploadsegmentIndex++;
                                    byte[] data = new byte[realChunkSize];
                                    // Reads continue from the stream's current position, so the
                                    // stream position and uploadsegmentIndex advance together.
                                    this.sourceFile.Read(data, 0, realChunkSize);

                                    // A rejected chunk leaves doFinalize false, so the upload ends
                                    // as Failed.
                                    if (uploader.Append(data, "", null, null) == false)
                                    {
                                        Log.Instance.TraceLine(TraceLevel.Error, Resources.TTC_ASYNC_UPLOADER_CHUNK_UPLOAD_FAILED);
                                        break;
                                    }
                                    else
                                    {
                                        // Rounds the segment count up and keeps it at least 1: the
                                        // 2,500,000-byte example gives 3 segments, so a
                                        // NextSegmentIndex of 1 reports 33 and a value of 3
                                        // reports 100.
                                        var upldSegments = Math.Max(1, (int)((fileSize + chunkSizeInByte - 1) / chunkSizeInByte));
                                        int progress = ((uploader.NextSegmentIndex) * 100) / upldSegments;

                                        // The start offset of the last chunk sent, worked out from
                                        // the uploader's own segment counter.
                                        var currentPos = (uploader.NextSegmentIndex - 1) * chunkSizeInByte;
                                        this.getUploadProgress?.Invoke(progress, currentPos, fileSize);
                                    }
                                }

                                // A cancel leads to the UploadEnded call at the end of this
                                // method, which reports Cancelled.
                                if (cancelUpload)
                                {
                                    status = UploadStatus.Cancelled;
                                }

                                if (!cancelUpload && doFinalize)
                                {
                                    // FinalizeUpload reports the result itself, so returning here
                                    // prevents a second UploadEnded.
                                    FinalizeUpload(uploader);
                                    return;
                                }
                            }
                            else
                            {
                                Log.Instance.TraceLine(TraceLevel.Error, Resources.TTC_ASYNC_UPLOADER_CHUNK_CHUNK_FAILED_INIT);
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions from Init, Append or FinalizeUpload all land here;
                            // clearing media makes the final report carry id 0.
                            media = null;
                            Log.Instance.TraceLine(TraceLevel.Error, Resources.TTC_ASYNC_UPLOAD_FAILED_EXCEPTION + e.Message);
                        }
                    }
                }
                else
                {
                    Log.Instance.TraceLine(TraceLevel.Error, Resources.TTC_ASYNC_UPLOADER_CHUNK_NOT_ALLOWED_MEDIA + fileextension);
                }
            }
            else
            {
                // Picks the reason to log: no file name, an upload already in progress, or a
                // missing file.
                string errstr = (string.IsNullOrEmpty(fileToUpload)) ? Resources.TTC_ASYNC_UPLOAD_NO_FILE : (threadRunning ? "Upload already in progress" : Resources.TTC_ASYNC_UPLOAD_FILE_MISSING);
                Log.Instance.TraceLine(TraceLevel.Error, Resources.TTC_ASYNC_UPLOAD_FAILED_EXCEPTION + errstr);
            }
            threadRunning = false;
            // Reports the media id only when media is set; on the failure paths here it is
            // normally 0.
            UploadEnded(status, media != null ? media.MediaId.Value : 0);
        }

        /// <summary>
        /// Completes the chunked upload, publishes the tweet as soon as a media id exists, and then
        /// either starts STATUS polling or reports the result directly.
        /// </summary>
        private void FinalizeUpload(IChunkedUploader uploader)
        {
            UploadStatus status = UploadStatus.Failed;
            // A cancel that arrives after the loop returns here without calling UploadEnded.
            if (cancelUpload)
            {
                return;
            }
            media = uploader.Complete();
            status = media.HasBeenUploaded ? UploadStatus.Succeeded : UploadStatus.Failed;
            // The tweet is published only when the upload succeeded and an id exists.
            if (media.MediaId.HasValue && status == UploadStatus.Succeeded)
            {
                // API BUG? we publish the tweet here because we need the correct media.MediaID which changes during upload
                // on twitter upload servers
                var tweetOptions = new Tweetinvi.Parameters.PublishTweetOptionalParameters { MediaIds = new List<long> { media.MediaId.Value } };
                var tweet = Tweet.PublishTweet(tweetContentForUpload, tweetOptions);
                // Clearing the text makes UploadEnded skip its own publish; if this publish
                // returns null, the text is kept and UploadEnded tries once more when the result
                // is Succeeded.
                if (tweet != null)
                {
                    tweetContentForUpload = null;
                }
                // A positive check time in the processing info means Twitter is still processing
                // the media, so the final status has to be fetched by polling.
                if (media != null && media.UploadedMediaInfo?.ProcessingInfo != null && media.UploadedMediaInfo.ProcessingInfo.CheckAfterInMilliseconds > 0)
                {
                    // One state object carries the id, the reporting callback, the wait routine
                    // and the total wait through the whole polling chain.
                    var info = new AsyncStatusInfo();
                    info.mediaId = media.MediaId.Value;
                    info.uploadEnded = UploadEnded;
                    info.newWaitForLocalThreadDelegate = WaitForPendingUpload;
                    SendStatusRequest(media.MediaId.Value, ref info);
                    // The result arrives later through StatusCallback on Hammock's callback
                    // thread; until then threadRunning stays set and the stream stays open.
                    return;
                }
                else
                {
                    // uhm - no wait: either there is nothing to wait for, or response wasn't processed correctly
                    // in any case status determines the result
                    status = ((media.HasBeenUploaded && media.MediaId.HasValue)) ? UploadStatus.Succeeded : UploadStatus.Failed;
                }
                Log.Instance.TraceLine(TraceLevel.Info, Resources.TTC_ASYNC_UPLOADER_CHUNKUPLD_FINALIZE_END + this.fileToUpload + " MediaId: " + media.MediaId.ToString());
            }
            else
            {
                // Logs the failed completion, then falls through to report Failed.
                Log.Instance.TraceLine(TraceLevel.Error, Resources.TTC_ASYNC_UPLOADER_CHUNKUPLD_FINALIZE_FAILED + media.ToString());
            }
            // Reports directly when there is nothing to poll, or after a failed completion.
            threadRunning = false;
            UploadEnded(status, media != null && media.MediaId.HasValue ? media.MediaId.Value : 0);
        }

        private delegate void UploadEndedCallback(UploadStatus status, long mediaId, string msg);

        private delegate void WaitForCheckStatus(int waitTimeSeconds, ref AsyncStatusInfo stateobject);

        /// <summary>
        /// Passed to Hammock as the request's user state and received back in StatusCallback;
        /// waitedForProcessingSeconds adds up every check_after_secs value waited for.
        /// </summary>
        private class AsyncStatusInfo
        {
            public UploadEndedCallback uploadEnded;
            public WaitForCheckStatus newWaitForLocalThreadDelegate;
            public long mediaId;
            public int waitedForProcessingSeconds = 0;
        }

        /// <summary>
        /// Sleeps on the thread that called it, which is the Hammock callback thread, and then
        /// sends exactly one new STATUS request; the for loop runs its body at most once and is
        /// skipped when the state object is null.
        /// </summary>
        private void WaitForPendingUpload(int waitForMilliseconds, ref AsyncStatusInfo statuCallbackStateObject)
        {
            for (Thread.Sleep(waitForMilliseconds); statuCallbackStateObject != null;)
            {
                // Send status request again
                SendStatusRequest(statuCallbackStateObject.mediaId, ref statuCallbackStateObject);
                break;
            }
            // Hint we ask again from twitter which result the uploaded media had
        }

        /// <summary>
        /// Returns as soon as the thread has started; the callbacks later run on that thread or on
        /// Hammock's callback thread.
        /// </summary>
        public void UploadFileAsync(ProgressCallbackDelegate progressCallbackDelegate = null, FinishedCallbackDelegate finishedCallback = null, UploadEndedDelegate uploadEndedDelegate = null)
        {
            this.uploadEndedDelegate = uploadEndedDelegate;

            this.getUploadProgress = progressCallbackDelegate;
            this.finishedCallback = finishedCallback;

            // use a background thread
            Thread thread = new Thread(InternalUpload);
            Log.Instance.TraceLine(TraceLevel.Info, Resources.TTC_ASYNC_UPLOADER_START + fileToUpload);
            thread.Start();
        }

        /// <summary>
        /// Blocks the caller until InternalUpload returns, but when polling is needed the callbacks
        /// arrive later, on Hammock's callback thread.
        /// </summary>
        public void UploadFileSync(ProgressCallbackDelegate progressCallbackDelegate = null, FinishedCallbackDelegate finishedCallback = null, UploadEndedDelegate uploadEndedDelegate = null)
        {
            this.uploadEndedDelegate = uploadEndedDelegate;

            this.getUploadProgress = progressCallbackDelegate;
            this.finishedCallback = finishedCallback;

            InternalUpload();
            Log.Instance.TraceLine(TraceLevel.Info, Resources.TTC_ASYNC_UPLOADER_START + fileToUpload);
        }

        /// <summary>
        /// Final reporting point. For Succeeded with a positive id and tweet text still pending, it
        /// publishes the tweet and downgrades the status to Error if that fails; it then invokes
        /// both callbacks, closes the stream and clears threadRunning. It can run on the caller's
        /// thread, the upload thread or Hammock's callback thread.
        /// </summary>
        private void UploadEnded(UploadStatus status, long mediaId, string msg = null)
        {
            switch (status)
            {
                case UploadStatus.Succeeded:
                    if (mediaId > 0)
                    {
                        // no tweettext: just upload media
                        if (tweetContentForUpload == null)
                        {
                            // No text is pending, either because none was given or because
                            // FinalizeUpload already published it.
                            break;
                        }
                        try
                        {
                            Log.Instance.TraceLine(TraceLevel.Info, Resources.TTC_ASYNC_UPLOADER_TWEET_MEDIA_ID_END + fileToUpload);
                            var tweetOptions = new Tweetinvi.Parameters.PublishTweetOptionalParameters { MediaIds = new List<long> { mediaId } };
                            var tweet = Tweet.PublishTweet(tweetContentForUpload, tweetOptions);
                            if (tweet == null)
                            {
                                status = UploadStatus.Error;
                                Log.Instance.TraceLine(TraceLevel.Error, Resources.TTC_ASYNC_UPLOADER_TWEET_MEDIA_ID_ERROR + fileToUpload);
                            }
                        }
                        catch (Exception)
                        {
                            Log.Instance.TraceLine(TraceLevel.Error, Resources.TTC_ASYNC_UPLOADER_TWEET_MEDIA_ID_ERROR + fileToUpload);
                            status = UploadStatus.Error;
                        }
                    }
                    break;

                default:
                    break;
            }

            // success or failed is decided by uploadStatus
            if (null != uploadEndedDelegate)
            {
                // Both callbacks receive the same status, including any downgrade to Error made
                // above.
                uploadEndedDelegate(status, mediaId);
            }

            if (null != finishedCallback)
            {
                finishedCallback(status, msg);
            }

            // close filestream if open
            if (sourceFile != null)
            {
                // The stream is closed but not set to null, so a later call closes the same stream
                // again.
                sourceFile.Close();
            }
            threadRunning = false;
        }

        /// <summary>
        /// Matches the extension exactly and case-sensitively, so ".PNG" or ".MP4" are rejected; on
        /// failure the ref outputs are left unchanged and false is returned.
        /// </summary>
        private static bool GetMediaTypeAndCategory(string fileExtension, ref string mediaCategory, ref string mediaType)
        {
            bool success = false;

            if ((fileExtension == ".png"))
            {
                mediaType = "image/png";
                mediaCategory = "tweet_image";
                success = true;
            }
            else if (fileExtension == ".jpg")
            {
                mediaType = "image/jpg";
                mediaCategory = "tweet_image";
                success = true;
            }
            else if (fileExtension == ".jpeg")
            {
                mediaType = "image/jpeg";
                mediaCategory = "tweet_image";
                success = true;
            }
            else if ((fileExtension == ".mp4"))
            {
                mediaType = "video/mp4";
                mediaCategory = "tweet_video";
                success = true;
            }

            return success;
        }

        private bool SendStatusRequest(long mediaId, ref AsyncStatusInfo statusCallbackStateObject)
        {
            // Builds a GET on media/upload.json with command=STATUS and the media id, signed with
            // the OAuth credentials built from the stored token.
            RestRequest request = new RestRequest();
            request.Method = WebMethod.Get;
            request.Path = "media/upload.json";
            request.AddParameter("command", "STATUS");
            request.AddParameter("media_id", mediaId.ToString());
            RestClient client = new RestClient();
            client.Authority = "https://upload.twitter.com/1.1/";
            client.Credentials = credentials;
            // Sends the request without waiting; the state object comes back as userState in
            // StatusCallback. The method always returns true.
            client.BeginRequest(request, new RestCallback(StatusCallback), statusCallbackStateObject);

            return true;
        }

        /// <summary>
        /// Handles a STATUS reply: "succeeded" reports success, "pending" or "inprogress" schedules
        /// another poll within the 30-second budget, and anything else reports Error with media id
        /// 0.
        /// </summary>
        private void StatusCallback(RestRequest request, RestResponse response, object userState)
        {
            HttpStatusCode stateFromUpdate = HttpStatusCode.InternalServerError;
            AsyncStatusInfo statusInfo = userState as AsyncStatusInfo;
            // Without the state object or a response there is nothing to continue, so the upload
            // ends as Error.
            if ((statusInfo == null) || (response == null))
            {
                UploadEnded(UploadStatus.Error, 0);
                return;
            }
            stateFromUpdate = response.StatusCode;
            Twitter_Finalize_Answer_Json responseJson = null;
            try
            {
                if (stateFromUpdate == HttpStatusCode.OK)
                {
                    responseJson = JsonConvert.DeserializeObject(response.Content, typeof(Twitter_Finalize_Answer_Json)) as Twitter_Finalize_Answer_Json;
                    // A reply without processing_info throws here, and the catch below reports
                    // Error.
                    if (responseJson.processing_info.state == "succeeded")
                    {
                        // Hint: we are always still async running media was uploaded succesfully
                        statusInfo.uploadEnded?.Invoke(UploadStatus.Succeeded, statusInfo.mediaId, "");
                    }
                    else if (responseJson.processing_info.state == "pending" || responseJson.processing_info.state == "inprogress")
                    {
                        if (responseJson.processing_info.check_after_secs > 0)
                        {
                            // Caps the total wait at 30 seconds: with check_after_secs of 5, six
                            // waits bring the total to 30, and the next pending reply would make
                            // 35, so Error is reported instead.
                            if ((statusInfo.waitedForProcessingSeconds + responseJson.processing_info.check_after_secs) <= 30)
                            {
                                statusInfo.waitedForProcessingSeconds += responseJson.processing_info.check_after_secs;
                                // Multiplies by 1010, so 5 seconds becomes 5050 ms, slightly
                                // longer than Twitter asked for. The call sleeps and polls again
                                // inside this callback, so each poll runs nested in the previous
                                // one's callback.
                                statusInfo.newWaitForLocalThreadDelegate?.Invoke(responseJson.processing_info.check_after_secs * 1010, ref statusInfo);
                            }
                            else
                            {
                                // status info wait time expired - we don't wait any more
                                UploadEnded(UploadStatus.Error, 0);
                            }
                        }
                        else
                        {
                            // A pending reply without a positive check time gives nothing to wait
                            // for, so it ends as Error.
                            UploadEnded(UploadStatus.Error, 0);
                        }
                    }
                    else
                    {
                        // Any other state, for example a failure reported by Twitter, ends as
                        // Error.
                        UploadEnded(UploadStatus.Error, 0);
                    }
                }
                else
                {
                    // Any HTTP status other than 200 ends as Error.
                    UploadEnded(UploadStatus.Error, 0);
                }
            }
            catch
            {
                // Parse errors and missing fields all end as Error with media id 0.
                responseJson = null;
                UploadEnded(UploadStatus.Error, 0);
            }
        }
    }
}
