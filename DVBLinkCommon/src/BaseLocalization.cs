/*
 * Loads a language XML file whose location comes from the shared settings, and looks up translated
 * strings in it by XPath. Whenever a lookup cannot be made, the XPath text itself is returned
 * instead. LoadLanguage must succeed before GetString can return translations, and subclasses can
 * override GetLanguageFilePath to point elsewhere.
 */
using System;
using System.Xml;
using System.IO;

namespace DVBLink.Common
  {
  public class BaseLocalization
    {
    private XmlDocument xml_document_;

    public bool LoadLanguage()
      {
      bool success = true;
      try
        {
        string lang_file_path = GetLanguageFilePath();
        // An empty path counts as failure; throwing sends it to the same catch as a load error, so
        // the method returns false.
        if (lang_file_path == string.Empty)
          throw new Exception();
        xml_document_ = new XmlDocument();
        xml_document_.Load(lang_file_path);
        }
      catch
        {
        success = false;
        }
      return success;
      }

    public string GetString(string xpath)
      {
      string result = xpath;
      try
        {
        XmlNode root_node = xml_document_.SelectSingleNode("language");
        // XPaths are relative to the root element language: for caption/ok, the value attribute of
        // language/caption/ok is returned.
        result = GetAttribute(ref root_node, xpath, "value");
        }
      catch
        {
        // Also covers a document that is still null because LoadLanguage was never called or
        // failed.
        result = xpath;
        }

      return result;
      }    

    #region Protected methods

    protected virtual string GetLanguageFilePath()
      {
      string lang_file_path = string.Empty;
      try
        {
        lang_file_path = DVBLinkSettings.DVBLinkDirectory + Path.DirectorySeparatorChar +
                                    DVBLinkSettings.GetLanguageDirectory() + Path.DirectorySeparatorChar +
                                    DVBLinkSettings.GetCurrentLanguage();
        }
      catch
        {
        lang_file_path = string.Empty;
        }

      return lang_file_path;
      }
    #endregion //Protected methods

    #region Private methods    
    private string GetAttribute(ref XmlNode xmlNode, string xpath, string attributeName)
      {
      XmlNode node = xmlNode.SelectSingleNode(xpath);
      return node.Attributes.GetNamedItem(attributeName).InnerText;
      }
    #endregion //Private methods
    }
  }
