/*
 * Holds one live event's id, title, description and start and end times, and formats it for
 * display as its title, prefixed by the start time only when a start time has been set.
 */
namespace Obvoto.BaseClasses.Streaming.YouTubeStreaming
{
    using System;

    public class YouTubeLiveEvent
    {
        public string Id = "";
        public string Title = "";
        public string Description = "";
        public DateTime StartTime = DateTime.MinValue;
        public DateTime EndTime = DateTime.MinValue;

        public YouTubeLiveEvent(string id, string title, string description, DateTime startTime, DateTime endTime)
        {
            this.Id = id;
            this.Title = title;
            this.Description = description;
            this.StartTime = startTime;
            this.EndTime = endTime;
        }

        public override string ToString()
        {
            string s = "";
            // DateTime.MinValue marks an unset start. Under an English culture, a start of 5 March
            // at 14:30 gives "3/5 - 2:30 PM - " before the title.
            if (this.StartTime != DateTime.MinValue)
                s += this.StartTime.ToString("M/d - h:mm tt") + " - ";
            s += this.Title;
            return s;
        }
    }
}
