// Stand-in for the Media Center host (Microsoft.MediaCenter, .Hosting): what the shell hands an
// add-in, kept as plain objects. Dialogs, page navigation and playback are recorded and reported
// to listeners instead of being shown.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.MediaCenter.UI;

namespace Microsoft.MediaCenter
{
    [Flags]
    public enum DialogButtons
    {
        Ok = 1,
        Cancel = 2,
        Yes = 4,
        No = 8,
    }

    public enum DialogResult
    {
        None = 0,
        Cancel = 2,
        Ok = 1,
        Yes = 4,
        No = 8,
        Timeout = 3,
    }

    public enum MediaType
    {
        Unknown,
        Video,
        Audio,
        Dvd,
    }

    public enum PlayState
    {
        Undefined,
        Stopped,
        Paused,
        Playing,
        Finished,
        Buffering,
    }

    public class DialogRecord
    {
        public string Caption;
        public string Text;
        public List<string> Buttons = new List<string>();
        public int Answer;
    }

    public class MediaTransport
    {
        private float play_rate_;

        public PlayState PlayState { get; set; }

        /// <summary>0 stops, 1 pauses, 2 plays, as the host's transport does.</summary>
        public float PlayRate
        {
            get { return play_rate_; }
            set
            {
                play_rate_ = value;
                PlayState = value == 0 ? PlayState.Stopped : value == 1 ? PlayState.Paused : PlayState.Playing;
            }
        }
    }

    public class MediaExperience
    {
        public MediaExperience()
        {
            MediaMetadata = new Dictionary<string, object>();
            Transport = new MediaTransport();
        }

        public IDictionary<string, object> MediaMetadata { get; private set; }
        public MediaTransport Transport { get; private set; }
        public bool IsFullScreen { get; private set; }

        /// <summary>
        /// Only sets the flag; unlike the shell, nothing switches to the full-screen player.
        /// </summary>
        public void GoToFullScreen()
        {
            IsFullScreen = true;
        }
    }

    public class MediaCenterEnvironment
    {
        private Queue<int> answers_ = new Queue<int>();

        public MediaCenterEnvironment()
        {
            Capabilities = new Dictionary<string, object>();
            Capabilities["console"] = true;
            Dialogs = new List<DialogRecord>();
            PlayedMedia = new List<object>();
        }

        public Dictionary<string, object> Capabilities { get; private set; }
        public MediaExperience MediaExperience { get; private set; }
        public List<DialogRecord> Dialogs { get; private set; }
        public List<object> PlayedMedia { get; private set; }

        /// <summary>Called with each dialog as it is shown, and with each url played.</summary>
        public Action<DialogRecord> DialogShown;
        public Action<object> MediaPlayed;

        /// <summary>The button the user will pick in the next dialog that offers a choice.</summary>
        public void AnswerNextDialog(int button)
        {
            answers_.Enqueue(button);
        }

        /// <summary>
        /// Unlike the host, which shows the dialog and returns the user's pick, or Timeout once the
        /// timeout runs out, this ignores timeout and isModal and waits for nothing: the answer is
        /// the next one queued by AnswerNextDialog, else Ok.
        /// </summary>
        public DialogResult Dialog(string text, string caption, DialogButtons buttons, int timeout, bool isModal)
        {
            DialogRecord record = Record(text, caption);
            record.Buttons.Add(buttons.ToString());
            record.Answer = answers_.Count > 0 ? answers_.Dequeue() : (int)DialogResult.Ok;
            return Shown(record);
        }

        /// <summary>Custom buttons answer 100, 101, ... in list order; an unanswered dialog times out.</summary>
        public DialogResult Dialog(string text, string caption, IEnumerable buttons, int timeout, bool isModal, string imagePath)
        {
            // The timeout, isModal and imagePath arguments are ignored, and with no queued answer
            // this returns Timeout at once rather than waiting for a pick.
            DialogRecord record = Record(text, caption);
            foreach (object button in buttons)
                record.Buttons.Add(button.ToString());
            record.Answer = answers_.Count > 0 ? answers_.Dequeue() : (int)DialogResult.Timeout;
            return Shown(record);
        }

        /// <summary>
        /// mediaType and addToQueue are ignored: every call sets the media playing at once instead
        /// of adding it to a queue, and nothing is actually played.
        /// </summary>
        public bool PlayMedia(MediaType mediaType, object media, bool addToQueue)
        {
            if (media == null)
                return false;
            PlayedMedia.Add(media);
            if (MediaExperience == null)
                MediaExperience = new MediaExperience();
            MediaExperience.MediaMetadata["Uri"] = media.ToString();
            MediaExperience.Transport.PlayRate = 2;
            if (MediaPlayed != null)
                MediaPlayed(media);
            return true;
        }

        private DialogRecord Record(string text, string caption)
        {
            DialogRecord record = new DialogRecord();
            record.Text = text;
            record.Caption = caption;
            Dialogs.Add(record);
            return record;
        }

        private DialogResult Shown(DialogRecord record)
        {
            if (DialogShown != null)
                DialogShown(record);
            return (DialogResult)record.Answer;
        }
    }
}

namespace Microsoft.MediaCenter.Hosting
{
    public interface IAddInModule
    {
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    public class ApplicationContext
    {
        public bool SingleInstance { get; set; }
    }

    public class AddInHost
    {
        public AddInHost()
        {
            MediaCenterEnvironment = new MediaCenterEnvironment();
            ApplicationContext = new ApplicationContext();
            Current = this;
        }

        public static AddInHost Current { get; private set; }
        public MediaCenterEnvironment MediaCenterEnvironment { get; private set; }
        public ApplicationContext ApplicationContext { get; private set; }
    }

    public class PageRecord
    {
        public string Uri;
        public IDictionary<string, object> Properties;
    }

    /// <summary>Keeps the page history; a page address must name an embedded resource.</summary>
    public class HistoryOrientedPageSession
    {
        private static List<HistoryOrientedPageSession> sessions_ = new List<HistoryOrientedPageSession>();

        public HistoryOrientedPageSession()
        {
            Pages = new List<PageRecord>();
            lock (sessions_)
                sessions_.Add(this);
        }

        /// <summary>The sessions the add-ins have made, newest last, as the shell would see them.</summary>
        public static HistoryOrientedPageSession Latest { get { lock (sessions_) return sessions_.Count > 0 ? sessions_[sessions_.Count - 1] : null; } }
        public static Action<PageRecord> PageChanged;

        public List<PageRecord> Pages { get; private set; }
        public PageRecord CurrentPage { get { return Pages.Count > 0 ? Pages[Pages.Count - 1] : null; } }

        public void GoToPage(string uri, IDictionary<string, object> properties)
        {
            // Only checks that the resource exists, then closes it; unlike the host, the page's
            // markup is neither loaded nor drawn.
            ResourceAddress.Open(uri).Dispose();
            PageRecord page = new PageRecord();
            page.Uri = uri;
            page.Properties = properties;
            Pages.Add(page);
            if (PageChanged != null)
                PageChanged(page);
        }

        public void BackPage()
        {
            if (Pages.Count > 0)
                Pages.RemoveAt(Pages.Count - 1);
            if (PageChanged != null && CurrentPage != null)
                PageChanged(CurrentPage);
        }
    }
}
