using System.Xml.Serialization;
using System.ComponentModel;

namespace DVBLinkFrontend
{
    /// <summary>
    /// Description of a video as the server sends it. Start time is seconds since 1970-01-01 UTC,
    /// duration is in seconds, and the people and keyword lists are '/'-separated.
    /// </summary>
    [XmlType("video_info")]
    public class VideoInfo
    {
        [XmlElement(ElementName = "name"), DefaultValue("")]
        public string Title { get; set; }
        [XmlElement(ElementName = "short_desc"), DefaultValue("")]
        public string ShortDesc { get; set; }
        [XmlElement(ElementName = "subname"), DefaultValue("")]
        public string Subname { get; set; }
        [XmlElement(ElementName = "start_time"), DefaultValue(0L)]
        public long StartTime { get; set; }
        [XmlElement(ElementName = "duration"), DefaultValue(0)]
        public int Duration { get; set; }
        [XmlElement(ElementName = "actors"), DefaultValue("")]
        public string Actors { get; set; }
        [XmlElement(ElementName = "directors"), DefaultValue("")]
        public string Directors { get; set; }
        [XmlElement(ElementName = "guests"), DefaultValue("")]
        public string Guests { get; set; }
        [XmlElement(ElementName = "producers"), DefaultValue("")]
        public string Producers { get; set; }
        [XmlElement(ElementName = "writers"), DefaultValue("")]
        public string Writers { get; set; }
        [XmlElement(ElementName = "keywords"), DefaultValue("")]
        public string Keywords { get; set; }
        [XmlElement(ElementName = "image"), DefaultValue("")]
        public string Image { get; set; }
        [XmlElement(ElementName = "year"), DefaultValue(0)]
        public int Year { get; set; }
    }

    /// <summary>
    /// A recording of the server: a video with the channel it came from and its recording state.
    /// </summary>
    [XmlRoot(ElementName = "recorded_tv", Namespace = "http://www.tortetix.com", IsNullable = false)]
    [XmlType("recorded_tv")]
    public class RecordedTV : Video
    {
        [XmlElement(ElementName = "channel_name"), DefaultValue("")]
        public string ChannelName { get; set; }
        [XmlElement(ElementName = "channel_number"), DefaultValue(0)]
        public int ChannelNumber { get; set; }
        [XmlElement(ElementName = "channel_subnumber"), DefaultValue(0)]
        public int ChannelSubnumber { get; set; }
        [XmlElement(ElementName = "state")]
        public RecordedTVState State { get; set; }
    }
}
