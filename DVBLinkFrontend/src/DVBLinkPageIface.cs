/*
 * Page models that UI markup binds to. DetailsPage holds the title, summary, metadata, footer,
 * command list and thumbnail of a details screen. Each of its setters calls FirePropertyChanged
 * with the property's name, but only when the new value differs from the stored one, so bound
 * views are notified once per real change. DetailsCommand is a ThumbnailCommand that also carries
 * an integer action type, which handlers cast to DetailsActionType. GalleryItemType lists the
 * layouts a gallery page can use.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Extensibility;
using DVBLink.Common;

namespace DVBLinkFrontend
{
    /// <summary>
    /// Gallery layouts. Each experience picks one through its ItemSize override. The recorded TV
    /// view also stores SmallList and SmallTile as int values in its view filters.
    /// </summary>
    public enum GalleryItemType
    {
        SmallList,
        SmallTile,
        MediumTile,
        LargeTile,
    }

    //СТРАНИЦА С ДЕТАЛИЗИРОВАННЫМ ОПИСАНИЕМ
    public class DetailsPage : ModelItem
    {
        private string title_;
        private string summary_;
        private string metadata_;
        private string footer_;
        private System.Collections.IList commands_;
        private Image image_;

        public DetailsPage(IModelItemOwner owner, string description) : base(owner, description) { }

        public string Title
        {
            get { return this.title_; }
            set
            {
                if (this.title_ != value)
                {
                    this.title_ = value;
                    this.FirePropertyChanged("Title");
                }
            }
        }

        public string Summary
        {
            get { return this.summary_; }
            set
            {
                if (this.summary_ != value)
                {
                    this.summary_ = value;
                    this.FirePropertyChanged("Summary");
                }
            }
        }

        public string Metadata
        {
            get { return this.metadata_; }
            set
            {
                if (this.metadata_ != value)
                {
                    this.metadata_ = value;
                    this.FirePropertyChanged("Metadata");
                }
            }
        }

        public string Footer
        {
            get { return this.footer_; }
            set
            {
                if (this.footer_ != value)
                {
                    this.footer_ = value;
                    this.FirePropertyChanged("Footer");
                }
            }
        }

        /// <summary>
        /// The comparison here is by reference. Assigning a different list fires "Commands", but
        /// adding to the current list, as page.Commands.Add does elsewhere, goes through the list
        /// itself and not through this setter.
        /// </summary>
        public System.Collections.IList Commands
        {
            get { return this.commands_; }
            set
            {
                if (this.commands_ != value)
                {
                    this.commands_ = value;
                    this.FirePropertyChanged("Commands");
                }
            }
        }

        public Image Thumbnail
        {
            get { return this.image_; }
            set
            {
                if (this.image_ != value)
                {
                    this.image_ = value;
                    this.FirePropertyChanged("Thumbnail");
                }
            }
        }
    }

    public class DetailsCommand : ThumbnailCommand
    {
        /// <summary>
        /// Stores a DetailsActionType value as a plain int. Unlike the DetailsPage properties,
        /// setting it raises no change notification.
        /// </summary>
        private int action_type_;

        public DetailsCommand(IModelItemOwner owner, string image, string default_image) : base(owner, image, default_image) { }

        public int Type
        {
            get { return this.action_type_; }
            set { this.action_type_ = value; }
        }
    }


}
