/*
 * Selectable gallery command with an image, a fallback image and a metadata string, each raising a
 * property change only when its value changes.
 */
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;

namespace DVBLinkFrontend
{
    public class ThumbnailCommand : Command
    {
        private Image image_;
        private Image default_image_;
        private string metadata_;

        /// <summary>
        /// The default image is built first so it can replace the image when the latter fails to
        /// load; if the default image itself throws, both stay null.
        /// </summary>
        public ThumbnailCommand(IModelItemOwner owner, string image, string default_image) : base(owner)
        {
            try
            {
                default_image_ = new Image(default_image);
                image_ = new Image(image);
            }
            catch
            {
                image_ = default_image_;
            }
        }

        public Image Image
        {
            get { return image_; }
            set { if (image_ != value) { image_ = value; FirePropertyChanged("Image"); } }
        }

        public Image DefaultImage
        {
            get { return default_image_; }
            set { if (default_image_ != value) { default_image_ = value; FirePropertyChanged("DefaultImage"); } }
        }

        public string Metadata
        {
            get { return metadata_; }
            set { if (metadata_ != value) { metadata_ = value; FirePropertyChanged("Metadata"); } }
        }
    }
}
