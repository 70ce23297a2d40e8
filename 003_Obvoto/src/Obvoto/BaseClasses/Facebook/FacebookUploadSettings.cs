/*
 * Upload settings for the Facebook uploader, adding the media flag, access token and privacy
 * string; Reset clears them after the base fields.
 */
using Obvoto.BaseClasses.Upload;

namespace Obvoto.BaseClasses.Facebook
{
    public class FacebookUploadSettings : UploadSettings
    {
        public bool isMedia;

        public string accessToken;
        public string privacy;

        public override void Reset()
        {
            base.Reset();

            isMedia = false;

            accessToken = null;
            privacy = null;
        }
    }
}
