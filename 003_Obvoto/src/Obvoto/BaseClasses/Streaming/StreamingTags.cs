/*
 * Holds the channel metadata fields passed to StartStreaming and UpdateChannel.
 */
namespace Obvoto.BaseClasses.Streaming
{
	public class StreamingTags
	{
		public string Status;

		public string Game;

		public string Description;

		public string Tags;

		public StreamingPrivacy Privacy;

		public string CategoryId;

		public string Language;
	}
}
