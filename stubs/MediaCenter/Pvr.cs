// Stand-in for the Media Center recorder (Microsoft.MediaCenter.Pvr): the default object store,
// the recorder's settings read from an in-memory registry that the host fills, and recording
// requests scheduled into the guide's schedule entries.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Store;

namespace Microsoft.MediaCenter.Pvr
{
    public enum KeepLength
    {
        Unknown,
        UntilSpaceNeeded,
        UntilWatched,
        Forever,
        UntilEpisodeCount,
    }

    [Flags]
    public enum RunType
    {
        None = 0,
        FirstRunOnly = 1,
        Any = 3,
    }

    public enum RecordingState
    {
        None,
        Scheduled,
        Recording,
        PartiallyRecorded,
        Recorded,
        Cancelled,
        Deleted,
    }

    public static class Util
    {
        /// <summary>
        /// Starts empty and lives only in memory, unlike the host's default store, which is the
        /// guide database.
        /// </summary>
        private static ObjectStore default_store_ = new ObjectStore();

        public static ObjectStore DefaultObjectStore { get { return default_store_; } }
    }

    public class Setting<T>
    {
        public Setting(T value) { Value = value; }
        public T Value { get; private set; }
    }

    /// <summary>Reads a key of the registry path it was made for; the host fills Registry.</summary>
    public class Settings
    {
        public static readonly Dictionary<string, Dictionary<string, object>> Registry = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

        private string path_;

        public Settings(string path) { path_ = path; }

        public Setting<T?> Value<T>(string key) where T : struct
        {
            object value = Read(key);
            return new Setting<T?>(value == null ? (T?)null : (T)Convert.ChangeType(value, typeof(T)));
        }

        public Setting<T?> Value<T>(string key, T default_value) where T : struct
        {
            object value = Read(key);
            return new Setting<T?>(value == null ? default_value : (T)Convert.ChangeType(value, typeof(T)));
        }

        public Setting<string> String(string key)
        {
            object value = Read(key);
            return new Setting<string>(value == null ? null : value.ToString());
        }

        private object Read(string key)
        {
            lock (Registry)
            {
                Dictionary<string, object> values;
                object value;
                if (Registry.TryGetValue(path_, out values) && values.TryGetValue(key, out value))
                    return value;
                return null;
            }
        }
    }

    /// <summary>
    /// What the recorder is asked to record, with its options. Update() schedules it again into the
    /// schedule entries it matches; Cancel() ends it.
    /// </summary>
    public class Request : StoredObject
    {
        public bool Complete { get; set; }
        public bool IsRecurring { get; set; }
        public Channel Channel { get; set; }
        public TimeSpan PrePaddingRequested { get; set; }
        public TimeSpan PostPaddingRequested { get; set; }
        public KeepLength KeepLength { get; set; }
        public bool AnyChannel { get; set; }
        public bool AnyTime { get; set; }
        public bool AnyLanguage { get; set; }
        public RunType RunType { get; set; }

        public List<Recording> Recordings { get { return Store.All<Recording>().Where(r => r.Request == this).ToList(); } }

        protected virtual bool Matches(ScheduleEntry entry) { return false; }

        public override void Update()
        {
            Unschedule();
            if (Complete)
                return;
            foreach (ScheduleEntry entry in Store.All<ScheduleEntry>().Where(e => e.Service != null && e.Program != null && Matches(e)))
            {
                if (entry.ProgramContent == null)
                {
                    entry.ProgramContent = new ProgramContent();
                    entry.ProgramContent.Program = entry.Program;
                    Store.Add(entry.ProgramContent);
                }
                RequestedProgram requested = new RequestedProgram();
                requested.Request = this;
                requested.WillRecord = true;
                Store.Add(requested);
                Recording recording = new Recording();
                recording.Request = this;
                recording.RequestedProgram = requested;
                recording.ScheduleEntry = entry;
                recording.State = RecordingState.Scheduled;
                Store.Add(recording);
                entry.ProgramContent.RequestedPrograms.Add(requested);
                entry.ProgramContent.Recordings.Add(recording);
            }
        }

        public void Cancel()
        {
            Complete = true;
            Update();
        }

        private void Unschedule()
        {
            foreach (ProgramContent content in Store.All<ProgramContent>())
            {
                content.RequestedPrograms.RemoveAll(r => r.Request == this);
                content.Recordings.RemoveAll(r => r.Request == this && r.State == RecordingState.Scheduled);
            }
            foreach (Recording recording in Recordings.Where(r => r.State == RecordingState.Scheduled))
                recording.State = RecordingState.Cancelled;
        }
    }

    public class OneTimeRequest : Request
    {
        public ScheduleEntry ScheduleEntry { get; set; }
        protected override bool Matches(ScheduleEntry entry) { return entry == ScheduleEntry; }
    }

    /// <summary>Records every showing of a series on its channel, or on any channel.</summary>
    public class SeriesRequest : Request
    {
        public SeriesInfo Series { get; set; }
        public ScheduleEntry ScheduleEntry { get; set; }
        protected override bool Matches(ScheduleEntry entry)
        {
            return Series != null && entry.Program.Series == Series && (AnyChannel || entry.Service == Channel.Service);
        }
    }

    /// <summary>Records a channel from a start time for a duration: the entries overlapping that time.</summary>
    public class ManualRequest : Request
    {
        public string Title { get; set; }
        public DateTime StartTime { get; set; }
        public TimeSpan Duration { get; set; }
        protected override bool Matches(ScheduleEntry entry)
        {
            return entry.Service == Channel.Service && entry.StartTime < StartTime + Duration && entry.EndTime > StartTime;
        }
    }

    public class RequestedProgram : StoredObject
    {
        public Request Request { get; set; }
        public bool WillRecord { get; set; }
    }

    public class Recording : StoredObject
    {
        public Recording() { Tags = new List<string>(); }
        public Request Request { get; set; }
        public RequestedProgram RequestedProgram { get; set; }
        public ScheduleEntry ScheduleEntry { get; set; }
        public RecordingState State { get; set; }
        public List<string> Tags { get; private set; }

        /// <summary>Drops this one showing; the request goes on.</summary>
        public void Cancel()
        {
            State = RecordingState.Cancelled;
            RequestedProgram.WillRecord = false;
        }
    }

    /// <summary>Makes the requests; each is scheduled when it is updated.</summary>
    public class Recorder
    {
        private ObjectStore store_;

        public Recorder(ObjectStore store) { store_ = store; }

        public List<Request> Requests { get { return store_.All<Request>().Where(r => !r.Complete).ToList(); } }
        public List<Recording> Recordings { get { return store_.All<Recording>().Where(r => r.State != RecordingState.Cancelled).ToList(); } }

        public OneTimeRequest CreateOneTimeRequest(ScheduleEntry entry, Channel channel)
        {
            OneTimeRequest request = new OneTimeRequest();
            request.ScheduleEntry = entry;
            return Schedule(request, channel);
        }

        public SeriesRequest CreateSeriesRequest(ScheduleEntry entry, Channel channel)
        {
            SeriesRequest request = new SeriesRequest();
            request.ScheduleEntry = entry;
            request.Series = entry.Program.Series;
            request.IsRecurring = true;
            return Schedule(request, channel);
        }

        public ManualRequest CreateManualRequest(DateTime start, TimeSpan duration, Channel channel, string title)
        {
            ManualRequest request = new ManualRequest();
            request.StartTime = start;
            request.Duration = duration;
            request.Title = title;
            return Schedule(request, channel);
        }

        private T Schedule<T>(T request, Channel channel) where T : Request
        {
            request.Channel = channel;
            store_.Add(request);
            return request;
        }
    }

    public class Recordings : List<Recording>
    {
        public IEnumerable<Recording> HavingNoTags()
        {
            return this.Where(r => r.Tags.Count == 0).ToList();
        }
    }

    /// <summary>The recorder's view of one showing: its recordings and the requests that want it.</summary>
    public class ProgramContent : StoredObject
    {
        public ProgramContent()
        {
            Recordings = new Recordings();
            RequestedPrograms = new List<RequestedProgram>();
        }

        public Program Program { get; set; }
        public Recordings Recordings { get; private set; }
        public List<RequestedProgram> RequestedPrograms { get; private set; }
    }
}
