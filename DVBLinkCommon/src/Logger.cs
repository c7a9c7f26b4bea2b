/*
 * Process-wide singleton that appends timestamped lines to a log file in the product folder. Init
 * or Reset must set the file name before Write is called, and one lock serializes both renaming
 * and writing.
 */
using System;
using System.Text;
using System.IO;

namespace DVBLink.Common
  {
  public sealed class Logger
    {
    private static readonly string ERROR_FILE_NAME_MSG = "Invalid file name";

    private string log_file_name_;
    private static readonly Logger instance_ = new Logger();

    public void Init(string log_file_name)
      {
      Reset(log_file_name);
      }
    public void Reset(string log_file_name)
      {
      lock (this)
        {
        log_file_name_ = log_file_name;
        }
      }

    public bool Write(string message)
      {
      bool success = true;
      lock (this)
        {
        if (String.IsNullOrEmpty(log_file_name_))
          {
          // Thrown outside the try, so the caller gets the exception rather than a false result.
          throw new Exception(ERROR_FILE_NAME_MSG);
          }
        try
          {
          string FullPath = DVBLinkSettings.DVBLinkDirectory + Path.DirectorySeparatorChar + log_file_name_;
          // FileMode.Open never creates the file, so a missing log makes Write return false.
          // FileShare.None also makes the open fail while another handle holds the file.
          using (FileStream fs = File.Open(FullPath,
               FileMode.Open, FileAccess.Write, FileShare.None))
            {
            fs.Seek(0L, SeekOrigin.End);
            byte[] info = new System.Text.UTF8Encoding(true).GetBytes(System.DateTime.Now.ToString() + ": " + message + "\n");
            fs.Write(info, 0, info.Length);
            }

          }
        catch
          {
          success = false;
          }
        }
      return success;
      }

    public static Logger Instance { get { return instance_; } }

    private Logger() { }    
    }
  }
