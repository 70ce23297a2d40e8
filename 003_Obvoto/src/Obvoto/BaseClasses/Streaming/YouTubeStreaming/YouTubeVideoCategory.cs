/*
 * Holds YouTube video category and channel data. YouTubeVideoCategory is a plain id and title pair
 * that prints as its title. The JSON classes mirror the nesting of list responses: a list wraps
 * its items, and each item wraps a snippet, or a status and audit details, with page counts added
 * for channels. Every property is a bare get and set over a backing field with no checks, so the
 * objects hold whatever a deserializer or caller puts in them. Property names stay lower-case so
 * they match response keys by name.
 */
using System.Collections.Generic;

namespace Obvoto.BaseClasses.Streaming.YouTubeStreaming
{
    /// <summary>
    /// Both fields are public and can be reassigned after construction, and the constructor stores
    /// its arguments unchecked, null included.
    /// </summary>
    public class YouTubeVideoCategory
    {
        public string id;
        public string title;

        public YouTubeVideoCategory(string id, string title)
        {
            this.id = id;
            this.title = title;
        }

        /// <summary>
        /// Returns only the title, so any code that turns the category into text, such as a list
        /// control or string concatenation, shows the title and hides the id; a null title yields
        /// null.
        /// </summary>
        public override string ToString()
        {
            return title;
        }
    }

    /// <summary>
    /// Descriptive part of a category item. Because assignable is a bool, a missing key and an
    /// explicit false both read as false.
    /// </summary>
    public class SnippetJSON
    {
        private string _channelId;
        public string channelId
        {
            get { return _channelId; }
            set { _channelId = value; }
        }
        private string _title;
        public string title
        {
            get { return _title; }
            set { _title = value; }
        }
        private bool _assignable;
        public bool assignable
        {
            get { return _assignable; }
            set { _assignable = value; }
        }
    }

    /// <summary>
    /// One category entry. snippet stays null when no snippet object was supplied, so callers must
    /// check it before reading its title.
    /// </summary>
    public class VideoCategoryJSON
    {

        private string _kind;
        public string kind
        {
            get { return _kind; }
            set { _kind = value; }
        }
        private string _etag;
        public string etag
        {
            get { return _etag; }
            set { _etag = value; }
        }
        private string _id;
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        private SnippetJSON _snippet;
        public SnippetJSON snippet
        {
            get { return _snippet; }
            set { _snippet = value; }
        }
    }

    /// <summary>
    /// Top-level category list response. items is null until set, not an empty list, so a foreach
    /// over it throws when the key was absent.
    /// </summary>
    public class VideoCategoriesListJSON
    {
        private string _kind;
        public string kind
        {
            get { return _kind; }
            set { _kind = value; }
        }
        private string _etag;
        public string etag
        {
            get { return _etag; }
            set { _etag = value; }
        }
        private List<VideoCategoryJSON> _items;
        public List<VideoCategoryJSON> items
        {
            get { return _items; }
            set { _items = value; }
        }
    }

    /// <summary>
    /// Status values are kept as raw strings rather than an enum, so any comparison against them
    /// must match the exact text received.
    /// </summary>
    public class ChannelStatusJSON
    {
        private string _privacyStatus;
        public string privacyStatus
        {
            get { return _privacyStatus; }
            set { _privacyStatus = value; }
        }
        private bool _isLinked;
        public bool isLinked
        {
            get { return _isLinked; }
            set { _isLinked = value; }
        }
        private string _longUploadsStatus;
        public string longUploadsStatus
        {
            get { return _longUploadsStatus; }
            set { _longUploadsStatus = value; }
        }
    }

    /// <summary>
    /// All four flags default to false, so an audit block that was never filled reads as not in
    /// good standing rather than as unknown.
    /// </summary>
    public class ChannelAuditDetailsJSON
    {
        private bool _overallGoodStanding;
        public bool overallGoodStanding
        {
            get { return _overallGoodStanding; }
            set { _overallGoodStanding = value; }
        }
        private bool _communityGuidelinesGoodStanding;
        public bool communityGuidelinesGoodStanding
        {
            get { return _communityGuidelinesGoodStanding; }
            set { _communityGuidelinesGoodStanding = value; }
        }
        private bool _copyrightStrikesGoodStanding;
        public bool copyrightStrikesGoodStanding
        {
            get { return _copyrightStrikesGoodStanding; }
            set { _copyrightStrikesGoodStanding = value; }
        }
        private bool _contentIdClaimsGoodStanding;
        public bool contentIdClaimsGoodStanding
        {
            get { return _contentIdClaimsGoodStanding; }
            set { _contentIdClaimsGoodStanding = value; }
        }
    }

    /// <summary>
    /// Both counts default to 0 when unset, so a resultsPerPage of 0 can mean missing data, and any
    /// division by it needs a guard.
    /// </summary>
    public class ChannelPageInfoJSON
    {
        private int _totalResults;
        public int totalResults
        {
            get { return _totalResults; }
            set { _totalResults = value; }
        }
        private int _resultsPerPage;
        public int resultsPerPage
        {
            get { return _resultsPerPage; }
            set { _resultsPerPage = value; }
        }
    }

    /// <summary>
    /// One channel entry. status and auditDetails are separate nested objects, and either may be
    /// null if its part was not supplied.
    /// </summary>
    public class ChannelJSON
    {
        private string _kind;
        public string kind
        {
            get { return _kind; }
            set { _kind = value; }
        }
        private string _etag;
        public string etag
        {
            get { return _etag; }
            set { _etag = value; }
        }
        private string _id;
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        private ChannelStatusJSON _status;
        public ChannelStatusJSON status
        {
            get { return _status; }
            set { _status = value; }
        }
        private ChannelAuditDetailsJSON _auditDetails;
        public ChannelAuditDetailsJSON auditDetails
        {
            get { return _auditDetails; }
            set { _auditDetails = value; }
        }
    }

    /// <summary>
    /// Top-level channel list response. pageInfo and items both stay null until assigned, so
    /// callers must check each one before use.
    /// </summary>
    public class ChannelListJSON
    {
        private string _kind;
        public string kind
        {
            get { return _kind; }
            set { _kind = value; }
        }
        private string _etag;
        public string etag
        {
            get { return _etag; }
            set { _etag = value; }
        }
        private ChannelPageInfoJSON _pageInfo;
        public ChannelPageInfoJSON pageInfo
        {
            get { return _pageInfo; }
            set { _pageInfo = value; }
        }
        private List<ChannelJSON> _items;
        public List<ChannelJSON> items
        {
            get { return _items; }
            set { _items = value; }
        }
    }

}
