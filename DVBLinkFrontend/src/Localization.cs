/*
 * Singleton holding the resource keys used by the frontend. Each key constant's value equals its
 * own name, and strings are looked up through Instance.GetString from the base class. Launch calls
 * LoadLanguage and starts the library only if loading succeeds.
 */
using DVBLink.Common;

namespace DVBLinkFrontend
{
    internal class Localization : BaseLocalization
    {
        /// <summary>
        /// Created when the type is first initialized; the private constructor makes this the only
        /// instance.
        /// </summary>
        private static readonly Localization instance_ = new Localization();

        //add resource ide
        public static readonly string IDS_DVBLINK_NOT_RESPONSE_MSG = "IDS_DVBLINK_NOT_RESPONSE_MSG";
        public static readonly string IDS_CAPTION_ERROR = "IDS_CAPTION_ERROR";
        public static readonly string IDS_CAPTION_WARNING = "IDS_CAPTION_WARNING";
        public static readonly string IDS_CAPTION_INFORMATION = "IDS_CAPTION_INFORMATION";
        public static readonly string IDS_PLAY_BUTTON = "IDS_PLAY_BUTTON";
        public static readonly string IDS_STOP_RECORD_BUTTON = "IDS_STOP_RECORD_BUTTON";
        public static readonly string IDS_DELETE_BUTTON = "IDS_DELETE_BUTTON";
        public static readonly string IDS_RESUME_BUTTON = "IDS_RESUME_BUTTON";
        public static readonly string IDS_ITEMS_TEXT = "IDS_ITEMS_TEXT";
        public static readonly string IDS_CONTAINER_EMPTY_TEXT = "IDS_CONTAINER_EMPTY_TEXT";
        public static readonly string IDS_ACTORS_HEADER = "IDS_ACTORS_HEADER";
        public static readonly string IDS_GUESTS_HEADER = "IDS_GUESTS_HEADER";
        public static readonly string IDS_DIRECTORS_HEADER = "IDS_DIRECTORS_HEADER";
        public static readonly string IDS_PRODUCERS_HEADER = "IDS_PRODUCERS_HEADER";
        public static readonly string IDS_WRITERS_HEADER = "IDS_WRITERS_HEADER";
        /// <summary>
        /// Shown lower-cased after the minute count in CreateFooter.
        /// </summary>
        public static readonly string IDS_MINUTE = "IDS_MINUTE";
        public static readonly string IDS_PLAYER_NOT_STARTED_MSG = "IDS_PLAYER_NOT_STARTED_MSG";
        public static readonly string IDS_RECORD_NOT_STOPPED_MSG = "IDS_RECORD_NOT_STOPPED_MSG";
        public static readonly string IDS_MEDIA_ITEM_NOT_DELETED_MSG = "IDS_MEDIA_ITEM_NOT_DELETED_MSG";
        public static readonly string IDS_MEDIA_LIBRARY_TITLE = "IDS_MEDIA_LIBRARY_TITLE";
        /// <summary>
        /// Lower-cased for the details page title in CreateDetailsPage.
        /// </summary>
        public static readonly string IDS_DETAIL_PAGE_TITLE = "IDS_DETAIL_PAGE_TITLE";
        public static readonly string IDS_DURATION_UNKNOWN = "IDS_DURATION_UNKNOWN";
        /// <summary>
        /// Shown by ShowContainerDescription when a container reports OBJECT_COUNT_UNKNOWN.
        /// </summary>
        public static readonly string IDS_COUNT_UNKNOWN = "IDS_COUNT_UNKNOWN";
        public static readonly string IDS_LIST_VIEW = "IDS_LIST_VIEW";
        public static readonly string IDS_TILE_VIEW = "IDS_TILE_VIEW";
        public static readonly string IDS_DELETE_MEDIA_ITEM_MSG = "IDS_DELETE_MEDIA_ITEM_MSG";
        public static readonly string IDS_STOP_RECORDING_MSG = "IDS_STOP_RECORDING_MSG";
        public static readonly string IDS_YES_BUTTON = "IDS_YES_BUTTON";
        public static readonly string IDS_NO_BUTTON = "IDS_NO_BUTTON";

        /// <summary>
        /// All callers go through this property, e.g.
        /// Localization.Instance.GetString(Localization.IDS_MINUTE).
        /// </summary>
        public static Localization Instance
        {
            get { return instance_; }
        }

        private Localization()
        {
        }
    }
}
