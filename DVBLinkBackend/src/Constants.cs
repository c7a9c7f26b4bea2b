/*
 * Holds fixed identifiers for the DVBLink add-in: two GUID strings, a system-wide instance name
 * derived from the first, the marker that identifies DVBLink tuners by name, and the request names
 * for channel, EPG, schedule and recording operations.
 */
namespace DVBLinkBackend
{
    internal static class Constants
    {
        public const string APPLICATION_GUID = "{D3CBA05A-EBBE-44d3-A32F-85E4A8246C29}";
        public const string ENTRY_POINT_GUID = "{D3CBA05A-EBBE-44d3-A32F-85E4A8246C30}";
        /// <summary>
        /// The "Global\\" prefix puts this name in the machine-wide Windows object namespace, and
        /// appending APPLICATION_GUID ties it to this application's identifier.
        /// </summary>
        public const string DVBLINK_BACKEND_INSTANCE = "Global\\DVBLinkAddin-" + APPLICATION_GUID;
        /// <summary>
        /// The TV server's tuners carry this in their names.
        /// </summary>
        public const string DVBLINK_DEVICE_NAME = "DVBLink";

        /// <summary>
        /// Values are verbatim command strings, so renaming one changes what is requested.
        /// </summary>
        public const string COMMAND_GET_CHANNELS = @"get_channels";
        public const string COMMAND_SEARCH_EPG = @"search_epg";
        public const string COMMAND_GET_SCHEDULES = @"get_schedules";
        public const string COMMAND_GET_RECORDINGS = @"get_recordings";
        public const string COMMAND_ADD_SCHEDULE = @"add_schedule";
        public const string COMMAND_UPDATE_SCHEDULE = @"update_schedule";
        public const string COMMAND_REMOVE_SCHEDULE = @"remove_schedule";
        public const string COMMAND_REMOVE_RECORDING = @"remove_recording";        
    }
}
