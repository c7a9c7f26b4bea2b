/*
 * Builds and drives a Media Center gallery for one server container. CreateGalleryPage wires the
 * page events and starts PopulateGallery on a worker thread, which pages through the container's
 * children and hands each batch back to the UI thread to become ThumbnailCommands. Selecting a
 * container thumbnail opens a new gallery for it; selecting an item opens a details page whose
 * Play and Delete commands run through Play/PlayMedia and Delete. Subclasses supply item size,
 * thumbnails, descriptions, details and the filter choice. These paths share the current gallery
 * page and an abort flag set when the user leaves the page, and gallery changes are serialized
 * with lock(this).
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Collections;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Hosting;
using System.Web;


namespace DVBLinkFrontend
{
    abstract class BaseItemsExperience<MediaItem> : IMediaExperience
    {
        private static readonly string DEFAULT_DIRECTORY_IMAGE = "resx://DVBLinkFrontend/DVBLinkFrontend.Resources/media_folder";
        private static readonly string PLAY_BUTTON_IMAGE = "resx://DVBLinkFrontend/DVBLinkFrontend.Resources/play";
        private static readonly string DELETE_BUTTON_IMAGE = "resx://DVBLinkFrontend/DVBLinkFrontend.Resources/delete";
        private static readonly string DURATION_FORMAT = "{0} {1}";
        /// <summary>
        /// Page size for PopulateGallery: a container with 120 children is fetched in three
        /// requests starting at 0, 50 and 100.
        /// </summary>
        private static readonly int REQUESTED_COUNT = 50;
        /// <summary>
        /// How long StopPlaying blocks its thread after setting the play rate to 0, before a new
        /// video is started or an item deleted.
        /// </summary>
        private static readonly int WAIT_AFTER_STOP_TIMEOUT_MS = 1500;

        /// <summary>
        /// The one gallery page this instance fills and updates; CreateGalleryPage replaces it, so
        /// later events and background batches all target the most recently created page.
        /// </summary>
        private GalleryPage gallery_page_;
        /// <summary>
        /// Set by OnBackPage and reset by CreateGalleryPage; PopulateGallery checks it before each
        /// page request and AddObjectsToGallery before posting results, so leaving the gallery
        /// stops further loading.
        /// </summary>
        private bool abort_operation_ = false;

        /// <summary>
        /// Hooks for subclasses. CreateItemThumbnail must store the item under
        /// Constants.ITEM_PROPERTY in the thumbnail's Data, because the selection, description and
        /// delete handlers read it back from there. The filter choice's options must be Filter
        /// objects whose ID is a GalleryItemType value.
        /// </summary>
        protected abstract GalleryItemType ItemSize { get; }
        protected abstract void ShowItemDescription(GalleryPage gallery_page, MediaItem media_item);
        protected abstract void ShowItemDetails(DetailsPage details_page, MediaItem media_item);
        protected abstract ThumbnailCommand CreateItemThumbnail(IModelItemOwner owner, MediaItem media_item);
        protected abstract Choice CreateGalleryChoice(IModelItemOwner owner);

        public GalleryPage CreateGalleryPage(string  object_id, string page_title)
        {
            // Cleared first so an abort from a previously left gallery does not stop this one from
            // loading.
            abort_operation_ = false;
            gallery_page_ = new GalleryPage(page_title.ToLower());
            gallery_page_.ItemSize = ItemSize;
            gallery_page_.ThumbnailPlaying += new EventHandler(OnPlay);
            gallery_page_.ThumbnailFocused += new EventHandler(OnShowDescription);
            gallery_page_.BackPage += new EventHandler(OnBackPage);
            //use virtual list
            VirtualList list = new VirtualList(gallery_page_, null);
            list.EnableSlowDataRequests = true;
            list.RequestSlowDataHandler = CompleteGalleryItem;
            gallery_page_.Content = list;
            // CreateGalleryFilters attaches the ActiveFilterChanged handler before this
            // assignment, so a setter that raises the event right away (as FilteredContentPage's
            // does) already reaches FilterContent.
            gallery_page_.Filters = CreateGalleryFilters(gallery_page_);
            // Shows the busy indicator until PopulateGallery has queued its first batch.
            gallery_page_.IsApplicationBusy = true;
            //popilate gallery
            Microsoft.MediaCenter.UI.Application.DeferredInvokeOnWorkerThread(new DeferredHandler(PopulateGallery), delegate(object o) { }, object_id);
            return gallery_page_;
        }

        /// <summary>
        /// Asks the server for the container object itself rather than its children and returns the
        /// TotalCount of the first container in the reply; any failure, including a reply with no
        /// containers, yields Container.OBJECT_COUNT_UNKNOWN.
        /// </summary>
        protected int GetItemTotalCount(string container_id)
        {
            int total_count = Container.OBJECT_COUNT_UNKNOWN;
            try
            {
                ObjectRequester request = new ObjectRequester(container_id, MediaLibrary.Current.GetServerAddress());
                // false so the reply describes container_id itself, not the objects inside it.
                request.IsChildrenRequest = false;
                Object<MediaItem> parent = MediaLibrary.Current.GetObject<MediaItem>(DVBLink.Common.Utils.XmlSerialize<ObjectRequester>(request));
                total_count = parent.Containers.First<Container>().TotalCount;
            }
            catch
            {
                total_count = Container.OBJECT_COUNT_UNKNOWN;
            }
            return total_count;
        }

        /// <summary>
        /// Same single-object request as GetItemTotalCount, but returns the first item of the
        /// reply, or default(MediaItem) when the request fails or holds no items.
        /// </summary>
        protected MediaItem GetItemInfo(string object_id)
        {
            MediaItem item_info = default(MediaItem);
            try
            {
                ObjectRequester request = new ObjectRequester(object_id, MediaLibrary.Current.GetServerAddress());
                request.IsChildrenRequest = false;
                Object<MediaItem> parent = MediaLibrary.Current.GetObject<MediaItem>(DVBLink.Common.Utils.XmlSerialize<ObjectRequester>(request));
                item_info = parent.Items.First<MediaItem>();
            }
            catch
            {
                item_info = default(MediaItem);
            }
            return item_info;
        }

        /// <summary>
        /// Runs on a worker thread. With a known positive total it requests REQUESTED_COUNT objects
        /// per call from offset 0 upward; otherwise (unknown or zero count) it sends one request
        /// with no paging set. Each fetch blocks this thread, while adding to the list happens on
        /// the UI thread.
        /// </summary>
        private void PopulateGallery(object obj)
        {
            string object_id = obj as string;
            int total = GetItemTotalCount(object_id);
            ObjectRequester request = new ObjectRequester(object_id, MediaLibrary.Current.GetServerAddress());
            if (total > 0)
            {
                request.RequestedCount = REQUESTED_COUNT;
                for (int start_position = 0; start_position < total; start_position += REQUESTED_COUNT)
                {
                    if (abort_operation_) return;
                    request.StartPosition = start_position;
                    AddObjectsToGallery(request);//populate gallery synchronous
                    // Repeated on every page but only the first assignment changes anything, so
                    // the progress indicator disappears as soon as one batch is queued.
                    gallery_page_.IsApplicationBusy = false;//hide progress bar right after first page
                }
            }
            else
            {
                AddObjectsToGallery(request);
                gallery_page_.IsApplicationBusy = false;//hide progress bar
            }
        }

        /// <summary>
        /// Gets the subclass's filter choice and, on every change of the active filter, reads the
        /// chosen Filter's ID and passes it to FilterContent as the new item size.
        /// </summary>
        private Choice CreateGalleryFilters(IModelItemOwner owner)
        {
            Choice filters = CreateGalleryChoice(owner);
            gallery_page_.ActiveFilterChanged += delegate(object sender, EventArgs e)
            {
                GalleryPage page = sender as GalleryPage;
                Filter filter = page.Filters.Chosen as Filter;
                FilterContent(page, filter.ID);
            };
            return filters;
        }

        /// <summary>
        /// Changes ItemSize while the list is empty and then re-adds the same objects, so every
        /// entry is added again under the new size; lock(this) keeps a background batch from being
        /// appended in between.
        /// </summary>
        private void FilterContent(GalleryPage gallery_page, int id)
        {
            lock (this)
            {
                List<object> migrated_content = new List<object>();
                foreach (object item in gallery_page.Content)
                {
                    migrated_content.Add(item);
                }
                gallery_page.Content.Clear();
                gallery_page.ItemSize = (GalleryItemType)id;
                foreach (object item in migrated_content)
                {
                    gallery_page.Content.Add(item);
                }
            }
        }

        /// <summary>
        /// Fetches one batch synchronously on the calling worker thread, then posts it to the UI
        /// thread, where the other PopulateGallery overload turns containers and items into
        /// thumbnails under lock(this). If the user has already left the page, the fetched batch is
        /// dropped.
        /// </summary>
        private void AddObjectsToGallery(ObjectRequester request)
        {
            Object<MediaItem> next_object = MediaLibrary.Current.GetObject<MediaItem>(DVBLink.Common.Utils.XmlSerialize<ObjectRequester>(request));
            if (!abort_operation_)
            {
                Microsoft.MediaCenter.UI.Application.DeferredInvoke(delegate(object o)
                {
                    lock (this)
                    {
                        PopulateGallery(gallery_page_, gallery_page_.Content, next_object);
                    }
                });
            }
        }

        private void CompleteGalleryItem(VirtualList list, int index)
        {
            object item = list[index];
        }

        /// <summary>
        /// Appends all containers of the reply first, then all items, each as a ThumbnailCommand; a
        /// null reply or a null collection adds nothing.
        /// </summary>
        private bool PopulateGallery(IModelItemOwner owner, IList list, Object<MediaItem> media_item)
        {
            bool result = true; //true means keep populating
            if (media_item != null)
            {
                //add containers to gallery
                if (media_item.Containers != null)
                {
                    foreach (Container container_info in media_item.Containers)
                    {
                        list.Add(CreateContainer(owner, container_info));
                    }
                }
                //add items to gallery
                if (media_item.Items != null)
                {
                    foreach (MediaItem item_info in media_item.Items)
                    {
                        list.Add(CreateItem(owner, item_info));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the container's logotype as the image with the folder image as fallback, and keeps
        /// the Container in Data so the selection handler and OnShowDescription can find it.
        /// Selecting it asks BaseContainersExperience for a matching experience and, if one exists,
        /// opens a new gallery for the container's ObjectID; otherwise selection does nothing.
        /// </summary>
        protected virtual ThumbnailCommand CreateContainer(IModelItemOwner owner, Container container_info)
        {
            ThumbnailCommand thumbnail = new ThumbnailCommand(owner, container_info.Logotype, DEFAULT_DIRECTORY_IMAGE);
            thumbnail.Data[Constants.CONTAINER_PROPERTY] = container_info;
            thumbnail.Description = container_info.Name;
            thumbnail.Invoked += delegate(object sender, EventArgs args)
            {
                ThumbnailCommand command = sender as ThumbnailCommand;
                Container container = command.Data[Constants.CONTAINER_PROPERTY] as Container;
                IMediaExperience experience = BaseContainersExperience.CreateMediaExperience(container);
                if (experience != null)
                {
                    MediaLibrary.Current.GoToGallery(experience.CreateGalleryPage(container.ObjectID, container.Name));
                }
            };
            return thumbnail;
        }

        /// <summary>
        /// Selecting an item thumbnail builds a details page from the item stored under
        /// ITEM_PROPERTY, with the thumbnail's owner as page owner, and navigates to it.
        /// </summary>
        private ThumbnailCommand CreateItem(IModelItemOwner owner, MediaItem item_info)
        {
            ThumbnailCommand thumbnail =  CreateItemThumbnail(owner, item_info);
            thumbnail.Invoked += delegate(object sender, EventArgs args)
            {
                ThumbnailCommand command = sender as ThumbnailCommand;
                MediaItem info = (MediaItem)command.Data[Constants.ITEM_PROPERTY];
                DetailsPage details = CreateDetailsPage(command.Owner, info);
                MediaLibrary.Current.GoToDetails(details);
            };
            return thumbnail;
        }

        /// <summary>
        /// Fills the gallery's description area. The media info line is the items label, a space
        /// and the count, so a TotalCount of 12 ends in "12"; an unreported count shows the "count
        /// unknown" text instead.
        /// </summary>
        private void ShowContainerDescription(Container container_info)
        {
            gallery_page_.ItemName = container_info.Name;
            gallery_page_.ItemDescription = container_info.Description;
            if (Container.OBJECT_COUNT_UNKNOWN != container_info.TotalCount)
            {
                gallery_page_.ItemMediaInfo = Localization.Instance.GetString(Localization.IDS_ITEMS_TEXT) + Constants.SPACE_DELIMITER + container_info.TotalCount;
            }
            else
            {
                gallery_page_.ItemMediaInfo = Localization.Instance.GetString(Localization.IDS_COUNT_UNKNOWN);
            }
        }

        /// <summary>
        /// The subclass fills the page content first, then the Play and Delete commands are added.
        /// </summary>
        public DetailsPage CreateDetailsPage(IModelItemOwner owner, MediaItem media_item)
        {
            DetailsPage details_page = new DetailsPage(owner, Localization.Instance.GetString(Localization.IDS_DETAIL_PAGE_TITLE).ToLower());
            ShowItemDetails(details_page, media_item);
            CreateDetailsCommands(details_page, media_item);
            return details_page;
        }

        /// <summary>
        /// Builds the details summary: the short description, then for each non-empty credit list
        /// (actors, directors, guests, producers, writers, in that order) a blank line, a localized
        /// header and the names joined by CreateCommaSeparatedString. Empty fields are skipped
        /// entirely, so a video with only a short description yields just that line.
        /// </summary>
        protected string CreateSummary(VideoInfo video_info)
        {
            string text = string.Empty;
            if(!string.IsNullOrEmpty(video_info.ShortDesc))
            {
                text += video_info.ShortDesc + Constants.NEWLINE_DELIMITER;
            }

            if (!string.IsNullOrEmpty(video_info.Actors))
            {
                text += Constants.NEWLINE_DELIMITER + Localization.Instance.GetString(Localization.IDS_ACTORS_HEADER) + Constants.NEWLINE_DELIMITER;
                text += CreateCommaSeparatedString(video_info.Actors) + Constants.NEWLINE_DELIMITER;
            }
            if (!string.IsNullOrEmpty(video_info.Directors))
            {
                text += Constants.NEWLINE_DELIMITER + Localization.Instance.GetString(Localization.IDS_DIRECTORS_HEADER) + Constants.NEWLINE_DELIMITER;
                text += CreateCommaSeparatedString(video_info.Directors) + Constants.NEWLINE_DELIMITER;
            }
            if (!string.IsNullOrEmpty(video_info.Guests))
            {
                text += Constants.NEWLINE_DELIMITER + Localization.Instance.GetString(Localization.IDS_GUESTS_HEADER) + Constants.NEWLINE_DELIMITER;
                text += CreateCommaSeparatedString(video_info.Guests) + Constants.NEWLINE_DELIMITER;
            }
            if (!string.IsNullOrEmpty(video_info.Producers))
            {
                text += Constants.NEWLINE_DELIMITER + Localization.Instance.GetString(Localization.IDS_PRODUCERS_HEADER) + Constants.NEWLINE_DELIMITER;
                text += CreateCommaSeparatedString(video_info.Producers) + Constants.NEWLINE_DELIMITER;
            }
            if (!string.IsNullOrEmpty(video_info.Writers))
            {
                text += Constants.NEWLINE_DELIMITER + Localization.Instance.GetString(Localization.IDS_WRITERS_HEADER) + Constants.NEWLINE_DELIMITER;
                text += CreateCommaSeparatedString(video_info.Writers) + Constants.NEWLINE_DELIMITER;
            }
            return text;
        }

        /// <summary>
        /// Converts Duration to whole minutes and never shows 0: 150 gives 2, and 30 gives 0, which
        /// is raised to 1. A separator follows the duration, then keywords if any; the final
        /// TrimEnd strips the separator's characters from the end, so a video with a duration and
        /// no keywords ends at the minute text.
        /// </summary>
        protected string CreateFooter(VideoInfo video_info)
        {
            string text = string.Empty;
            if (video_info.Duration > 0)
            {
                int duration = video_info.Duration / 60;
                duration = duration == 0 ? duration + 1 : duration;
                text = text + string.Format(DURATION_FORMAT, duration, Localization.Instance.GetString(Localization.IDS_MINUTE).ToLower());
                text = text + Constants.SPACE_DELIMITER + Constants.SLASH_DELIMITER + Constants.SPACE_DELIMITER;
            }
            if (!string.IsNullOrEmpty(video_info.Keywords))
            {
                text = text + CreateCommaSeparatedString(video_info.Keywords);
            }
            return text.TrimEnd(Constants.SLASH_DELIMITER.ToCharArray()[0], Constants.SPACE_DELIMITER.ToCharArray()[0]);
        }

        /// <summary>
        /// Reuses or creates the command list and clears it, then adds Play always and Delete only
        /// when the item reports CanBeDeleted; each command carries its DetailsActionType as Type
        /// for OnDetailsActionInvoked.
        /// </summary>
        protected virtual void CreateDetailsCommands(DetailsPage page, MediaItem item_info)
        {
            if (page.Commands == null)
            {
                page.Commands = new ArrayListDataSet(page);
            }
            page.Commands.Clear();
            CreateDetailsCommand(page, PLAY_BUTTON_IMAGE, (int)DetailsActionType.Play, item_info as Item);
            if ((item_info as Item).CanBeDeleted)
            {
                CreateDetailsCommand(page, DELETE_BUTTON_IMAGE, (int)DetailsActionType.Delete, item_info as Item);
            }
        }

        /// <summary>
        /// Splits on "/" and drops empty pieces, so "A/B//C" gives A, B and C. Each piece is
        /// followed by COMMA_DELIMITER and two SPACE_DELIMITERs, and the trailing run of those
        /// characters is trimmed, leaving separators only between names. Input made only of slashes
        /// returns an empty string.
        /// </summary>
        private string CreateCommaSeparatedString(string text)
        {
            string[] tokens = text.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length > 0)
            {
                string comma_separated = string.Empty;
                foreach (string token in tokens)
                {
                    comma_separated += token + Constants.COMMA_DELIMITER + Constants.SPACE_DELIMITER + Constants.SPACE_DELIMITER;
                }
                return comma_separated.TrimEnd(Constants.COMMA_DELIMITER.ToCharArray()[0], Constants.SPACE_DELIMITER.ToCharArray()[0]);
            }
            return string.Empty;
        }

        /// <summary>
        /// Passes the same image for both image arguments and stores the item under ITEM_PROPERTY
        /// so Play and Delete can read it back from the command.
        /// </summary>
        private void CreateDetailsCommand(DetailsPage page, string image, int type, Item item_info)
        {
            DetailsCommand command = new DetailsCommand(page, image, image);
            command.Type = type;
            command.Data[Constants.ITEM_PROPERTY] = item_info;
            command.Invoked += delegate(object sender, EventArgs e)
            {
                OnDetailsActionInvoked(sender as DetailsCommand);
            };
            page.Commands.Add(command);
        }

        /// <summary>
        /// Dispatches on the Type set by CreateDetailsCommand; any other value is ignored.
        /// </summary>
        private void OnDetailsActionInvoked(DetailsCommand command)
        {
            DetailsActionType type = (DetailsActionType)command.Type;
            switch (type)
            {
                case DetailsActionType.Play:
                    {
                        Play(command);
                    }
                    break;
                case DetailsActionType.Delete:
                    {
                        Delete(command);
                    }
                    break;
            }
        }

        /// <summary>
        /// Shared by the details Play command and the gallery's ThumbnailPlaying event. If the same
        /// URL is already loaded and paused, stopped or playing, it only returns to full screen and
        /// sets the play rate instead of reloading; otherwise it starts PlayMedia on a worker
        /// thread with the item's URL.
        /// </summary>
        private void Play(Command command)
        {
            Item item_info = command.Data[Constants.ITEM_PROPERTY] as Item;
            if (item_info != null)
            {
                if (IsMediaPlaying(item_info.Url) && MediaLibrary.Current.MediaExperience != null && MediaLibrary.Current.MediaExperience.Transport != null)
                {
                    if (PlayState.Paused == MediaLibrary.Current.MediaExperience.Transport.PlayState || PlayState.Stopped == MediaLibrary.Current.MediaExperience.Transport.PlayState || PlayState.Playing == MediaLibrary.Current.MediaExperience.Transport.PlayState)
                    {
                        MediaLibrary.Current.MediaExperience.GoToFullScreen();
                        MediaLibrary.Current.MediaExperience.Transport.PlayRate = 2;
                        return;
                    }
                }
                Microsoft.MediaCenter.UI.Application.DeferredInvokeOnWorkerThread(new DeferredHandler(PlayMedia), delegate(object o) { }, item_info.Url);
            }
        }

        /// <summary>
        /// Runs on a worker thread because StopPlaying may block for WAIT_AFTER_STOP_TIMEOUT_MS.
        /// The PlayMedia call itself is then posted to the UI thread, going full screen on success
        /// and showing an error box when Media Center refuses the URL.
        /// </summary>
        private void PlayMedia(object obj)
        {
            StopPlaying();
            Microsoft.MediaCenter.UI.Application.DeferredInvoke(delegate(object o)
            {
                lock (this)
                {
                    if (MediaLibrary.Current.MediaCenterEnvironment.PlayMedia(MediaType.Video, obj, false))
                    {
                        if (MediaLibrary.Current.MediaExperience != null)
                        {
                            MediaLibrary.Current.MediaExperience.GoToFullScreen();
                        }
                    }
                    else
                    {
                        MediaLibrary.Current.MessageBoxShow(Localization.Instance.GetString(Localization.IDS_PLAYER_NOT_STARTED_MSG), Localization.Instance.GetString(Localization.IDS_CAPTION_ERROR));
                    }
                }
            });
        }

        /// <summary>
        /// Asks for confirmation and proceeds only when the dialog returns YES_BUTTON_ID. Playback
        /// of this item is stopped before the server removal request. On success the matching
        /// thumbnail is taken out of the gallery and the details page is left with GoToBack; on
        /// failure an error box is shown and the gallery is unchanged.
        /// </summary>
        private void Delete(Command command)
        {
            if (Constants.YES_BUTTON_ID == MediaLibrary.Current.MessageBoxShow(Localization.Instance.GetString(Localization.IDS_DELETE_MEDIA_ITEM_MSG), Localization.Instance.GetString(Localization.IDS_CAPTION_WARNING), new object[] { Localization.Instance.GetString(Localization.IDS_YES_BUTTON), Localization.Instance.GetString(Localization.IDS_NO_BUTTON) }))
            {
                Item item_info = command.Data[Constants.ITEM_PROPERTY] as Item;
                if (item_info != null)
                {
                    if (IsMediaPlaying(item_info.Url))
                    {
                        StopPlaying();
                    }
                    if (MediaLibrary.Current.RemoveObject(DVBLink.Common.Utils.XmlSerialize<ObjectRemover>(new ObjectRemover(item_info.ObjectID))))
                    {
                        //find object in list and remove it
                        foreach (ThumbnailCommand tc in gallery_page_.Content)
                        {
                            Item item = tc.Data[Constants.ITEM_PROPERTY] as Item;
                            if (item != null && item.ObjectID == item_info.ObjectID)
                            {
                                // The break right after Remove ends the foreach before its
                                // enumerator moves on over the changed list; only the first
                                // thumbnail with this ObjectID is removed.
                                gallery_page_.Content.Remove(tc);
                                break;
                            }
                        }
                        MediaLibrary.Current.GoToBack();
                    }
                    else
                    {
                        MediaLibrary.Current.MessageBoxShow(Localization.Instance.GetString(Localization.IDS_MEDIA_ITEM_NOT_DELETED_MSG), Localization.Instance.GetString(Localization.IDS_CAPTION_ERROR));
                    }
                }
            }
        }

        /// <summary>
        /// Compares the "Uri" entry of the current playback metadata with the URL-decoded item URL;
        /// any exception while reading it, such as when there is no media experience, counts as not
        /// playing.
        /// </summary>
        private bool IsMediaPlaying(string media_url)
        {
            bool result = false;
            try
            {
                string playing_media = (string)MediaLibrary.Current.MediaExperience.MediaMetadata["Uri"];
                if (!string.IsNullOrEmpty(playing_media) && playing_media == HttpUtility.UrlDecode(media_url))
                {
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Does nothing when there is no transport or its state is Undefined; otherwise it sets the
        /// play rate to 0 and blocks the calling thread for WAIT_AFTER_STOP_TIMEOUT_MS before
        /// returning.
        /// </summary>
        private void StopPlaying()
        {
            if (MediaLibrary.Current.MediaExperience != null && MediaLibrary.Current.MediaExperience.Transport != null && PlayState.Undefined != MediaLibrary.Current.MediaExperience.Transport.PlayState)
            {
                MediaLibrary.Current.MediaExperience.Transport.PlayRate = 0;
                Thread.Sleep(WAIT_AFTER_STOP_TIMEOUT_MS);
            }
        }

        private void OnPlay(object sender, EventArgs args)
        {
            ThumbnailCommand command = sender as ThumbnailCommand;
            if (command != null)
            {
                Play(command);
            }
        }

        /// <summary>
        /// Item data is checked first and wins; only thumbnails without an item fall through to the
        /// container description.
        /// </summary>
        private void OnShowDescription(object sender, EventArgs args)
        {
            ThumbnailCommand command = sender as ThumbnailCommand;
            if (command != null)
            {
                MediaItem item_info = (MediaItem)command.Data[Constants.ITEM_PROPERTY];
                if (item_info != null)
                {
                    ShowItemDescription(gallery_page_, item_info);
                    return;
                }
                Container container_info = command.Data[Constants.CONTAINER_PROPERTY] as Container;
                if (container_info != null)
                {
                    ShowContainerDescription(container_info);
                }
            }
        }

        /// <summary>
        /// Only flags the background load to stop; batches already posted to the UI thread are
        /// still added.
        /// </summary>
        private void OnBackPage(object sender, EventArgs args)
        {
            abort_operation_ = true;
        }
    }
}
