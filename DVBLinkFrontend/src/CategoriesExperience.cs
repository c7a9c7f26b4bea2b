/*
 * Turns child containers into medium tiles that open the next level of the library when clicked.
 * CreateContainer builds each tile and stores the Container in the tile's Data dictionary. When a
 * tile is invoked, its handler reads that Container back. A CONTAINER_TYPE container gets another
 * CategoriesExperience, and any other type gets the experience returned by CreateMediaExperience.
 * MediaLibrary.Current then navigates to the gallery page that experience builds for the
 * container's ObjectID and Name.
 */
using System;
using System.Windows;
using Microsoft.MediaCenter.UI;
using DVBLink.Common;

namespace DVBLinkFrontend
{
    /// <summary>
    /// Класс, представляющий собой "пространство" контейнерных объектов.
    /// Позволяет отображать информацию об этих объектах в различных форматах, вызывать для них различные действия.
    /// </summary>
    class CategoriesExperience : BaseContainersExperience
    {
        /// <summary>
        /// Passed to ThumbnailCommand as the default image, alongside the container's own Logotype.
        /// </summary>
        private static readonly string DEFAULT_CATEGORY_IMAGE = "resx://DVBLinkFrontend/DVBLinkFrontend.Resources/category";


        /// <summary>
        /// Category galleries use medium tiles, whereas recorded TV galleries override this with
        /// SmallList.
        /// </summary>
        protected override GalleryItemType ItemSize
        {
            get { return GalleryItemType.MediumTile; }
        }

        /// <summary>
        /// Создание миниатюры для контейнерного объекта
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="container_info"></param>
        /// <returns></returns>
        protected override ThumbnailCommand CreateContainer(IModelItemOwner owner, Container container_info)
        {
            ThumbnailCommand thumbnail = new ThumbnailCommand(owner, container_info.Logotype, DEFAULT_CATEGORY_IMAGE);

            thumbnail.Data[Constants.CONTAINER_PROPERTY] = container_info;

            // The handler takes the container from the invoked tile's Data, so it works from what
            // the tile carries rather than from the captured parameter.
            thumbnail.Invoked += delegate(object sender, EventArgs args)
            {
                IMediaExperience experience = null;

                ThumbnailCommand command = sender as ThumbnailCommand;
                Container container = command.Data[Constants.CONTAINER_PROPERTY] as Container;

                // A CONTAINER_TYPE container opens one more category gallery. Any other type is
                // resolved by CreateMediaExperience, and if that returns null the click does
                // nothing.
                if (container.Type == ContainerType.CONTAINER_TYPE)
                {
                    experience = new CategoriesExperience();
                }
                else
                {
                    experience = CategoriesExperience.CreateMediaExperience(container);
                }

                if (experience != null)
                {
                    MediaLibrary.Current.GoToGallery(experience.CreateGalleryPage(container.ObjectID, container.Name));
                }
            };

            return thumbnail;
        }
    }
}
