/*
 * Shows recorded TV items by overriding the hooks of the base items experience. Each tile carries
 * its RecordedTV object in Data. ShowItemDescription writes the focus text onto the gallery page,
 * while ShowItemDetails and CreateDetailsCommands fill the details page. A recording still in
 * progress gets an extra stop button: after confirmation it sends a stop request through
 * MediaLibrary.Current, reloads the item's state and rebuilds the base commands on the same page.
 * Times are converted with Utils.CTimeToDateTime and shown in local time.
 */
using System;
using System.Windows;
using Microsoft.MediaCenter.UI;
using DVBLink.Common;

namespace DVBLinkFrontend
{
    /// <summary>
    /// Класс, представляющий собой "пространство" медиа-объектов типа RecordedTV.
    /// Позволяет отображать информацию об этих объектах в различных форматах, вызывать для них различные действия.
    /// </summary>
    class RecordedTVExperience : BaseItemsExperience<RecordedTV>
    {
        /// <summary>
        /// Fallback images used when an item's own thumbnail or cover cannot be used.
        /// </summary>
        private static readonly string DEFAULT_FILE_IMAGE      = "resx://DVBLinkFrontend/DVBLinkFrontend.Resources/recorded_tv_item";
        private static readonly string DEFAULT_COVER           = "resx://DVBLinkFrontend/DVBLinkFrontend.Resources/recorded_tv_cover";
        private static readonly string STOP_RECORDING_BUTTON_IMAGE = "resx://DVBLinkFrontend/DVBLinkFrontend.Resources/stop_recording";

        /// <summary>
        /// Format "date, start - end", for example "date, 20:00 - 21:30".
        /// </summary>
        private static readonly string SUMMARY_DATE_TIME_FORMAT = "{0}, {1} - {2}";
        /// <summary>
        /// Joins channel number and subnumber, so 5 and 2 give "5.2".
        /// </summary>
        private static readonly string CHANNEL_SUBNUMBER_DELIMITER = ".";
        private static readonly string CHANNEL_INFO_FORMAT = "{0}   {1}";

        private static readonly string DATE_TIME_FORMAT = "{0}, {1}";
        private static readonly string DURATION_FORMAT = "{0} {1}";


        /// <summary>
        /// Recordings open as a list. The view choice below also lets the user switch to small
        /// tiles.
        /// </summary>
        protected override GalleryItemType ItemSize
        {
            get { return GalleryItemType.SmallList; }
        }

        /// <summary>
        /// Отображение подробного описания выбранного объекта
        /// </summary>
        /// <param name="gallery_page"></param>
        /// <param name="recorded_tv"></param>
        protected override void ShowItemDescription(GalleryPage gallery_page, RecordedTV recorded_tv)
        {
            gallery_page.ItemName = recorded_tv.VideoInfo.Title;
            gallery_page.ItemDescription = recorded_tv.VideoInfo.ShortDesc;

            // The media info is reset first, so nothing from the previously focused item survives.
            // Each piece is then appended, followed by two spaces.
            gallery_page.ItemMediaInfo = string.Empty;

            // Если канал задан - заносим его в инфо
            if (!string.IsNullOrEmpty(recorded_tv.ChannelName))
            {
                gallery_page.ItemMediaInfo = recorded_tv.ChannelName + Constants.SPACE_DELIMITER + Constants.SPACE_DELIMITER;
            }

            // Если время начала задано - заносим его в инфо
            if (recorded_tv.VideoInfo.StartTime != 0)
            {
                DateTime start_time = Utils.CTimeToDateTime(recorded_tv.VideoInfo.StartTime).ToLocalTime();
                gallery_page.ItemMediaInfo += string.Format(DATE_TIME_FORMAT, start_time.ToShortDateString(), start_time.ToShortTimeString()) + Constants.SPACE_DELIMITER + Constants.SPACE_DELIMITER;

                // Если продолжительность не нулвая или задана - заносим в инфо
                if (recorded_tv.VideoInfo.Duration > 0)
                {
                    // Integer division by 60 gives whole minutes; for example, 3725 gives 62.
                    // Values from 1 to 59 give 0, which is raised to 1, so a short recording never
                    // shows "0 minutes".
                    int duration = recorded_tv.VideoInfo.Duration / 60;
                    duration = duration == 0 ? duration + 1 : duration;

                    gallery_page.ItemMediaInfo += string.Format(DURATION_FORMAT, duration, Localization.Instance.GetString(Localization.IDS_MINUTE).ToLower());
                }
                else
                {
                    // A zero or negative duration shows the localized "unknown duration" text
                    // instead.
                    gallery_page.ItemMediaInfo += Localization.Instance.GetString(Localization.IDS_DURATION_UNKNOWN);
                }
            }
        }


        /// <summary>
        /// Создание подробного описания объекта в терминах MCML
        /// </summary>
        /// <param name="details_page"></param>
        /// <param name="media_item"></param>
        protected override void ShowItemDetails(DetailsPage details_page, RecordedTV media_item)
        {
            details_page.Metadata = CreateMetadata(media_item);
            details_page.Title = media_item.VideoInfo.Title;
            details_page.Summary = CreateSummary(media_item.VideoInfo);
            details_page.Footer = CreateFooter(media_item.VideoInfo);

            // If creating the Image from the item's image location throws, the default cover is
            // used instead.
            try
            {
                details_page.Thumbnail = new Microsoft.MediaCenter.UI.Image(media_item.VideoInfo.Image);
            }
            catch
            {
                details_page.Thumbnail = new Microsoft.MediaCenter.UI.Image(DEFAULT_COVER);
            }
        }

        /// <summary>
        /// Создание миниатюры для медиа объекта типа RecordedTV
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="media_item"></param>
        /// <returns></returns>
        protected override ThumbnailCommand CreateItemThumbnail(IModelItemOwner owner, RecordedTV media_item)
        {
            // The item's Thumbnail is used when it can be, with the default file image as
            // fallback. The RecordedTV stored under ITEM_PROPERTY is what later handlers read
            // back, and the title becomes the tile's description.
            ThumbnailCommand item_thumbnail = new ThumbnailCommand(owner, media_item.Thumbnail, DEFAULT_FILE_IMAGE);

            item_thumbnail.Data[Constants.ITEM_PROPERTY] = media_item;
            item_thumbnail.Description = media_item.VideoInfo.Title;

            return item_thumbnail;
        }

        /// <summary>
        /// Создание кнопки переключения "пространства" медиа объектов
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        protected override Choice CreateGalleryChoice(Microsoft.MediaCenter.UI.IModelItemOwner owner)
        {
            // Two view options. Each Filter carries a GalleryItemType cast to int, so the selected
            // filter's value maps straight back to a layout.
            ArrayListDataSet list = new ArrayListDataSet(owner);
            list.Add(new Filter(owner, Localization.Instance.GetString(Localization.IDS_LIST_VIEW).ToLower(), (int)GalleryItemType.SmallList));
            list.Add(new Filter(owner, Localization.Instance.GetString(Localization.IDS_TILE_VIEW).ToLower(), (int)GalleryItemType.SmallTile));

            return new Microsoft.MediaCenter.UI.Choice(owner, null, list);
        }

        /// <summary>
        /// Создание кнопок действий для типов медиа объектов
        /// </summary>
        /// <param name="page"></param>
        /// <param name="item_info"></param>
        protected override void CreateDetailsCommands(DetailsPage page, RecordedTV item_info)
        {
            // The base commands are added first, so the stop button, when present, comes last. It
            // is offered only while the state is RTVS_IN_PROGRESS.
            base.CreateDetailsCommands(page, item_info);

            // Кнопка "Остановить запись"
            if (item_info != null && item_info.State == RecordedTVState.RTVS_IN_PROGRESS)
            {
                CreateDetailsCommand(page, STOP_RECORDING_BUTTON_IMAGE, (int)DetailsActionType.StopRecord, item_info);
            }
        }

        /// <summary>
        /// Создание кнопки детализированного описания с указанным типом действия
        /// </summary>
        /// <param name="page"></param>
        /// <param name="image"></param>
        /// <param name="type"></param>
        /// <param name="item_info"></param>
        private void CreateDetailsCommand(DetailsPage page, string image, int type, Item item_info)
        {
            // The same image is passed as both the image and the default image.
            DetailsCommand details_command = new DetailsCommand(page, image, image);
            details_command.Type = type;
            details_command.Data[Constants.ITEM_PROPERTY] = item_info;

            // The handler receives the command itself as sender, and the item travels in its Data.
            details_command.Invoked += delegate(object sender, EventArgs e)
            {
                this.OnDetailsActionInvoked(sender as DetailsCommand);
            };

            // The command is added straight into the page's existing Commands list, so that list
            // must already exist. Adding to it does not go through the Commands setter.
            page.Commands.Add(details_command);
        }

        /// <summary>
        /// Обработка нажатия кнопки детализированного описания
        /// </summary>
        /// <param name="command"></param>
        private void OnDetailsActionInvoked(DetailsCommand command)
        {
            DetailsActionType type = (DetailsActionType)command.Type;

            // Only StopRecord is handled here, and any other action type falls through to the
            // default branch and is ignored.
            switch (type)
            {
                case DetailsActionType.StopRecord:
                    this.StopRecording(command);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Действие "Остановить запись"
        /// </summary>
        /// <param name="command"></param>
        private void StopRecording(DetailsCommand command)
        {
            // A Yes/No confirmation. The code goes on only when the returned value equals
            // Constants.YES_BUTTON_ID, so No or an expired dialog does nothing.
            if (Constants.YES_BUTTON_ID == MediaLibrary.Current.MessageBoxShow(
                Localization.Instance.GetString(Localization.IDS_STOP_RECORDING_MSG),
                Localization.Instance.GetString(Localization.IDS_CAPTION_WARNING),
                new object[] { Localization.Instance.GetString(Localization.IDS_YES_BUTTON), Localization.Instance.GetString(Localization.IDS_NO_BUTTON) }))
            {
                RecordedTV recorded_tv = command.Data[Constants.ITEM_PROPERTY] as RecordedTV;
                if (recorded_tv != null)
                {
                    // The request is a serialized StopRecording built from the item's ObjectID. On
                    // success the item is fetched again, and its new State and CanBeDeleted are
                    // copied into the existing object so that the instance referenced by the tile
                    // changes too.
                    if (MediaLibrary.Current.StopRecording(Utils.XmlSerialize(new StopRecording(recorded_tv.ObjectID))))
                    {
                        RecordedTV item_info = this.GetItemInfo(recorded_tv.ObjectID);
                        if (item_info != null)
                        {
                            recorded_tv.State = item_info.State;
                            recorded_tv.CanBeDeleted = item_info.CanBeDeleted;

                            // The base version is called directly, so this class's stop button is
                            // not appended again.
                            base.CreateDetailsCommands(command.Owner as DetailsPage, recorded_tv);
                        }
                    }
                    else
                        MediaLibrary.Current.MessageBoxShow(Localization.Instance.GetString(Localization.IDS_RECORD_NOT_STOPPED_MSG), Localization.Instance.GetString(Localization.IDS_CAPTION_ERROR));
                }
            }
        }

        /// <summary>
        /// Создает Metadata для вставки в детализованное описание
        /// </summary>
        /// <param name="recorded_tv"></param>
        /// <returns></returns>
        private string CreateMetadata(RecordedTV recorded_tv)
        {
            // The result is built from Subname and Year, each on its own line when present, then a
            // line "date, start - end". The channel, if any, follows on that same line after three
            // spaces.
            string metadata = string.Empty;

            if (!string.IsNullOrEmpty(recorded_tv.VideoInfo.Subname))
            {
                metadata = recorded_tv.VideoInfo.Subname + Constants.NEWLINE_DELIMITER;
            }

            if (recorded_tv.VideoInfo.Year != 0)
            {
                metadata += recorded_tv.VideoInfo.Year + Constants.NEWLINE_DELIMITER;
            }

            DateTime start_date = Utils.CTimeToDateTime(recorded_tv.VideoInfo.StartTime).ToLocalTime();
            // The end time is StartTime plus Duration. For example, a 20:00 start with a Duration
            // of 5400 ends at 21:30. Unlike ShowItemDescription, a StartTime of 0 is not skipped
            // here.
            DateTime end_date = Utils.CTimeToDateTime(recorded_tv.VideoInfo.StartTime + recorded_tv.VideoInfo.Duration).ToLocalTime();
            metadata += string.Format(SUMMARY_DATE_TIME_FORMAT, start_date.ToShortDateString(), start_date.ToShortTimeString(), end_date.ToShortTimeString());

            if (!string.IsNullOrEmpty(recorded_tv.ChannelName))
            {
                string channel_number = string.Empty;

                // The number is shown only when it is greater than 0, and the subnumber only when
                // both parts are greater than 0. With no number, CHANNEL_INFO_FORMAT still puts
                // its spaces before the channel name.
                if (recorded_tv.ChannelNumber > 0)
                {
                    channel_number += recorded_tv.ChannelNumber;

                    if (recorded_tv.ChannelSubnumber > 0)
                    {
                        channel_number += CHANNEL_SUBNUMBER_DELIMITER + recorded_tv.ChannelSubnumber;
                    }
                }

                metadata += Constants.SPACE_DELIMITER + Constants.SPACE_DELIMITER + Constants.SPACE_DELIMITER + string.Format(CHANNEL_INFO_FORMAT, channel_number, recorded_tv.ChannelName);
            }

            return metadata;
        }
    }
}
