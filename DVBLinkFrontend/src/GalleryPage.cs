/*
 * Model of a gallery screen. It holds the layout size, the name, description and media info of the
 * focused item, and busy and initialized flags; each raises FirePropertyChanged only when its
 * value changes. Markup calls the private MarkupVisible methods with the focused index, or on
 * Back. Those methods look up the ThumbnailCommand in Content and raise ThumbnailFocused,
 * ThumbnailPlaying or BackPage. Subscribers to those events fill the item fields back in.
 */
using System;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

namespace DVBLinkFrontend
{
    public class GalleryPage : FilteredContentPage
    {
        private GalleryItemType item_type_;
        private string item_name_;
        private string item_description_;
        private string item_media_info_;
        private bool is_application_busy_;
        private bool is_initialized_;

        /// <summary>
        /// The title is stored in the inherited Description. A new page starts with
        /// IsApplicationBusy true and the SmallTile layout, and both stay that way until a caller
        /// changes them.
        /// </summary>
        public GalleryPage(string title)
        {
            this.Description = title;

            this.IsApplicationBusy = true;

            this.ItemSize = GalleryItemType.SmallTile;
        }

        /// <summary>
        /// The same change-only notification pattern is used by every property below.
        /// </summary>
        public GalleryItemType ItemSize
        {
            get { return this.item_type_; }
            set
            {
                if (this.item_type_ != value)
                {
                    this.item_type_ = value;

                    this.FirePropertyChanged("ItemSize");
                }
            }
        }

        public string ItemName
        {
            get { return this.item_name_; }
            set
            {
                if (this.item_name_ != value)
                {
                    this.item_name_ = value;

                    this.FirePropertyChanged("ItemName");
                }
            }
        }

        public string ItemDescription
        {
            get { return this.item_description_; }
            set
            {
                if (this.item_description_ != value)
                {
                    this.item_description_ = value;

                    this.FirePropertyChanged("ItemDescription");
                }
            }
        }

        public string ItemMediaInfo
        {
            get { return this.item_media_info_; }
            set
            {
                if (this.item_media_info_ != value)
                {
                    this.item_media_info_ = value;

                    this.FirePropertyChanged("ItemMediaInfo");
                }
            }
        }

        public bool IsApplicationBusy
        {
            get { return this.is_application_busy_; }
            set
            {
                if (this.is_application_busy_ != value)
                {
                    this.is_application_busy_ = value;

                    this.FirePropertyChanged("IsApplicationBusy");
                }
            }
        }

        public bool IsInitialized
        {
            get { return this.is_initialized_; }
            set
            {
                if (this.is_initialized_ != value)
                {
                    this.is_initialized_ = value;

                    this.FirePropertyChanged("IsInitialized");
                }
            }
        }

        /// <summary>
        /// Вызывается UI элементом в случае когда фокус в списке находится на элементе отличном от предыдущего
        /// </summary>
        /// <param name="focused_item"></param>
        [MarkupVisible]
        private void ItemFocused(int focused_item)
        {
            // The index comes from the UI. If the lookup throws, for example for an index outside
            // Content, the catch clears the three info fields so no text from an earlier item
            // remains. A focused entry that is not a ThumbnailCommand raises no event and leaves
            // the fields as they are.
            try
            {
                ThumbnailCommand thumbnail = this.Content[focused_item] as ThumbnailCommand;
                if (thumbnail != null)
                {
                    this.OnThumbnailFocused(thumbnail, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                this.ItemName = string.Empty;
                this.ItemDescription = string.Empty;
                this.ItemMediaInfo = string.Empty;
            }
        }

        /// <summary>
        /// Вызывается UI элементом в случае когда фокус в списке находится на элементе и нажали ОК
        /// </summary>
        /// <param name="focused_item"></param>
        [MarkupVisible]
        private void ItemPlaying(int focused_item)
        {
            // Same lookup as ItemFocused, but any exception is swallowed and the item info is left
            // untouched.
            try
            {
                ThumbnailCommand thumbnail = this.Content[focused_item] as ThumbnailCommand;
                if (thumbnail != null)
                {
                    this.OnThumbnailPlaying(thumbnail, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Bound to the Back action in markup. It raises BackPage with the page itself as sender.
        /// </summary>
        [MarkupVisible]
        private void BackPageHandler()
        {
            this.OnBackPage(this, EventArgs.Empty);
        }

        /// <summary>
        /// Событие 
        /// </summary>
        public event EventHandler ThumbnailPlaying;
        /// <summary>
        /// The sender passed on is the ThumbnailCommand, not the page, so handlers can read the
        /// item from its Data. The args are always EventArgs.Empty.
        /// </summary>
        private void OnThumbnailPlaying(object sender, EventArgs args)
        {
            if (this.ThumbnailPlaying != null)
            {
                this.ThumbnailPlaying(sender, EventArgs.Empty);
            }
        }

        public event EventHandler ThumbnailFocused;
        /// <summary>
        /// Raised with the focused ThumbnailCommand as sender. When nobody subscribes, focus
        /// changes update nothing on the page.
        /// </summary>
        private void OnThumbnailFocused(object sender, EventArgs args)
        {
            if (this.ThumbnailFocused != null)
            {
                this.ThumbnailFocused(sender, args);
            }
        }

        public event EventHandler BackPage;
        /// <summary>
        /// Raises BackPage only when there is a subscriber, so a Back press on a page with no
        /// subscriber does nothing here.
        /// </summary>
        private void OnBackPage(object sender, EventArgs args)
        {
            if (this.BackPage != null)
            {
                this.BackPage(sender, args);
            }
        }

    }
}
