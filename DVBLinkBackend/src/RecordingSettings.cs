/*
 * Reads recording defaults from one Settings object built on REGISTRY_PATH, with one key per
 * property. The flag and enum getters catch any exception and fall back to false,
 * KeepLength.Unknown or RunType.None. The padding and episode getters have no try/catch, so a
 * failure inside Settings reaches their callers.
 */
using System;
using Microsoft.MediaCenter.Pvr;

namespace DVBLinkBackend
{
    static class RecordingSettings
    {
        private static readonly string REGISTRY_PATH = @"Software\Microsoft\Windows\CurrentVersion\Media Center\Settings\VideoSettings";
        private static readonly string ANY_LANGUAGE_KEY = "RecordingAnyLanguage";
        private static readonly string KEEP_UNTIL_KEY = "RecordingKeepUntil";
        private static readonly string ALLOWED_SHOW_TYPES_KEY = "RecordingAllowedShowTypes";
        private static readonly string SERIES_ON_ANY_CHANNEL_KEY = "RecordingSeriesOnAnyChannel";
        private static readonly string SERIES_AT_ANY_TIME_KEY = "RecordingSeriesAtAnyTime";
        private static readonly string MAX_EPISODES_KEY = "RecordingMaxEpisodes";
        private static readonly string PRE_PADDING_KEY = "RecordingSoftPrePadding";
        private static readonly string POST_PADDING_KEY = "RecordingSoftPostPadding";

        private static Settings settings_ = new Settings(REGISTRY_PATH);

        public static bool IsAnyLanguage
        {
            get
            {
                bool result = false;
                try
                {
                    // The value is stored as an integer. Convert.ToBoolean maps 0 to false and any
                    // other value to true, and any exception gives false.
                    result = Convert.ToBoolean(settings_.Value<Int32>(ANY_LANGUAGE_KEY).Value);
                }
                catch { result = false; }
                return result;
            }
        }

        public static KeepLength KeepUntil
        {
            get
            {
                KeepLength result = KeepLength.Unknown;
                try
                {
                    // Parsed by name with ignoreCase true, so the stored text may differ in case
                    // from the member name. An absent or unmatched value ends in Unknown.
                    result = (KeepLength)Enum.Parse(typeof(KeepLength), settings_.String(KEEP_UNTIL_KEY).Value, true);
                }
                catch { result = KeepLength.Unknown; }
                return result;
            }
        }

        public static bool IsAnyChannel
        {
            get
            {
                bool result = false;
                try
                {
                    result = Convert.ToBoolean(settings_.Value<Int32>(SERIES_ON_ANY_CHANNEL_KEY).Value);
                }
                catch { result = false; }
                return result;
            }
        }

        public static TimeSpan PrePadding
        {
            get
            {
                // The value is negated so the padding becomes an offset before the start: a stored
                // 120 gives a TimeSpan of minus two minutes. 0 is passed as the default value.
                return new TimeSpan(0, 0, -settings_.Value<Int32>(PRE_PADDING_KEY, 0).Value.Value);
            }
        }

        public static TimeSpan PostPadding
        {
            get
            {
                // A positive offset after the end: a stored 60 gives plus one minute. 0 is passed
                // as the default value.
                return new TimeSpan(0, 0, settings_.Value<Int32>(POST_PADDING_KEY, 0).Value.Value);
            }
        }

        public static RunType AllowedShowTypes
        {
            get
            {
                RunType result = RunType.None;
                try
                {
                    // Same case-insensitive parsing as KeepUntil. Any failure gives RunType.None.
                    result = (RunType)Enum.Parse(typeof(RunType), settings_.String(ALLOWED_SHOW_TYPES_KEY).Value, true);
                }
                catch { result = RunType.None; }
                return result;
            }
        }

        public static bool IsSeriesAtAnyTime
        {
            get
            {
                bool result = false;
                try
                {
                    result = Convert.ToBoolean(settings_.Value<Int32>(SERIES_AT_ANY_TIME_KEY).Value);
                }
                catch { result = false; }
                return result;
            }
        }

        private static int MaxEpisodes
        {
            get
            {
                // Int32.MaxValue is passed as the default value. No exception handling here.
                return settings_.Value<Int32>(MAX_EPISODES_KEY, Int32.MaxValue).Value.Value;
            }
        }
    }
}
