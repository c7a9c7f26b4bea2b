using System.Xml.Serialization;

namespace DVBLink.Common
  {
  /// <summary>
  /// Base class for data structure that is passed through the pipe
  /// </summary>
  [XmlRootAttribute("pipe_data", Namespace = "http://www.tortetix.com", IsNullable = false)]
  public class PipeData
    {
    /// <summary>
    /// The parameterless constructor is needed by XmlSerializer; it leaves Success false.
    /// </summary>
    public PipeData()
      : this(string.Empty, string.Empty) { }

    public PipeData(string command)
      : this(command, string.Empty) { }

    /// <summary>
    /// Success stays false here, so a message built without the flag reads as failed.
    /// </summary>
    public PipeData(string command, string xml_string)
      {
      Command = command;
      DataString = xml_string;
      }
    
    /// <summary>
    /// Use this form for responses, where the flag carries whether the command ran without
    /// exceptions.
    /// </summary>
    public PipeData(string command, string xml_string, bool success)
      {
      Command = command;
      DataString = xml_string;
      Success = success;
      }

    /// <summary>
    /// Command property
    /// </summary>
    [XmlElement("command")]
    public string Command
      { get; set; }

    /// <summary>
    /// Success (no exceptions) property
    /// </summary>
    [XmlElement("result_status")]
    public bool Success
      { get; set; }

    /// <summary>
    /// Data string
    /// </summary>
    [XmlElement("result_string")]
    public string DataString
      { get; set; }
    }

  }
