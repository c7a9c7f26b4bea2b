/*
 * Static helpers: generic XML serialization to and from strings, Unix-second time conversion,
 * Media Center capability checks used to build a per-user name suffix, and a reflection call that
 * lifts Media Center markup restrictions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

namespace DVBLink.Common
  {
  public static class Utils
    {
    public static string XmlSerialize<valueType>(valueType data)
      {
      using (MemoryStream stream = new MemoryStream())
        {
        XmlWriterSettings settings = new XmlWriterSettings();
        // No byte order mark, so the returned string does not start with an invisible BOM
        // character.
        settings.Encoding = new UTF8Encoding(false);
        using (XmlWriter xmlWriter = XmlWriter.Create(stream, settings))
          {
          XmlSerializer xmlSerializer = new XmlSerializer(typeof(valueType));
          xmlSerializer.Serialize(xmlWriter, data);
          // Flushing pushes buffered output into the stream before ToArray reads it.
          xmlWriter.Flush();
          return System.Text.Encoding.UTF8.GetString(stream.ToArray());
          }
        }
      }

    public static valueType XmlDeserialize<valueType>(string xml)
      {
      using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
        {
        using (XmlReader xmlReader = XmlReader.Create(stream))
          {
          XmlSerializer xmlSerializer = new XmlSerializer(typeof(valueType));
          return (valueType)xmlSerializer.Deserialize(xmlReader);
          }
        }
      }

    /// <summary>
    /// Convers CTime to .NET DateTime
    /// </summary>
    /// <param name="time"></param>
    /// <returns></returns>
    public static DateTime CTimeToDateTime(long time)
      {
      // Counts seconds past the 1970 epoch and leaves DateTimeKind unspecified; 86400 gives 2
      // January 1970 at midnight.
      return new DateTime(1970, 1, 1).Add(TimeSpan.FromSeconds(time));
      }

    /// <summary>
    /// Converts dotNET DateTime to CTime
    /// Warning: this function might return negative value if DateTime is less then January 1, 1970 12:00:00 AM
    /// </summary>
    /// <param name="time"></param>
    /// <returns></returns>
    public static long DateTimeToCTime(DateTime time)
      {
      // The cast truncates toward zero and drops fractions, so 1.9 seconds past the epoch gives 1.
      return (long)(time.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
      }

    public static string GetPostfix(Dictionary<string, object> mc_capabilities)
      {
      string postfix = "";

      if (IsExtender(mc_capabilities))
        {
        postfix = Environment.UserName;
        // Spaces and backslashes become underscores, so a b\c turns into a_b_c; console sessions
        // get an empty postfix.
        postfix = postfix.Replace(" ", "_");
        postfix = postfix.Replace("\\", "_");
        }

      return postfix;
      }

    public static bool IsExtender(Dictionary<string, object> mc_capabilities)
      {
      bool extender = false;
      if (mc_capabilities != null)
        if (!mc_capabilities.ContainsKey("console") || (mc_capabilities.ContainsKey("console") && !(bool)mc_capabilities["console"]))
          {
          extender = true;
          }

      return extender;
      }

    public static void Unrestrict()
      {
      Assembly[] appAssemblies = AppDomain.CurrentDomain.GetAssemblies();
      Type markupVisibilityType = null;
      foreach (Assembly assembly in appAssemblies)
        {
        // The search stops at the first loaded assembly that defines this Media Center type.
        markupVisibilityType = assembly.GetType("Microsoft.MediaCenter.UI.Template.MarkupVisibility");
        if (markupVisibilityType != null)
          break;
        }
      MethodInfo AllowUnrestrictedAccess = markupVisibilityType.GetMethod("AllowUnrestrictedAccess", BindingFlags.Public | BindingFlags.Static);
      AllowUnrestrictedAccess.Invoke(null, null);
      }
    }
  }
