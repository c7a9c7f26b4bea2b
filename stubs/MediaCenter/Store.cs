// Stand-in for the Media Center object store (Microsoft.MediaCenter.Store): stored objects live in
// memory, get their ids from the store when added, and are found again by id, by unique id or by
// seeking a key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.MediaCenter.Store
{
    public delegate void UpdateDelegate();

    public enum SeekType
    {
        Exact,
        Approximate,
    }

    public class ObjectStore
    {
        private List<StoredObject> objects_ = new List<StoredObject>();
        private long next_id_ = 1;

        public ObjectStore()
        {
            UIds = new UIds(this);
        }

        public UIds UIds { get; private set; }

        public object this[long id]
        {
            get
            {
                lock (objects_)
                {
                    StoredObject found = objects_.FirstOrDefault(o => o.Id == id);
                    if (found == null)
                        throw new KeyNotFoundException("no stored object " + id);
                    return found;
                }
            }
        }

        public void Add(StoredObject stored_object)
        {
            lock (objects_)
            {
                if (stored_object.Store == this)
                    return;
                stored_object.Id = next_id_++;
                stored_object.Store = this;
                objects_.Add(stored_object);
            }
        }

        /// <summary>Forgets every object, as a new guide database would.</summary>
        public void Clear()
        {
            lock (objects_)
                objects_.Clear();
        }

        public List<T> All<T>() where T : StoredObject
        {
            lock (objects_)
                return objects_.OfType<T>().ToList();
        }
    }

    public class StoredObject
    {
        public long Id { get; internal set; }
        public ObjectStore Store { get; internal set; }

        /// <summary>Commits the object's changes; in memory they are kept as they are made.</summary>
        public virtual void Update() { }

        public void Update(UpdateDelegate update)
        {
            update();
            Update();
        }

        /// <summary>The in-memory store locks nothing, so there is nothing to release.</summary>
        public void Unlock() { }
    }

    /// <summary>A key names the fields a stored object is sought by; null and "" count as equal.</summary>
    public abstract class StoredObjectKey
    {
        public abstract bool Matches(object stored_object);

        protected static bool Same(string left, string right)
        {
            return string.IsNullOrEmpty(left) ? string.IsNullOrEmpty(right) : left == right;
        }
    }

    /// <summary>The objects of one type in a store, or those of them a filter keeps.</summary>
    public class StoredObjects<T> : IEnumerable<T>, IDisposable where T : StoredObject
    {
        private Func<T, bool> filter_;

        public StoredObjects(ObjectStore store) : this(store, null) { }

        public StoredObjects(ObjectStore store, Func<T, bool> filter)
        {
            ObjectStore = store;
            filter_ = filter;
        }

        public ObjectStore ObjectStore { get; private set; }
        public bool Empty { get { return !this.Any(); } }

        public virtual void Add(T item)
        {
            ObjectStore.Add(item);
        }

        public StoredObjectsEnumerator<T> GetStoredObjectsEnumerator()
        {
            return new StoredObjectsEnumerator<T>(this.ToList());
        }

        public IEnumerator<T> GetEnumerator()
        {
            IEnumerable<T> all = ObjectStore.All<T>();
            return Sorted(filter_ == null ? all : all.Where(filter_)).GetEnumerator();
        }

        protected virtual IEnumerable<T> Sorted(IEnumerable<T> items)
        {
            return items;
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Dispose() { }
    }

    public class StoredObjectsEnumerator<T> : IEnumerator<T> where T : StoredObject
    {
        private List<T> items_;
        private int position_ = -1;

        public StoredObjectsEnumerator(List<T> items) { items_ = items; }

        public T Current { get { return position_ >= 0 && position_ < items_.Count ? items_[position_] : null; } }
        object IEnumerator.Current { get { return Current; } }

        /// <summary>Moves to the first object whose key fields equal the key's.</summary>
        public bool Seek(StoredObjectKey key, SeekType seek_type)
        {
            position_ = items_.FindIndex(item => key.Matches(item));
            return position_ >= 0;
        }

        public bool MoveNext() { return ++position_ < items_.Count; }
        public void Reset() { position_ = -1; }
        public void Dispose() { }
    }

    public class UId : StoredObject
    {
        public string Key { get; internal set; }
        public StoredObject Target { get; set; }
    }

    public class UIds : StoredObjects<UId>
    {
        public UIds(ObjectStore store) : base(store) { }

        public UId FindOrCreate(string key)
        {
            lock (this)
            {
                UId uid = this.FirstOrDefault(u => u.Key == key);
                if (uid == null)
                {
                    uid = new UId();
                    uid.Key = key;
                    Add(uid);
                }
                return uid;
            }
        }
    }
}
