// Stand-in for the Media Center host's UI framework (Microsoft.MediaCenter.UI): plain model
// objects kept in memory. It renders nothing; property changes are reported to a listener.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Microsoft.MediaCenter.UI
{
    public interface IModelItemOwner
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class MarkupVisibleAttribute : Attribute
    {
    }

    public delegate void DeferredHandler(object args);
    public delegate void RequestSlowDataHandler(VirtualList list, int index);

    public class ModelItem : IModelItemOwner
    {
        private string description_;
        private Hashtable data_ = new Hashtable();

        /// <summary>The host's way of watching models: called with the model and the property name.</summary>
        public static Action<object, string> PropertyChangedListener;

        public ModelItem() { }
        public ModelItem(IModelItemOwner owner) { Owner = owner; }
        public ModelItem(IModelItemOwner owner, string description) { Owner = owner; description_ = description; }

        public IModelItemOwner Owner { get; private set; }
        public IDictionary Data { get { return data_; } }

        public string Description
        {
            get { return description_; }
            set { if (description_ != value) { description_ = value; FirePropertyChanged("Description"); } }
        }

        /// <summary>
        /// Unlike the host's ModelItem, which raises its PropertyChanged event, a change here goes
        /// only to the static PropertyChangedListener.
        /// </summary>
        protected void FirePropertyChanged(string property)
        {
            if (PropertyChangedListener != null)
                PropertyChangedListener(this, property);
        }
    }

    public class Command : ModelItem
    {
        public Command(IModelItemOwner owner) : base(owner) { }

        public event EventHandler Invoked;

        public void Invoke()
        {
            if (Invoked != null)
                Invoked(this, EventArgs.Empty);
        }
    }

    public class Image
    {
        /// <summary>Fails as the host does when a resx address names no embedded resource.</summary>
        public Image(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentException("empty image address");
            if (uri.StartsWith("resx://", StringComparison.OrdinalIgnoreCase))
                ResourceAddress.Open(uri).Dispose();
            Source = uri;
        }

        public string Source { get; private set; }

        public override string ToString() { return Source; }
    }

    /// <summary>resx://Assembly/BaseName/Name names the embedded resource "BaseName.Name" of Assembly.</summary>
    public static class ResourceAddress
    {
        public static Stream Open(string uri)
        {
            string[] parts = uri.Substring("resx://".Length).Split('/');
            if (parts.Length != 3)
                throw new ArgumentException("bad resource address " + uri);
            Assembly assembly = null;
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
                if (loaded.GetName().Name == parts[0])
                    assembly = loaded;
            if (assembly == null)
                assembly = Assembly.Load(parts[0]);
            Stream stream = assembly.GetManifestResourceStream(parts[1] + "." + parts[2]);
            if (stream == null)
                throw new FileNotFoundException("resource not found: " + uri);
            return stream;
        }
    }

    public class ArrayListDataSet : ArrayList
    {
        public ArrayListDataSet(IModelItemOwner owner) { }
    }

    public class VirtualList : ArrayList
    {
        /// <summary>
        /// The owner and count handler are ignored, and nothing in this class calls
        /// RequestSlowDataHandler, unlike the host's VirtualList, which asks the handlers for the
        /// item count and for slow data.
        /// </summary>
        public VirtualList(IModelItemOwner owner, Delegate count_handler) { }

        public bool EnableSlowDataRequests { get; set; }
        public RequestSlowDataHandler RequestSlowDataHandler { get; set; }
    }

    public class Choice : ModelItem
    {
        private IList options_;
        private int chosen_index_;

        public Choice(IModelItemOwner owner, string description, IList options) : base(owner, description)
        {
            options_ = options;
            chosen_index_ = options != null && options.Count > 0 ? 0 : -1;
        }

        public event EventHandler ChosenChanged;

        public IList Options { get { return options_; } }

        public object Chosen
        {
            get { return chosen_index_ >= 0 ? options_[chosen_index_] : null; }
        }

        public int ChosenIndex
        {
            get { return chosen_index_; }
            set
            {
                if (value < 0 || value >= options_.Count)
                    throw new ArgumentOutOfRangeException("value");
                if (chosen_index_ != value)
                {
                    chosen_index_ = value;
                    FirePropertyChanged("Chosen");
                    if (ChosenChanged != null)
                        ChosenChanged(this, EventArgs.Empty);
                }
            }
        }
    }

    public static class Application
    {
        /// <summary>Runs the work, then its completion, at once on the calling thread.</summary>
        public static void DeferredInvokeOnWorkerThread(DeferredHandler work, DeferredHandler complete, object args)
        {
            // In the host the work runs on a worker thread and the completion later on the UI
            // thread; here both have finished before this returns.
            work(args);
            if (complete != null)
                complete(args);
        }

        public static void DeferredInvoke(DeferredHandler work)
        {
            // Runs the work at once with null arguments, unlike the host, which queues it to run
            // later on the UI thread.
            work(null);
        }
    }
}

namespace Microsoft.MediaCenter.UI.Template
{
    public static class MarkupVisibility
    {
        public static bool IsUnrestricted { get; private set; }

        public static void AllowUnrestrictedAccess()
        {
            IsUnrestricted = true;
        }
    }
}

namespace Microsoft.MediaCenter.Extensibility
{
    /// <summary>The add-ins import this namespace; nothing in it is called.</summary>
    internal static class ExtensibilityNamespace
    {
    }
}
