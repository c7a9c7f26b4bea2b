/*
 * Reads product settings from an XML file under the machine-wide common application data folder,
 * inside a fixed company and product subfolder. Every public getter reloads and parses the file on
 * each call, so edits on disk show up at once and nothing is cached. Each getter swallows every
 * failure, from a missing file to a missing node, and returns a default of false or an empty
 * string. GetValue reads a child of the root element and is shared by all getters.
 */
using System;
using System.IO;
using System.Xml;

namespace DVBLink.Common
  {
  public static class DVBLinkSettings
    {
    #region Private data
    private static readonly string COMPANY_NAME = "tortetix";
    private static readonly string PRODUCT_NAME = "dvblink";
    private static readonly string DVBLINK_SETTINGS_FILE_NAME = "dvblink_settings.xml";

    /// <summary>
    /// Equals DVBLinkDirectory followed by the settings file name.
    /// </summary>
    private static readonly string DVBLINK_SETTINGS_PATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                            Path.DirectorySeparatorChar + COMPANY_NAME + Path.DirectorySeparatorChar + PRODUCT_NAME + 
                                            Path.DirectorySeparatorChar + DVBLINK_SETTINGS_FILE_NAME;
    private static readonly string CONFIGURATION_ROOT_NODE = "dvblink_configuration";
    private static readonly string LANGUAGE_DIRECTORY_NODE = "addin_language_path";
    private static readonly string INSTALL_PATH = "install_path";
    private static readonly string LANGUAGE_NODE = "language";
    private static readonly string CHANNEL_SYNC_NODE = "is_channel_sync_disabled";
    #endregion //Private data
    /// <summary>
    /// Recomputed on each read and does not consult the settings file.
    /// </summary>
    public static string DVBLinkDirectory { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                                    Path.DirectorySeparatorChar + COMPANY_NAME + Path.DirectorySeparatorChar + PRODUCT_NAME; } }

    public static bool IsChannelSyncDisabled
      {
      get
        {
        bool is_channel_sync_disabled = false;
        try
          {
          XmlDocument xml_doc = new XmlDocument();
          xml_doc.Load(DVBLINK_SETTINGS_PATH);
          XmlNode root_node = xml_doc.SelectSingleNode(CONFIGURATION_ROOT_NODE);
          // The node text must parse as an unsigned integer: 0 gives false, 1 or any other nonzero
          // number gives true, and text such as true fails parsing and falls back to false.
          is_channel_sync_disabled = Convert.ToBoolean(UInt32.Parse(GetValue(ref root_node, CHANNEL_SYNC_NODE)));
          }
        catch
          {
          is_channel_sync_disabled = false;
          }
        return is_channel_sync_disabled;
        }
      }

    /// <summary>
    /// Returns installation path
    /// </summary>
    /// <returns></returns>
    public static string GetInstallPath()
      {
      string path = string.Empty;
      try
        {
        XmlDocument xml_doc = new XmlDocument();
        xml_doc.Load(DVBLINK_SETTINGS_PATH);
        XmlNode root_node = xml_doc.SelectSingleNode(CONFIGURATION_ROOT_NODE);
        path = GetValue(ref root_node, INSTALL_PATH);
        }
      catch
        {
        path = string.Empty;
        }

      return path;
      }

    /// <summary>
    /// Returns language directory
    /// </summary>
    /// <returns></returns>
    public static string GetLanguageDirectory()
      {
      string path = string.Empty;
      try
        {
        XmlDocument xml_doc = new XmlDocument();
        xml_doc.Load(DVBLINK_SETTINGS_PATH);
        XmlNode root_node = xml_doc.SelectSingleNode(CONFIGURATION_ROOT_NODE);
        path = GetValue(ref root_node, LANGUAGE_DIRECTORY_NODE);
        }
      catch
        {
        path = string.Empty;
        }

      return path;
      }

    /// <summary>
    /// Returns current language
    /// </summary>
    /// <returns></returns>
    public static string GetCurrentLanguage()
      {
      string lang = string.Empty;
      try
        {
        XmlDocument xml_doc = new XmlDocument();
        xml_doc.Load(DVBLINK_SETTINGS_PATH);
        XmlNode root_node = xml_doc.SelectSingleNode(CONFIGURATION_ROOT_NODE);
        // The text is returned as stored, and BaseLocalization appends it directly after the
        // language directory to form the file path.
        lang = GetValue(ref root_node, LANGUAGE_NODE);
        }
      catch
        {
        lang = string.Empty;
        }

      return lang;
      }

    #region Private methods
    /// <summary>
    /// The xpath is read relative to the given node. A missing node makes the dereference throw,
    /// and each caller's catch turns that into its default.
    /// </summary>
    private static string GetValue(ref XmlNode xmlNode, string xpath)
      {
      XmlNode node = xmlNode.SelectSingleNode(xpath);
      return node.InnerText;
      }
    #endregion //Private methods
    }
  }
