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

    public class Request : StoredObject
    {
        public bool Complete { get; set; }
        public bool IsRecurring { get; set; }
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
        public RecordingState State { get; set; }
        public List<string> Tags { get; private set; }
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
