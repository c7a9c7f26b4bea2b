// Stand-in for the Media Center guide (Microsoft.MediaCenter.Guide): device groups, tuners,
// lineups, channels, services, schedule entries, programs and people as stored objects in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MediaCenter.Pvr;
using Microsoft.MediaCenter.Store;

namespace Microsoft.MediaCenter.Guide
{
    public enum ChannelType
    {
        Unknown,
        BroadcastService,
        AvPlayback,
        DataService,
        PayPerView,
        MusicService,
        Wmis,
        Scanned,
    }

    [Flags]
    public enum InbandLoaderOptions
    {
        None = 0,
        Periodic = 1,
    }

    #region Devices and lineups
    public class DeviceGroup : StoredObject
    {
        public DeviceGroup() { Devices = new List<Device>(); }
        public bool IsEnabled { get; set; }
        public List<Device> Devices { get; private set; }
        public MergedLineup Lineup { get; set; }
    }

    public class DeviceGroups : StoredObjects<DeviceGroup>
    {
        public DeviceGroups(ObjectStore store) : base(store) { }
    }

    public class ScanDeviceConfig : StoredObject
    {
        public InbandLoaderOptions PeriodicScanOptions { get; set; }
    }

    public class Device : StoredObject
    {
        public Device()
        {
            ScanDeviceConfig = new ScanDeviceConfig();
            WmisLineups = new List<Lineup>();
        }

        public string Name { get; set; }
        public ScanDeviceConfig ScanDeviceConfig { get; private set; }
        public Lineup ScannedLineup { get; set; }
        public List<Lineup> WmisLineups { get; private set; }

        public void SubscribeToWmisLineup(Lineup lineup)
        {
            if (!WmisLineups.Contains(lineup))
                WmisLineups.Add(lineup);
        }
    }

    public class Lineup : StoredObject
    {
        public string Name { get; set; }
        public MergedLineup PrimaryProvider { get; set; }
        public MergedLineup SecondaryProvider { get; set; }

        public Channel[] GetChannels()
        {
            return Store.All<Channel>().Where(c => c.Lineup == this).OrderBy(c => c.Number).ThenBy(c => c.SubNumber).ToArray();
        }
    }

    public class MergedLineup : Lineup
    {
        public List<Channel> GetGridChannels()
        {
            return GetChannels().ToList();
        }

        public void FullMerge(bool keep_user_changes)
        {
            foreach (MergedChannel channel in GetChannels().OfType<MergedChannel>())
                channel.FullMerge();
        }
    }

    public class Region : StoredObject
    {
        public Region() { Lineups = new List<Lineup>(); }
        public List<Lineup> Lineups { get; private set; }
    }

    public class Regions : StoredObjects<Region>
    {
        public Regions(ObjectStore store) : base(store) { }
    }
    #endregion

    #region Channels
    public class TuningInfo : StoredObject
    {
        public Device Device { get; set; }
        public int Frequency { get; set; }
    }

    public class Channel : StoredObject
    {
        public Channel() { TuningInfos = new List<TuningInfo>(); }

        public string CallSign { get; set; }
        public int Number { get; set; }
        public int SubNumber { get; set; }
        public int OriginalNumber { get; set; }
        public int OriginalSubNumber { get; set; }
        public ChannelType ChannelType { get; set; }
        public Lineup Lineup { get; set; }
        public Service Service { get; set; }
        public List<TuningInfo> TuningInfos { get; private set; }
    }

    public class ChannelList : List<Channel>
    {
        public Channel First { get { return Count > 0 ? this[0] : null; } }
    }

    /// <summary>A channel of a merged lineup, taking its listings from its primary channel.</summary>
    public class MergedChannel : Channel
    {
        public MergedChannel() { SecondaryChannels = new ChannelList(); }

        public Channel PrimaryChannel { get; set; }
        public ChannelList SecondaryChannels { get; private set; }

        public void AddSecondaryChannel(Channel channel)
        {
            if (channel != null && !SecondaryChannels.Contains(channel))
                SecondaryChannels.Add(channel);
        }

        public void RemoveSecondaryChannel(Channel channel)
        {
            SecondaryChannels.Remove(channel);
        }

        public bool IsSecondaryChannelListEmpty()
        {
            return SecondaryChannels.Count == 0;
        }

        /// <summary>Takes the service of the primary channel, where it has one.</summary>
        public void FullMerge()
        {
            if (PrimaryChannel != null && PrimaryChannel.Service != null)
                Service = PrimaryChannel.Service;
        }
    }
    #endregion

    #region Listings
    public class Service : StoredObject
    {
        public string Name { get; set; }
        public DateTime ScheduleEndTime { get; set; }

        public ScheduleEntries ScheduleEntries { get { return new ScheduleEntries(Store, e => e.Service == this); } }

        /// <summary>Entries that overlap [start, end), in start order.</summary>
        public ScheduleEntry[] GetScheduleEntriesBetween(DateTime start, DateTime end)
        {
            return ScheduleEntries.Where(e => e.StartTime < end && e.EndTime > start).ToArray();
        }

        public ScheduleEntry GetScheduleEntryAt(DateTime time)
        {
            return ScheduleEntries.FirstOrDefault(e => e.StartTime <= time && e.EndTime > time);
        }
    }

    public class ScheduleEntry : StoredObject
    {
        public ScheduleEntry(Program program, Service service, DateTime start, TimeSpan duration, int part, int parts)
        {
            Program = program;
            Service = service;
            StartTime = start;
            EndTime = start + duration;
        }

        public Program Program { get; set; }
        public Service Service { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan Duration { get { return EndTime - StartTime; } }
        public bool IsHdtv { get; set; }
        public bool IsRepeatFlag { get; set; }
        public bool IsRepeat { get { return IsRepeatFlag; } }
        public bool IsPremiere { get; set; }
        public ProgramContent ProgramContent { get; set; }
    }

    /// <summary>The store's entries, or a service's or program's, in start order.</summary>
    public class ScheduleEntries : StoredObjects<ScheduleEntry>
    {
        public ScheduleEntries(ObjectStore store) : base(store) { }
        public ScheduleEntries(ObjectStore store, Func<ScheduleEntry, bool> filter) : base(store, filter) { }

        protected override IEnumerable<ScheduleEntry> Sorted(IEnumerable<ScheduleEntry> entries)
        {
            return entries.OrderBy(e => e.StartTime);
        }
    }

    public class Keyword : StoredObject
    {
        public string Word { get; set; }
    }

    public class Keywords : StoredObjects<Keyword>
    {
        public Keywords(ObjectStore store) : base(store) { }

        public Keyword FindOrCreate(string word)
        {
            Keyword keyword = this.FirstOrDefault(k => k.Word == word);
            if (keyword == null)
            {
                keyword = new Keyword();
                keyword.Word = word;
                Add(keyword);
            }
            return keyword;
        }
    }

    public class SeriesInfo : StoredObject
    {
        public string Title { get; set; }
    }

    public class SeriesInfos : StoredObjects<SeriesInfo>
    {
        public SeriesInfos(ObjectStore store) : base(store) { }

        public SeriesInfo FindOrCreateSeriesInfo(string title, bool create)
        {
            SeriesInfo series = this.FirstOrDefault(s => s.Title == title);
            if (series == null && create)
            {
                series = new SeriesInfo();
                series.Title = title;
                Add(series);
            }
            return series;
        }
    }

    public class GuideImage : StoredObject
    {
        public string ImageUrl { get; set; }
    }

    public class GuideImages : StoredObjects<GuideImage>
    {
        public GuideImages(ObjectStore store) : base(store) { }
    }

    public class Program : StoredObject
    {
        public Program() { Keywords = new List<Keyword>(); }

        public string Title { get; set; }
        public string Description { get; set; }
        public string EpisodeTitle { get; set; }
        public string Actors { get; set; }
        public string Directors { get; set; }
        public string GuestActors { get; set; }
        public string Producers { get; set; }
        public string Writers { get; set; }
        public string Hosts { get; set; }
        public string Language { get; set; }
        public List<Keyword> Keywords { get; private set; }
        public GuideImage GuideImage { get; set; }
        public int Year { get; set; }
        public int EpisodeNumber { get; set; }
        public int SeasonNumber { get; set; }
        public int HalfStars { get; set; }
        public SeriesInfo Series { get; set; }
        public bool IsSeries { get; set; }
        public DateTime OriginalAirdate { get; set; }
        public bool IsAction { get; set; }
        public bool HasAdult { get; set; }
        public bool IsComedy { get; set; }
        public bool IsDocumentary { get; set; }
        public bool IsDrama { get; set; }
        public bool IsEducational { get; set; }
        public bool IsHorror { get; set; }
        public bool IsKids { get; set; }
        public bool IsMovie { get; set; }
        public bool IsMusic { get; set; }
        public bool IsNews { get; set; }
        public bool IsReality { get; set; }
        public bool IsRomance { get; set; }
        public bool IsSerial { get; set; }
        public bool IsScienceFiction { get; set; }
        public bool IsSoap { get; set; }
        public bool IsSpecial { get; set; }
        public bool IsSports { get; set; }
        public bool IsThriller { get; set; }

        public ActorRoles ActorRoles { get { return new ActorRoles(Store, r => r.Program == this); } }
        public DirectorRoles DirectorRoles { get { return new DirectorRoles(Store, r => r.Program == this); } }
        public GuestActorRoles GuestActorRoles { get { return new GuestActorRoles(Store, r => r.Program == this); } }
        public ProducerRoles ProducerRoles { get { return new ProducerRoles(Store, r => r.Program == this); } }
        public WriterRoles WriterRoles { get { return new WriterRoles(Store, r => r.Program == this); } }
        public ScheduleEntries ScheduleEntries { get { return new ScheduleEntries(Store, e => e.Program == this); } }
        public StoredObjects<ProgramContent> ProgramContents { get { return new StoredObjects<ProgramContent>(Store, c => c.Program == this); } }
    }

    public class Programs : StoredObjects<Program>
    {
        public Programs(ObjectStore store) : base(store) { }

        /// <summary>Programs whose title, episode title or description holds the text, ignoring case.</summary>
        public IEnumerable<Program> WithSearchableFieldsContaining(string text)
        {
            return this.Where(p => new[] { p.Title, p.EpisodeTitle, p.Description }.Any(f => f != null && f.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
        }
    }
    #endregion

    #region People
    public class Person : StoredObject
    {
        public string Name { get; set; }
        public ActorRoles ActorRoles { get { return new ActorRoles(Store, r => r.Person == this); } }
        public DirectorRoles DirectorRoles { get { return new DirectorRoles(Store, r => r.Person == this); } }
        public GuestActorRoles GuestActorRoles { get { return new GuestActorRoles(Store, r => r.Person == this); } }
        public ProducerRoles ProducerRoles { get { return new ProducerRoles(Store, r => r.Person == this); } }
        public WriterRoles WriterRoles { get { return new WriterRoles(Store, r => r.Person == this); } }
        public HostRoles HostRoles { get { return new HostRoles(Store, r => r.Person == this); } }
    }

    public class People : StoredObjects<Person>
    {
        public People(ObjectStore store) : base(store) { }

        public Person FindOrCreate(string name)
        {
            Person person = this.FirstOrDefault(p => p.Name == name);
            if (person == null)
            {
                person = new Person();
                person.Name = name;
                Add(person);
            }
            return person;
        }
    }

    public class Role : StoredObject
    {
        public Person Person { get; set; }
        public Program Program { get; set; }
    }

    public class CharacterRole : Role
    {
        public string Character { get; set; }
    }

    public class ActorRole : CharacterRole { }
    public class GuestActorRole : CharacterRole { }
    public class DirectorRole : Role { }
    public class ProducerRole : Role { }
    public class WriterRole : Role { }
    public class HostRole : Role { }

    public class ActorRoles : StoredObjects<ActorRole>
    {
        public ActorRoles(ObjectStore store) : base(store) { }
        public ActorRoles(ObjectStore store, Func<ActorRole, bool> filter) : base(store, filter) { }
    }

    public class GuestActorRoles : StoredObjects<GuestActorRole>
    {
        public GuestActorRoles(ObjectStore store) : base(store) { }
        public GuestActorRoles(ObjectStore store, Func<GuestActorRole, bool> filter) : base(store, filter) { }
    }

    public class DirectorRoles : StoredObjects<DirectorRole>
    {
        public DirectorRoles(ObjectStore store) : base(store) { }
        public DirectorRoles(ObjectStore store, Func<DirectorRole, bool> filter) : base(store, filter) { }
    }

    public class ProducerRoles : StoredObjects<ProducerRole>
    {
        public ProducerRoles(ObjectStore store) : base(store) { }
        public ProducerRoles(ObjectStore store, Func<ProducerRole, bool> filter) : base(store, filter) { }
    }

    public class WriterRoles : StoredObjects<WriterRole>
    {
        public WriterRoles(ObjectStore store) : base(store) { }
        public WriterRoles(ObjectStore store, Func<WriterRole, bool> filter) : base(store, filter) { }
    }

    public class HostRoles : StoredObjects<HostRole>
    {
        public HostRoles(ObjectStore store) : base(store) { }
        public HostRoles(ObjectStore store, Func<HostRole, bool> filter) : base(store, filter) { }
    }
    #endregion

    #region Keys
    public class TitleKey : StoredObjectKey
    {
        private string title_;
        public TitleKey(string title) { title_ = title; }
        public override bool Matches(object stored_object)
        {
            Program program = stored_object as Program;
            return program != null && Same(program.Title, title_);
        }
    }

    public class ProgramEndTimeKey : StoredObjectKey
    {
        private Program program_;
        public ProgramEndTimeKey(Program program) { program_ = program; }
        public override bool Matches(object stored_object)
        {
            ScheduleEntry entry = stored_object as ScheduleEntry;
            return entry != null && entry.Program == program_;
        }
    }

    public class ProgramPersonKey : StoredObjectKey
    {
        protected Program program_;
        protected Person person_;
        public ProgramPersonKey(Program program, Person person) { program_ = program; person_ = person; }
        public override bool Matches(object stored_object)
        {
            Role role = stored_object as Role;
            return role != null && role.Program == program_ && role.Person == person_;
        }
    }

    public class ProgramPersonCharacterKey : ProgramPersonKey
    {
        private string character_;
        public ProgramPersonCharacterKey(Program program, Person person, string character) : base(program, person) { character_ = character; }
        public override bool Matches(object stored_object)
        {
            CharacterRole role = stored_object as CharacterRole;
            return role != null && base.Matches(role) && Same(role.Character, character_);
        }
    }
    #endregion

    /// <summary>Stands in for the desktop search indexer: it only counts the notifications.</summary>
    public class WDSHelper : IDisposable
    {
        public static int NotificationCount { get; private set; }

        public void NotifyIndexerItemsChanged()
        {
            NotificationCount++;
        }

        public void Dispose() { }
    }
}
