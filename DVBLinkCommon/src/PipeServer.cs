using System;
using System.IO.Pipes;
using System.Threading;

namespace DVBLink.Common
  {
  /// <summary>
  /// Server end of the backend pipe. Each connection brings one PipeData request; the handler
  /// fills that same object with the reply, which is written back before the next client is
  /// served.
  /// </summary>
  public class PipeServer
    {
    private string pipe_name_;
    private PipeHandler handler_;
    private Thread thread_;
    private CancellationTokenSource stop_;

    public PipeServer(string pipe_name, PipeHandler handler)
      {
      pipe_name_ = pipe_name;
      handler_ = handler;
      }

    public void Start()
      {
      stop_ = new CancellationTokenSource();
      NamedPipeServerStream first = Listen();
      thread_ = new Thread(Serve);
      thread_.IsBackground = true;
      thread_.Start(first);
      }

    public void Stop()
      {
      if (stop_ == null)
        return;
      stop_.Cancel();
      thread_.Join();
      stop_ = null;
      }

    private NamedPipeServerStream Listen()
      {
      return new NamedPipeServerStream(pipe_name_, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
      }

    private void Serve(object first)
      {
      NamedPipeServerStream pipe = (NamedPipeServerStream)first;
      while (!stop_.IsCancellationRequested)
        {
        try
          {
          pipe.WaitForConnectionAsync(stop_.Token).Wait();
          PipeData data;
          if (PipeClient.ReadMessage(pipe, out data))
            {
            try
              {
              handler_(this, data);
              }
            catch (Exception e)
              {
              data.Success = false;
              data.DataString = e.Message;
              }
            PipeClient.WriteMessage(pipe, data);
            }
          }
        catch
          {
          }
        // The next instance is made before this one goes, so the pipe never stops listening.
        NamedPipeServerStream next = stop_.IsCancellationRequested ? null : Listen();
        pipe.Dispose();
        pipe = next;
        }
      }
    }
  }
