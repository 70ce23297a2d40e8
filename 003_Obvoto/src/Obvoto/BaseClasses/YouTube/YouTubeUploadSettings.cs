/*
 * Adds YouTube upload options to the shared upload settings; the deep copy detaches the tag list,
 * and reset empties the tags and drops the access token.
 */
using Obvoto.BaseClasses.Upload;
using System.Collections.Generic;

namespace Obvoto.BaseClasses.YouTube
{
    public class YouTubeUploadSettings : UploadSettings
    {
        public bool addToObvotoGaming;
        public List<string> tags = new List<string>();
        public bool isPrivate = true;
        /// <summary>
        /// The default, 1024 * 1024 * 10, works out to 10,485,760 bytes, or 10 MiB.
        /// </summary>
        public int chunkSizeBytes = 1024 * 1024 * 10;
        public Common.AccessToken accessToken;
        public bool useCustomUploadCode;
        
        public override UploadSettings DeepCopy()
        {
            // The tag list is copied too, so the copy does not share it with the original.
            var copy = (YouTubeUploadSettings)base.DeepCopy();
            // A null tag list stays null in the copy rather than becoming empty.
            copy.tags = tags == null ? null : new List<string>(tags);
            return copy;
        }

        public override void Reset()
        {
            base.Reset();

            tags.Clear();
            accessToken = null;
        }
    }
}
