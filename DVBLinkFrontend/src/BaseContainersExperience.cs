using System;
using Microsoft.MediaCenter.UI;

namespace DVBLinkFrontend
{
    /// <summary>
    /// Gallery of containers. It also picks the experience that opens a container.
    /// </summary>
    abstract class BaseContainersExperience : BaseItemsExperience<Video>
    {
        private static readonly string DEFAULT_ITEM_IMAGE = "resx://DVBLinkFrontend/DVBLinkFrontend.Resources/media_folder";

        /// <summary>
        /// Sources and content types open another containers level; a category or group opens the
        /// experience of its content type, or none when there is no experience for it.
        /// </summary>
        public static IMediaExperience CreateMediaExperience(Container container)
        {
            if (container.Type == ContainerType.CONTAINER_SOURCE || container.Type == ContainerType.CONTAINER_TYPE)
            {
                return new CategoriesExperience();
            }
            if (container.ContentType == ItemType.ITEM_RECORDED_TV)
            {
                return new RecordedTVExperience();
            }
            return null;
        }

        protected override void ShowItemDescription(GalleryPage gallery_page, Video media_item)
        {
            gallery_page.ItemName = media_item.VideoInfo.Title;
            gallery_page.ItemDescription = media_item.VideoInfo.ShortDesc;
            gallery_page.ItemMediaInfo = CreateFooter(media_item.VideoInfo);
        }

        protected override void ShowItemDetails(DetailsPage details_page, Video media_item)
        {
            details_page.Title = media_item.VideoInfo.Title;
            details_page.Summary = CreateSummary(media_item.VideoInfo);
            details_page.Footer = CreateFooter(media_item.VideoInfo);
        }

        protected override ThumbnailCommand CreateItemThumbnail(IModelItemOwner owner, Video media_item)
        {
            ThumbnailCommand item_thumbnail = new ThumbnailCommand(owner, media_item.Thumbnail, DEFAULT_ITEM_IMAGE);
            item_thumbnail.Data[Constants.ITEM_PROPERTY] = media_item;
            item_thumbnail.Description = media_item.VideoInfo.Title;
            return item_thumbnail;
        }

        /// <summary>
        /// Containers have one layout, the experience's own item size.
        /// </summary>
        protected override Choice CreateGalleryChoice(IModelItemOwner owner)
        {
            ArrayListDataSet list = new ArrayListDataSet(owner);
            list.Add(new Filter(owner, Localization.Instance.GetString(Localization.IDS_TILE_VIEW).ToLower(), (int)ItemSize));
            return new Choice(owner, null, list);
        }
    }

    /// <summary>
    /// Root gallery: the sources of the server's media tree.
    /// </summary>
    class SourceExperience : BaseContainersExperience
    {
        protected override GalleryItemType ItemSize
        {
            get { return GalleryItemType.LargeTile; }
        }
    }
}
