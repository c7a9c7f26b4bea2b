using System.Windows;
using Microsoft.MediaCenter.UI;

namespace DVBLinkFrontend
{
    /// <summary>
    /// Интерфейс для "пространств" медиа объектов
    /// </summary>
    interface IMediaExperience
    {
        /// <summary>
        /// Создание GalleryPage в заданом контейнере
        /// </summary>
        /// <param name="object_id"></param>
        /// <param name="page_title"></param>
        /// <returns></returns>
        GalleryPage CreateGalleryPage(string object_id, string page_title);
    }

}
