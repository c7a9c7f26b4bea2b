/*
 * Provides one shared localization object plus the keys used to look up its translated strings.
 * The constructor is private and the only instance is created in a static readonly field, so every
 * caller goes through Instance. Language loading comes from BaseLocalization: the add-in entry
 * point calls Instance.LoadLanguage() before starting and starts nothing if it returns false. Each
 * key's value is exactly its own name, so the identifier written in code and the key looked up in
 * the language data are the same text.
 */
using DVBLink.Common;

namespace DVBLinkBackend
{
  public class Localization : BaseLocalization
  {
    /// <summary>
    /// Private, so instance_ is the only place an object is created.
    /// </summary>
    private Localization()
    {
    }

    /// <summary>
    /// Returns the object built during type initialization, so it is never null and every call
    /// returns the same object.
    /// </summary>
    public static Localization Instance
    {
      get
      {
        return instance_;
      }
    }

    #region strings
    /// <summary>
    /// Strings for the add-in title, dialog captions and button labels.
    /// </summary>
    public const string IDS_ADDIN_TITLE = "IDS_ADDIN_TITLE";
    public const string IDS_CAPTION_ERROR = "IDS_CAPTION_ERROR";
    public const string IDS_CAPTION_WARNING = "IDS_CAPTION_WARNING";
    public const string IDS_CAPTION_INFORMATION = "IDS_CAPTION_INFORMATION";
    public const string IDS_YES_BUTTON = "IDS_YES_BUTTON";
    public const string IDS_LATER_BUTTON = "IDS_LATER_BUTTON";

    /// <summary>
    /// Strings for status and error messages. Because each value repeats its name, a new key here
    /// must match the entry in the language data.
    /// </summary>
    public const string IDS_MCE_USED_AS_DEFAULT_RECORDER_MSG = "IDS_MCE_USED_AS_DEFAULT_RECORDER_MSG";
    public const string IDS_MCE_NOT_USED_AS_DEFAULT_RECORDER_MSG = "IDS_MCE_NOT_USED_AS_DEFAULT_RECORDER_MSG";
    public const string IDS_DVBLINK_WINDOW_MODE_MSG = "IDS_DVBLINK_WINDOW_MODE_MSG";
    public const string IDS_DVBLINK_BEFORE_REMOVE_CHANNELS_MSG = "IDS_DVBLINK_BEFORE_REMOVE_CHANNELS_MSG";
    public const string IDS_DVBLINK_AFTER_REMOVE_CHANNELS_MSG = "IDS_DVBLINK_AFTER_REMOVE_CHANNELS_MSG";
    public const string IDS_DVBLINK_NOT_INSTALLED_MSG = "IDS_DVBLINK_NOT_INSTALLED_MSG";
    public const string IDS_DVBLINK_NOT_RESPONSE_MSG = "IDS_DVBLINK_NOT_RESPONSE_MSG";
    public const string IDS_DVBLINK_DETECTED_CHANGES_MSG = "IDS_DVBLINK_DETECTED_CHANGES_MSG";
    public const string IDS_DVBLINK_NOT_DETECTED_CHANGES_MSG = "IDS_DVBLINK_NOT_DETECTED_CHANGES_MSG";
    public const string IDS_DVBLINK_CHANNELS_FOR_TUNER = "IDS_DVBLINK_CHANNELS_FOR_TUNER";
    public const string IDS_DVBLINK_ADDED_CHANNELS_MSG = "IDS_DVBLINK_ADDED_CHANNELS_MSG";
    public const string IDS_DVBLINK_DELETED_CHANNELS_MSG = "IDS_DVBLINK_DELETED_CHANNELS_MSG";
    public const string IDS_DVBLINK_NOT_IMPLEMENTED_MSG = "IDS_DVBLINK_NOT_IMPLEMENTED_MSG";
    public const string IDS_DVBLINK_INVALID_RESPONSE_MSG = "IDS_DVBLINK_INVALID_RESPONSE_MSG";
    public const string IDS_DVBLINK_KEY_NOT_FOUND_MSG = "IDS_DVBLINK_KEY_NOT_FOUND_MSG";
    public const string IDS_DVBLINK_LIB_LOAD_FAILED_MSG = "IDS_DVBLINK_LIB_LOAD_FAILED_MSG";
    public const string IDS_DVBLINK_SOURCES_NOT_RUNING_MSG = "IDS_DVBLINK_SOURCES_NOT_RUNING_MSG";
    public const string IDS_DVBLINK_CHANNELS_NOT_AVAILABLE_MSG = "IDS_DVBLINK_CHANNELS_NOT_AVAILABLE_MSG";
    public const string IDS_DVBLINK_SATELLITE_CREATE_ERROR_MSG = "IDS_DVBLINK_SATELLITE_CREATE_ERROR_MSG";
    public const string IDS_MCE_DEVICES_NOT_FOUND = "IDS_MCE_DEVICES_NOT_FOUND";

    /// <summary>
    /// Strings for menu item names, covering channel synchronization and clearing and the recording
    /// settings.
    /// </summary>
    public const string IDS_SYNC_CHANNELS_MENU_NAME = "IDS_SYNC_CHANNELS_MENU_NAME";
    public const string IDS_CLEAR_CHANNELS_MENU_NAME = "IDS_CLEAR_CHANNELS_MENU_NAME";
    public const string IDS_REC_SETTINGS_MENU_NAME = "IDS_REC_SETTINGS_MENU_NAME";
    public const string IDS_REC_SET_DEFAULT_MENU_NAME = "IDS_REC_SET_DEFAULT_MENU_NAME";
    public const string IDS_REC_RESET_MENU_NAME = "IDS_REC_RESET_MENU_NAME";

    /// <summary>
    /// Strings for the parental control menu items and the PIN prompts and errors.
    /// </summary>
    public const string IDS_PARENTAL_CONTROL_MENU_NAME = "IDS_PARENTAL_CONTROL_MENU_NAME";
    public const string IDS_PARENTAL_LOCK_MENU_NAME = "IDS_PARENTAL_LOCK_MENU_NAME";
    public const string IDS_PARENTAL_UNLOCK_MENU_NAME = "IDS_PARENTAL_UNLOCK_MENU_NAME";
    public const string IDS_PARENTAL_LOCK_IS_ENABLED_MSG = "IDS_PARENTAL_LOCK_IS_ENABLED_MSG";
    public const string IDS_PARENTAL_LOCK_IS_DISABLED_MSG = "IDS_PARENTAL_LOCK_IS_DISABLED_MSG";
    public const string IDS_PARENTAL_PINCODE_TITLE_MSG = "IDS_PARENTAL_PINCODE_TITLE_MSG";
    public const string IDS_PARENTAL_PINCODE_MSG = "IDS_PARENTAL_PINCODE_MSG";
    public const string IDS_PARENTAL_PINCODE_ERROR_MSG = "IDS_PARENTAL_PINCODE_ERROR_MSG";

    /// <summary>
    /// Strings for manual recording, in a plain form and an extended form.
    /// </summary>
    public const string IDS_MANUAL_RECORDING = "IDS_MANUAL_RECORDING";
    public const string IDS_MANUAL_RECORDING_EXT = "IDS_MANUAL_RECORDING_EXT";

    public const string IDS_DVBLINK_SYNCHRONIZE_CHANNELS_MSG = "IDS_DVBLINK_SYNCHRONIZE_CHANNELS_MSG";
    public const string IDS_DVBLINK_SYNCHRONIZE_CHANNELS_DISABLED_MSG = "IDS_DVBLINK_SYNCHRONIZE_CHANNELS_DISABLED_MSG";
    #endregion
    /// <summary>
    /// Created once when the type is initialized, before Instance can first return it.
    /// </summary>
    private static readonly Localization instance_ = new Localization();
  }
}
