/*
 * Wraps a native configuration library that is loaded at run time from the install folder, and
 * defines XML-serializable types for channel lists, channel id lists and per-channel program
 * lists. DataProvider.Init must succeed before any other DataProvider call, because it loads the
 * library that the interop declarations bind to by file name; Term releases it. Each public method
 * turns a native int result into a bool: only positive values count as success, and any exception
 * counts as failure. Methods that read text pass a fixed-size byte buffer and its length by
 * reference. If the result is negative, they reallocate to the length the library wrote back and
 * call once more, then decode the buffer as UTF-8 and trim trailing NULs.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DVBLink.Common;

namespace DVBLinkBackend
{
    /// <summary>
    /// Root type with no members, so serializing it yields an empty channels element with no
    /// namespace. MCChannels shares the element name but sets a namespace.
    /// </summary>
    [XmlRoot(ElementName = "channels", IsNullable = false)]
    public class MCChannelsRequest
    {
        public MCChannelsRequest()
		{
        }
    }

    /// <summary>
    /// Channel ids serialized as a channels_ids element. The constructors start the list empty,
    /// with one id, or with the ids of a given list added in order.
    /// </summary>
    [XmlType("channels_ids"), XmlRoot(ElementName = "channels_ids", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ChannelIDList : List<long>
    {
        public ChannelIDList() : base() { }
        public ChannelIDList(long id)
        {
            Add(id);
        }
        public ChannelIDList(List<long> ids)
        {
            AddRange(ids);
        }
    }

    /// <summary>
    /// Pairs one channel id with its programs. Programs serializes as a dvblink_epg array whose
    /// items are program elements, so the element names here must match what the reader of this XML
    /// expects.
    /// </summary>
    [XmlRoot(ElementName = "channel_epg", IsNullable = false, Namespace = "http://www.tortetix.com"),
     XmlType("channel_epg")]
    public class ChannelIdWithProgram
    {        
        public ChannelIdWithProgram() { }

        public ChannelIdWithProgram(long channel_id, MCPrograms programs)
        {
            ChannelId = channel_id;
            Programs = programs;
        }

        [XmlElement(ElementName = "channel_id")]
        public long ChannelId { get; set; }
        [XmlArray("dvblink_epg"), XmlArrayItem("program")]
        public MCPrograms Programs { get; set; }
    }

    /// <summary>
    /// One ChannelIdWithProgram per entry, written under an epg_searcher root in the same namespace
    /// as the other types.
    /// </summary>
    [XmlRoot(ElementName = "epg_searcher", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ChannelsIdWithPrograms : List<ChannelIdWithProgram>
    {
        public ChannelsIdWithPrograms() : base() { }
    }

    /// <summary>
    /// One channel entry. XmlSerializer honours the DefaultValue attributes, so any member equal to
    /// 0 or an empty string is left out of the written XML.
    /// </summary>
    [XmlType("channel"), XmlRoot(ElementName = "channel", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class MCChannel
    {
        [XmlElement(ElementName = "channel_id"), System.ComponentModel.DefaultValue(0)]
        public long ID { get; set; }
        [XmlElement(ElementName = "channel_dvblink_id"), System.ComponentModel.DefaultValue(0)]
        public long DVBLinkID { get; set; }
        [XmlElement(ElementName = "channel_name"), System.ComponentModel.DefaultValue("")]
        public string Name { get; set; }
        [XmlElement(ElementName = "channel_number"), System.ComponentModel.DefaultValue(0)]
        public int Number { get; set; }
        [XmlElement(ElementName = "channel_subnumber"), System.ComponentModel.DefaultValue(0)]
        public int Subnumber { get; set; }

        public MCChannel()
        {
        }
    }

    [XmlRoot(ElementName = "channels", Namespace = "http://www.tortetix.com")]
    public class MCChannels : List<MCChannel>
    {
        public MCChannels() : base()
		{
        }
    }

    /// <summary>
    /// Program list under a dvblink_epg root. Like ChannelIDList, the constructors build it empty,
    /// from a single program, or from a copy of a list.
    /// </summary>
    [XmlRoot(ElementName = "dvblink_epg", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class MCPrograms : List<MCProgram>
    {
        public MCPrograms() : base() { }
        public MCPrograms(MCProgram program)
        {
            Add(program);
        }
        public MCPrograms(List<MCProgram> programs)
        {
            AddRange(programs);
        }
    }

    

    /// <summary>
    /// Per-instance wrapper over the native library. config_handle_ stays zero until Init loads the
    /// module.
    /// </summary>
    class DataProvider
    {
        /// <summary>
        /// File name that Init appends to the install path. It matches the DllImport name on every
        /// native entry below, so the calls resolve to the module Init loaded.
        /// </summary>
        private static readonly string DVBLINK_CONFIG_DLL_NAME = "mc_config_provider.dll";
        /// <summary>
        /// Starting size of the server address buffer. GetServerAddress grows it if the library
        /// reports a larger length.
        /// </summary>
        private static readonly int SERVER_ADDRESS_BUFFER_LENGTH = 256;
        /// <summary>
        /// Starting size of the PlaybackGetObjects reply buffer used by GetObject.
        /// </summary>
        private static readonly int OBJECTS_BUFFER_LENGTH = 1048576;
        /// <summary>
        /// Starting size of the EPG data buffer in GetChannelEpgInfo. It is paired with the much
        /// smaller id buffer below.
        /// </summary>
        private static readonly int CHANNEL_EPG_BUFFER_LENGTH = 1048576;
        private static readonly int CHANNEL_EPG_ID_BUFFER_LENGTH = 256;

        /// <summary>
        /// Module handle returned by LoadLibrary, kept as an int. Zero means nothing is loaded,
        /// which Term checks before freeing.
        /// </summary>
        private int config_handle_;

        #region interop
        /// <summary>
        /// Native exports return an int. The wrappers treat it as success only when positive.
        /// Exports that fill a buffer use a negative result to report that a larger length is
        /// needed.
        /// </summary>
        [DllImport("mc_config_provider.dll", EntryPoint = "IsEPGChannelDataNeeded")]
        static extern int IsEPGChannelDataNeeded();

        [DllImport("mc_config_provider.dll", EntryPoint = "SendEPGChannelData", CharSet = CharSet.Ansi)]
        static extern int SendEPGChannelData(byte[] services);

        [DllImport("mc_config_provider.dll", EntryPoint = "GetChannelEPGInformation", CharSet = CharSet.Ansi)]
        static extern int GetChannelEPGInformation(int frequency, byte[] epg_id_buffer, ref int epg_id_len, byte[] epg_info_buffer, ref int epg_info_len);

        [DllImport("mc_config_provider.dll", EntryPoint = "RefreshChannelListAndEPG")]
        static extern int RefreshChannelListAndEPG();

        [DllImport("mc_config_provider.dll", EntryPoint = "SetDefaultRecorder")]
        static extern int SetDefaultRecorder(int reset);

        [DllImport("mc_config_provider.dll", EntryPoint = "IsDefaultRecorder")]
        static extern int IsDefaultRecorder();

        [DllImport("mc_config_provider.dll", EntryPoint = "IsChildProtectionEnabled")]
        static extern int IsChildProtectionEnabled();

        [DllImport("mc_config_provider.dll", EntryPoint = "EnableChildProtection")]
        static extern int EnableChildProtection();

        [DllImport("mc_config_provider.dll", EntryPoint = "DisableChildProtection", CharSet = CharSet.Ansi)]
        static extern int DisableChildProtection(byte[] lockCode);

        [DllImport("mc_config_provider.dll", EntryPoint = "PlaybackGetObjects", CharSet = CharSet.Ansi)]
        static extern int PlaybackGetObjects(byte[] object_filter, byte[] objects_buf, ref int objects_buf_len);

        [DllImport("mc_config_provider.dll", EntryPoint = "PlaybackRemoveObject", CharSet = CharSet.Ansi)]
        static extern int PlaybackRemoveObject(byte[] object_remover);

        [DllImport("mc_config_provider.dll", EntryPoint = "PlaybackStopRecording", CharSet = CharSet.Ansi)]
        static extern int PlaybackStopRecording(byte[] stop_recording);

        [DllImport("mc_config_provider.dll", EntryPoint = "GetServerAddress", CharSet = CharSet.Ansi)]
        static extern int GetServerAddress(byte[] server_buf, ref int server_buf_len);

        [DllImport("mc_config_provider.dll", EntryPoint = "GetServerWebPort", CharSet = CharSet.Ansi)]
        static extern int GetServerWebPort(ref int web_server_port);
        
        /// <summary>
        /// Kernel calls that Init and Term use to load the library by full path and release it.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int LoadLibrary(string name);
        [DllImport("kernel32.dll")]
        static extern int FreeLibrary(int handle);
        #endregion

        /// <summary>
        /// Builds the full path, adding a directory separator only when it is missing; for example,
        /// an install path of C:\App yields C:\App\mc_config_provider.dll. Returns false if the
        /// file does not exist, if LoadLibrary returns zero, or if any step throws.
        /// </summary>
        public bool Init()
        {
            try
            {
                // construct full path
                string dll_path = DVBLinkSettings.GetInstallPath();
                if (!dll_path.EndsWith(Path.DirectorySeparatorChar))
                    dll_path += Path.DirectorySeparatorChar;
                dll_path += DVBLINK_CONFIG_DLL_NAME;
                if(!File.Exists(dll_path))
                    return false;
                // load library
                config_handle_ = LoadLibrary(dll_path);
                if (config_handle_ == 0)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
		}
		
		/// <summary>
		/// Frees the module only when a nonzero handle is held. The field keeps its value
		/// afterwards.
		/// </summary>
		public void Term()
        {
            if (config_handle_ != 0)
                FreeLibrary(config_handle_);
        }

        /// <summary>
        /// Returns true only for a positive native result. Zero, a negative value or an exception
        /// all give false.
        /// </summary>
        public bool IsEPGChannelRequired()
        {
            bool ret = false;
            try
            {
                if (IsEPGChannelDataNeeded() > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Hands the XML string to the library as UTF-8 bytes. Success means a positive return
        /// value.
        /// </summary>
        public bool SendWmisChannels(string xml_string)
        {
            bool ret = false;
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(xml_string);
                if (SendEPGChannelData(bytes) > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Fetches the EPG id and EPG data for one frequency in a single native call with two
        /// buffers. The first attempt uses 256 and 1048576 bytes. On a negative result, both
        /// buffers are reallocated to the lengths written back and the call is repeated once. A
        /// zero result, or a second non-positive result, leaves both outputs empty and returns
        /// false.
        /// </summary>
        public bool GetChannelEpgInfo(long frequency, out string epg_id_string, out string epg_string)
        {
            bool ret = false;
            epg_id_string = string.Empty;
            epg_string = string.Empty;
            try
            {
                int epgIdStringLength = CHANNEL_EPG_ID_BUFFER_LENGTH;
                int epgStringLength = CHANNEL_EPG_BUFFER_LENGTH;
                byte[] epgIdString = new byte[epgIdStringLength];
                byte[] epgString = new byte[epgStringLength];
                int res = GetChannelEPGInformation((int)frequency, epgIdString, ref epgIdStringLength, epgString, ref epgStringLength);
                if (res != 0)
                {
                    if (res < 0)
                    {
                        epgIdString = new byte[epgIdStringLength];
                        epgString = new byte[epgStringLength];
                        res = GetChannelEPGInformation((int)frequency, epgIdString, ref epgIdStringLength, epgString, ref epgStringLength);
                    }
                    if (res > 0)
                    {
                        // Decoding covers the whole buffer rather than the returned length, so the
                        // zero-filled tail of a fresh buffer decodes as NUL characters that
                        // TrimEnd removes. For example, a 10-byte id in a 256-byte buffer decodes
                        // to 10 characters plus 246 NULs before trimming.
                        epg_id_string = Encoding.UTF8.GetString(epgIdString);
                        epg_string = Encoding.UTF8.GetString(epgString);
                        epg_id_string = epg_id_string.TrimEnd('\0');
                        epg_string = epg_string.TrimEnd('\0');
                        ret = true;
                    }
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Asks the library to refresh its channel list and EPG. A positive result is reported as
        /// true.
        /// </summary>
        public bool SynchronizeChannels()
        {
            bool ret = false;
            try
            {
                if (RefreshChannelListAndEPG() > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Converts reset to 1 or 0. The int argument makes this call resolve to the native
        /// SetDefaultRecorder rather than to this bool overload.
        /// </summary>
        public bool SetDefaultRecorder(bool reset)
        {
            bool ret = false;
            try
            {
                if (SetDefaultRecorder(reset ? 1 : 0) > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns true only when the native IsDefaultRecorder result is positive.
        /// </summary>
        public bool IsDefaultRecorderSelected()
        {
            bool ret = false;
            try
            {
                if (IsDefaultRecorder() > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Reports whether child protection is on, using the same positive-means-true rule.
        /// </summary>
        public bool IsParentalControlEnabled()
        {
            bool ret = false;
            try
            {
                if (IsChildProtectionEnabled() > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;           
        }

        /// <summary>
        /// Turns child protection on. False comes from a non-positive result or an exception.
        /// </summary>
        public bool EnableParentalControl()
        {
            bool ret = false;
            try
            {
                if (EnableChildProtection() > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Encoding.Unicode produces UTF-16LE bytes, two per character, with no terminator added;
        /// for example, "1234" becomes 8 bytes.
        /// </summary>
        public bool DisableParentalControl(string lock_code)
        {
            bool ret = false;
            try
            {
                if (DisableChildProtection(Encoding.Unicode.GetBytes(lock_code)) > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Sends the UTF-8 request and reads the XML reply into xml_response. The request is
        /// encoded again for the second call. If the result is zero, or still not positive after
        /// the retry, xml_response stays empty.
        /// </summary>
        public bool GetObject(string xml_request, out string xml_response)
        {
            bool ret = false;
            xml_response = string.Empty;
            try
            {
                int objectsBufferLength = OBJECTS_BUFFER_LENGTH;
                byte[] objectsBuffer = new byte[objectsBufferLength];
                // This uses the same grow-and-retry scheme as GetChannelEpgInfo: a negative
                // result resizes the buffer from objectsBufferLength and calls once more.
                // The first buffer is 1048576 bytes (1 MiB), so larger replies take the second
                // call.
                int res = PlaybackGetObjects(Encoding.UTF8.GetBytes(xml_request), objectsBuffer, ref objectsBufferLength);
                if (res != 0)
                {
                    if (res < 0)
                    {
                        objectsBuffer = new byte[objectsBufferLength];
                        res = PlaybackGetObjects(Encoding.UTF8.GetBytes(xml_request), objectsBuffer, ref objectsBufferLength);
                    }
                    if (res > 0)
                    {
                        // As in GetChannelEpgInfo, the whole buffer is decoded, and the trailing
                        // NUL characters from its unused part are trimmed.
                        xml_response = Encoding.UTF8.GetString(objectsBuffer);
                        xml_response = xml_response.TrimEnd('\0');
                        ret = true;
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Passes the UTF-8 request to the native remover. Only a positive result counts as
        /// success.
        /// </summary>
        public bool RemoveObject(string xml_request)
        {
            bool ret = false;
            try
            {
                if (PlaybackRemoveObject(Encoding.UTF8.GetBytes(xml_request)) > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Same grow-and-retry pattern as GetObject, starting from a 256-byte buffer.
        /// server_address stays empty unless a call returns a positive result.
        /// </summary>
        public bool GetServerAddress(out string server_address)
        {
            bool ret = false;
            server_address = string.Empty;
            try
            {
                int serverBufLen = SERVER_ADDRESS_BUFFER_LENGTH;
                byte[] serverAddress = new byte[serverBufLen];
                int res = GetServerAddress(serverAddress, ref serverBufLen);
                if (res != 0)
                {
                    if (res < 0)
                    {
                        serverAddress = new byte[serverBufLen];
                        res = GetServerAddress(serverAddress, ref serverBufLen);
                    }
                    if (res > 0)
                    {
                        server_address = Encoding.UTF8.GetString(serverAddress);
                        server_address = server_address.TrimEnd('\0');
                        ret = true;
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// web_port is preset to 0 before the library writes it by reference, so it stays 0 if the
        /// call throws.
        /// </summary>
        public bool GetServerPort(out int web_port)
        {
            bool ret = false;
            web_port = 0;
            try
            {
                if (GetServerWebPort(ref web_port) > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Sends the UTF-8 stop request to the library and reports success only for a positive
        /// result.
        /// </summary>
        public bool StopRecording(string xml_request)
        {
            bool ret = false;
            try
            {
                if(PlaybackStopRecording(Encoding.UTF8.GetBytes(xml_request)) > 0)
                    ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }
    }

}
