/*
 * Holds one live broadcast destination (its ids, title, access token, destination kind, times and
 * flags) and turns it into a display label. The label is built in three parts: an optional
 * start-time prefix, the title, and an optional localized destination suffix.
 */
using Obvoto.BaseClasses.Localization;
using System;
using System.Text;

namespace Obvoto.BaseClasses.Streaming
{
    public class StreamingLiveEvent
    {
        /// <summary>
        /// AccessToken is not a constructor parameter, so it keeps its empty default until a caller
        /// assigns it.
        /// </summary>
        public string Id = "";
        public string Title = "";
        public string AccessToken = "";

        public StreamingDestinationType Type;

        public string Description = "";

        /// <summary>
        /// DateTime.MinValue stands for "no time set"; ToString checks for it to decide whether to
        /// show the start-time prefix.
        /// </summary>
        public DateTime StartTime = DateTime.MinValue;
        public DateTime EndTime = DateTime.MinValue;

        public Boolean WasInterrupted;

        public Boolean IsDefault;

        public StreamingLiveEvent(string id, string title, StreamingDestinationType type, string description, DateTime startTime, DateTime endTime, Boolean wasInterrupted, Boolean isDefault)
        {
            Id = id;
            Title = title;
            Type = type;
            Description = description;
            StartTime = startTime;
            EndTime = endTime;
            WasInterrupted = wasInterrupted;
            IsDefault = isDefault;
        }

        public override string ToString()
        {
            string retString = "";

            // A default event never shows a start time, even when one is set. Example: a
            // non-default event with a start time, the title "Show" and type Page gives "<short
            // start time> - Show (<localized page label>)".
            if (!IsDefault)
            {
                if (StartTime != DateTime.MinValue)
                {
                    retString += StartTime.ToString(LocConstants.FORMAT_DATETIME_SHORT) + " - ";
                }
            }

            retString += Title;

            string dest = "";
            // Only Group, Page and Event have a suffix. For any other destination type, dest stays
            // empty and the check below adds nothing.
            switch (Type)
            {
                case StreamingDestinationType.Group:
                    dest = Loc.GetString("IDS_FACEBOOK_LIVEINFO_FACEBOOK_GROUP");
                    break;
                case StreamingDestinationType.Page:
                    dest = Loc.GetString("IDS_FACEBOOK_LIVEINFO_FACEBOOK_PAGE");
                    break;
                case StreamingDestinationType.Event:
                    dest = Loc.GetString("IDS_FACEBOOK_LIVEINFO_FACEBOOK_EVENT");
                    break;
            }
            if (!string.IsNullOrWhiteSpace(dest))
            {
                retString += string.Format(" ({0})", dest);
            }

            return retString;
        }
    }
}
