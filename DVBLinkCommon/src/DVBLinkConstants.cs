/*
 * Shared constants: the pipe name, error texts for an unavailable language file, a dialog timeout,
 * and the command names exchanged over the pipe.
 */
namespace DVBLink.Common
  {
  public static class DVBLinkConstants
    {
    public const string DVBLINK_BACKEND_PIPE = "dvblink-addin-pipe";

    public const string CAPTION_ERROR = "Error";
    public const string ERROR_LANGUAGE_FILE = "Unable to load language resource file";

    /// <summary>
    /// Measured in seconds, so 60 keeps a dialog up for one minute.
    /// </summary>
    public const int DIALOG_VISIBLE_TIMEOUT_SEC = 60;

    #region Media Center pipe commands
    /// <summary>
    /// Each command is a plain lowercase string, and sender and receiver must use exactly the same
    /// text.
    /// </summary>
    public const string COMMAND_SYNC_CHANNELS = "sync_channels";
    public const string COMMAND_IS_RECORDER = "is_recorder";
    public const string COMMAND_SET_RECORDER = "set_recorder";
    public const string COMMAND_IS_PARENTAL_CONTROL = "is_parental_control";
    public const string COMMAND_SET_PARENTAL_CONTROL = "set_parental_control";
    public const string COMMAND_RESET_PARENTAL_CONTROL = "reset_parental_control";
    public const string COMMAND_GET_SERVER_ADDRESS = "get_server_address";
    public const string COMMAND_GET_OBJECT = "get_object";
    public const string COMMAND_REMOVE_OBJECT = "remove_object";
    public const string COMMAND_STOP_RECORDING = "stop_recording";
    #endregion //Media Center pipe commands

    public const string KEYWORDS_DELIMITER = "/";
    }
  }
