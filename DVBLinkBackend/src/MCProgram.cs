/*
 * Defines the XML form of one programme. Each property maps to a lower-case element inside the
 * namespaced program element, and the Utils XML helpers read and write the class, for example as
 * part of MCPrograms during guide import and EPG search. The DefaultValue attributes match the
 * values a new instance holds. XmlSerializer omits a member that equals its DefaultValue, so an
 * absent element and an empty or zero one read back the same. The flags fall into production
 * marks, recording marks and cat_ genre flags, and any of them can be set together.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace DVBLinkBackend
{
    /// <summary>
    /// One programme as the TV server and the guide helpers exchange it. Start time is seconds since
    /// 1970-01-01 UTC and duration is in seconds. The '/'-separated list fields start empty, never
    /// null, because the guide helpers split them.
    /// </summary>
    [XmlType("program"), XmlRoot(ElementName = "program", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class MCProgram
    {
        /// <summary>
        /// Sent as text, not as a number; empty when not set.
        /// </summary>
        [XmlElement(ElementName = "program_id"), DefaultValue("")]
        public string ID { get; set; }
        [XmlElement(ElementName = "name"), DefaultValue("")]
        public string Title { get; set; }
        [XmlElement(ElementName = "short_desc"), DefaultValue("")]
        public string ShortDesc { get; set; }
        [XmlElement(ElementName = "subname"), DefaultValue("")]
        public string Subname { get; set; }
        /// <summary>
        /// For example, 3600 is 01:00 UTC on 1970-01-01; 0 when the element is absent.
        /// </summary>
        [XmlElement(ElementName = "start_time"), DefaultValue(0L)]
        public long StartTime { get; set; }
        /// <summary>
        /// Seconds, so 5400 is a 90-minute programme.
        /// </summary>
        [XmlElement(ElementName = "duration"), DefaultValue(0)]
        public int Duration { get; set; }
        /// <summary>
        /// Names are separated by '/', so "A/B" holds two; an empty string means none, and the
        /// other name lists below work the same way.
        /// </summary>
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
        [XmlElement(ElementName = "presenters"), DefaultValue("")]
        public string Presenters { get; set; }
        [XmlElement(ElementName = "keywords"), DefaultValue("")]
        public string Keywords { get; set; }
        [XmlElement(ElementName = "language"), DefaultValue("")]
        public string Language { get; set; }
        [XmlElement(ElementName = "image"), DefaultValue("")]
        public string Image { get; set; }
        /// <summary>
        /// 0 when the element is absent, and likewise for the episode and season numbers below.
        /// </summary>
        [XmlElement(ElementName = "year"), DefaultValue(0)]
        public int Year { get; set; }
        [XmlElement(ElementName = "episode_num"), DefaultValue(0)]
        public int EpisodeNum { get; set; }
        [XmlElement(ElementName = "season_num"), DefaultValue(0)]
        public int SeasonNum { get; set; }
        /// <summary>
        /// Rating given as stars out of a maximum, for example 3 of 5; both are 0 when their
        /// elements are absent.
        /// </summary>
        [XmlElement(ElementName = "stars_num"), DefaultValue(0)]
        public int StarsNum { get; set; }
        [XmlElement(ElementName = "stars_max_num"), DefaultValue(0)]
        public int StarsMaxNum { get; set; }

        [XmlElement(ElementName = "hdtv"), DefaultValue(false)]
        public bool IsHdtv { get; set; }
        [XmlElement(ElementName = "premiere"), DefaultValue(false)]
        public bool IsPremiere { get; set; }
        [XmlElement(ElementName = "repeat"), DefaultValue(false)]
        public bool IsRepeat { get; set; }
        /// <summary>
        /// Read and written like the other flags; false when the element is absent.
        /// </summary>
        [XmlElement(ElementName = "is_record"), DefaultValue(false)]
        public bool IsRecord { get; set; }
        [XmlElement(ElementName = "is_repeat_record"), DefaultValue(false)]
        public bool IsRepeatRecord { get; set; }

        /// <summary>
        /// Genre flags are independent of each other, so a programme may carry several of them or
        /// none.
        /// </summary>
        [XmlElement(ElementName = "cat_series"), DefaultValue(false)]
        public bool IsSeries { get; set; }
        [XmlElement(ElementName = "cat_action"), DefaultValue(false)]
        public bool IsAction { get; set; }
        [XmlElement(ElementName = "cat_adult"), DefaultValue(false)]
        public bool IsAdult { get; set; }
        [XmlElement(ElementName = "cat_comedy"), DefaultValue(false)]
        public bool IsComedy { get; set; }
        [XmlElement(ElementName = "cat_documentary"), DefaultValue(false)]
        public bool IsDocumentary { get; set; }
        [XmlElement(ElementName = "cat_drama"), DefaultValue(false)]
        public bool IsDrama { get; set; }
        [XmlElement(ElementName = "cat_educational"), DefaultValue(false)]
        public bool IsEducational { get; set; }
        [XmlElement(ElementName = "cat_horror"), DefaultValue(false)]
        public bool IsHorror { get; set; }
        [XmlElement(ElementName = "cat_kids"), DefaultValue(false)]
        public bool IsKids { get; set; }
        [XmlElement(ElementName = "cat_movie"), DefaultValue(false)]
        public bool IsMovie { get; set; }
        [XmlElement(ElementName = "cat_music"), DefaultValue(false)]
        public bool IsMusic { get; set; }
        [XmlElement(ElementName = "cat_news"), DefaultValue(false)]
        public bool IsNews { get; set; }
        [XmlElement(ElementName = "cat_reality"), DefaultValue(false)]
        public bool IsReality { get; set; }
        [XmlElement(ElementName = "cat_romance"), DefaultValue(false)]
        public bool IsRomance { get; set; }
        [XmlElement(ElementName = "cat_serial"), DefaultValue(false)]
        public bool IsSerial { get; set; }
        [XmlElement(ElementName = "cat_scifi"), DefaultValue(false)]
        public bool IsScifi { get; set; }
        [XmlElement(ElementName = "cat_soap"), DefaultValue(false)]
        public bool IsSoap { get; set; }
        [XmlElement(ElementName = "cat_special"), DefaultValue(false)]
        public bool IsSpecial { get; set; }
        [XmlElement(ElementName = "cat_sports"), DefaultValue(false)]
        public bool IsSports { get; set; }
        [XmlElement(ElementName = "cat_thriller"), DefaultValue(false)]
        public bool IsThriller { get; set; }

        /// <summary>
        /// Strings start empty rather than null, so they equal their DefaultValue and stay out of
        /// the XML, and the helpers that split the list fields never see null.
        /// </summary>
        public MCProgram()
        {
            ID = Title = ShortDesc = Subname = string.Empty;
            Actors = Directors = Guests = Producers = Writers = Presenters = string.Empty;
            Keywords = Language = Image = string.Empty;
        }
    }
}
