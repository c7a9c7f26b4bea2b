/*
 * Defines the XML shapes of recording requests and replies. These cover creating a schedule from a
 * guide program or as a manual time window, removing schedules and recordings, searching the
 * guide, and lists of schedules and recordings. Each type fixes its element names, and
 * DefaultValue marks the value XmlSerializer treats as the default and omits when writing. Every
 * type keeps a public parameterless constructor, which XmlSerializer needs to build objects when
 * reading.
 */
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace DVBLinkBackend
{
    /// <summary>
    /// A schedule is meant to hold either ByEpg or Manual. Each non-default constructor fills
    /// exactly one of them, and IsByEpg and IsManual tell callers which kind is usable.
    /// </summary>
    [XmlRoot(ElementName = "schedule", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class Schedule
    {
        [XmlElement(ElementName = "schedule_id"), DefaultValue(0)]
        public long ScheduleID { get; set; }
        [XmlElement(ElementName = "user_param"), DefaultValue("")]
        public string UserParam { get; set; }
        [XmlElement(ElementName = "force_add"), DefaultValue(false)]
        public bool IsForceAdd { get; set; }
        [XmlElement(ElementName = "by_epg"), DefaultValue(null)]
        public ByEpgSchedule ByEpg { get; set; }
        [XmlElement(ElementName = "manual"), DefaultValue(null)]
        public ManualSchedule Manual { get; set; }

        /// <summary>
        /// True only when ByEpg is present and both ids are non-zero. For example, channel 5 with
        /// program 0 gives false.
        /// </summary>
        public bool IsByEpg { get { return ByEpg != null && ByEpg.ChannelID != 0 && ByEpg.ProgramID != 0; } }
        /// <summary>
        /// Same test for Manual: StartTime 3600 with Duration 1800 gives true, but a zero Duration
        /// gives false even when a start time is set.
        /// </summary>
        public bool IsManual { get { return Manual != null && Manual.StartTime != 0 && Manual.Duration != 0; } }

        /// <summary>
        /// Leaves both kinds null, so IsByEpg and IsManual stay false until the serializer or a
        /// caller fills one.
        /// </summary>
        public Schedule()
        {
        }

        /// <summary>
        /// The shorter constructors pass null for UserParam and false for IsForceAdd.
        /// </summary>
        public Schedule(ByEpgSchedule by_epg)
            : this(by_epg, null, false)
        { }

        public Schedule(ByEpgSchedule by_epg, string user_param)
            : this(by_epg, user_param, false)
        { }

        public Schedule(ByEpgSchedule by_epg, string user_param, bool is_force_add)
        {
            ByEpg = by_epg;
            UserParam = user_param;
            IsForceAdd = is_force_add;
        }

        public Schedule(ManualSchedule manual)
            : this(manual, null, false)
        { }

        public Schedule(ManualSchedule manual, string user_param)
            : this(manual, user_param, false)
        { }

        public Schedule(ManualSchedule manual, string user_param, bool is_force_add)
        {
            Manual = manual;
            UserParam = user_param;
            IsForceAdd = is_force_add;
        }
    }

    /// <summary>
    /// Identifies a guide program by its channel id and program id. IsRepeat is written only when
    /// it is true.
    /// </summary>
    [XmlRoot(ElementName = "by_epg", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ByEpgSchedule
    {
        [XmlElement(ElementName = "channel_id"), DefaultValue(0)]
        public long ChannelID { get; set; }
        [XmlElement(ElementName = "program_id"), DefaultValue(0)]
        public long ProgramID { get; set; }
        [XmlElement(ElementName = "repeat"), DefaultValue(false)]
        public bool IsRepeat { get; set; }

        public ByEpgSchedule()
        {
        }

        /// <summary>
        /// Passes false for IsRepeat.
        /// </summary>
        public ByEpgSchedule(long channel_id, long program_id)
            : this(channel_id, program_id, false)
        { }

        public ByEpgSchedule(long channel_id, long program_id, bool is_repeat)
        {
            ChannelID = channel_id;
            ProgramID = program_id;
            IsRepeat = is_repeat;
        }
    }

    /// <summary>
    /// Manual recording of a channel from a start time (seconds since 1970-01-01 UTC) for a
    /// duration in seconds.
    /// </summary>
    [XmlRoot(ElementName = "manual", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ManualSchedule
    {
        [XmlElement(ElementName = "channel_id"), DefaultValue(0L)]
        public long ChannelID { get; set; }
        [XmlElement(ElementName = "title"), DefaultValue("")]
        public string Title { get; set; }
        [XmlElement(ElementName = "start_time"), DefaultValue(0L)]
        public long StartTime { get; set; }
        /// <summary>
        /// Duration is an int holding seconds, while StartTime is a long.
        /// </summary>
        [XmlElement(ElementName = "duration"), DefaultValue(0)]
        public int Duration { get; set; }

        public ManualSchedule()
        {
        }
    }

    /// <summary>
    /// Request body that names only the schedule to remove.
    /// </summary>
    [XmlRoot(ElementName = "remove_schedule", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ScheduleRemover
    {
        [XmlElement(ElementName = "schedule_id"), DefaultValue(0)]
        public long ScheduleID { get; set; }

        public ScheduleRemover()
        { }
    }

    /// <summary>
    /// Search of the guide between two times (seconds since 1970-01-01 UTC): one program by its id,
    /// the programs whose fields hold the keywords, or else the programs of the given channels.
    /// Short results carry only identity, timing, title and category flags.
    /// </summary>
    [XmlRoot(ElementName = "epg_search", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class EpgSearcher
    {
        /// <summary>
        /// Written as a channels_ids element with one channel_id child per entry.
        /// </summary>
        [XmlArray("channels_ids"), XmlArrayItem("channel_id")]
        public ChannelIDList ChannelIDs { get; set; }
        [XmlElement(ElementName = "program_id"), DefaultValue("")]
        public string ProgramID { get; set; }
        [XmlElement(ElementName = "keywords"), DefaultValue("")]
        public string Keywords { get; set; }
        [XmlElement(ElementName = "start_time"), DefaultValue(0L)]
        public long StartTime { get; set; }
        [XmlElement(ElementName = "end_time"), DefaultValue(0L)]
        public long EndTime { get; set; }
        [XmlElement(ElementName = "epg_short"), DefaultValue(false)]
        public bool IsEpgShort { get; set; }

        public EpgSearcher()
        {
            // Starts with an empty list, so callers can add ids without a null check and the
            // channels_ids element is still written when no channel is given.
            ChannelIDs = new ChannelIDList();
        }
    }

    [XmlRoot(ElementName = "schedules", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class Schedules
    {
        /// <summary>
        /// XmlElement on a list writes each schedule as a direct schedule child of the root, with
        /// no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "schedule")]
        public System.Collections.Generic.List<Schedule> Items { get; set; }

        public Schedules()
        {
            Items = new System.Collections.Generic.List<Schedule>();
        }
    }

    /// <summary>
    /// One showing the recorder records, or has recorded, for a schedule.
    /// </summary>
    [XmlType("recording"), XmlRoot(ElementName = "recording", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class MCRecording
    {
        /// <summary>
        /// These ids have no DefaultValue, so they are written even when zero.
        /// </summary>
        [XmlElement(ElementName = "recording_id")]
        public long RecordingID { get; set; }
        [XmlElement(ElementName = "schedule_id")]
        public long ScheduleID { get; set; }
        [XmlElement(ElementName = "channel_id")]
        public long ChannelID { get; set; }
        [XmlElement(ElementName = "is_active"), DefaultValue(false)]
        public bool IsActive { get; set; }
        [XmlElement(ElementName = "program")]
        public MCProgram Program { get; set; }

        public MCRecording()
        {
        }
    }

    /// <summary>
    /// Because the class inherits List, the root recordings element holds the items directly, each
    /// one named recording through the XmlType on MCRecording.
    /// </summary>
    [XmlRoot(ElementName = "recordings", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class MCRecordings : System.Collections.Generic.List<MCRecording>
    {
        public MCRecordings() : base() { }
    }

    /// <summary>
    /// Request body that names only the recording to remove.
    /// </summary>
    [XmlRoot(ElementName = "remove_recording", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class RecordingRemover
    {
        [XmlElement(ElementName = "recording_id"), DefaultValue(0L)]
        public long RecordingID { get; set; }

        public RecordingRemover()
        { }
    }
}
