/*
 * Exchanges framed PipeData messages with the backend over a local named pipe. Connect opens a new
 * stream, Write sends one message and Read receives one and then disposes the stream, so each
 * Connect serves one request and reply. Every failure is caught and returned as false.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace DVBLink.Common
  {
  /// <summary>
  /// Client end of the backend pipe. Each message is a PipeData serialized as XML and sent as a
  /// 4-byte length followed by that many UTF-8 bytes.
  /// </summary>
  public class PipeClient
    {
    private string pipe_name_;
    private NamedPipeClientStream pipe_;

    public PipeClient(string pipe_name)
      {
      pipe_name_ = pipe_name;
      }

    public bool Connect(int timeout_ms)
      {
      try
        {
        pipe_ = new NamedPipeClientStream(".", pipe_name_, PipeDirection.InOut);
        pipe_.Connect(timeout_ms);
        }
      catch
        {
        return false;
        }
      return true;
      }

    public bool Write(PipeData data)
      {
      return WriteMessage(pipe_, data);
      }

    public bool Read(out PipeData data)
      {
      bool success = ReadMessage(pipe_, out data);
      // The stream is disposed even after a failed read, so the next exchange needs a new Connect.
      pipe_.Dispose();
      return success;
      }

    #region Message framing
    internal static bool WriteMessage(Stream stream, PipeData data)
      {
      try
        {
        byte[] body = Encoding.UTF8.GetBytes(Utils.XmlSerialize<PipeData>(data));
        // The prefix uses machine byte order; a 300-byte body on a little-endian machine sends 2C
        // 01 00 00.
        stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
        stream.Write(body, 0, body.Length);
        stream.Flush();
        }
      catch
        {
        return false;
        }
      return true;
      }

    internal static bool ReadMessage(Stream stream, out PipeData data)
      {
      data = null;
      try
        {
        byte[] length = ReadExactly(stream, 4);
        // A stream that ends early, or a negative length, throws here and becomes false.
        byte[] body = ReadExactly(stream, BitConverter.ToInt32(length, 0));
        data = Utils.XmlDeserialize<PipeData>(Encoding.UTF8.GetString(body));
        }
      catch
        {
        return false;
        }
      return true;
      }

    private static byte[] ReadExactly(Stream stream, int count)
      {
      byte[] buffer = new byte[count];
      stream.ReadExactly(buffer, 0, count);
      return buffer;
      }
    #endregion //Message framing
    }
  }
