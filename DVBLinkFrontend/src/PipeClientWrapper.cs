/*
 * Sends one command with an XML payload over a named pipe and checks the reply. Each call creates
 * a new PipeClient, connects with a 30-second timeout, writes one PipeData and reads one back.
 * CommandExecute turns every failed or mismatched reply into an exception that carries a message.
 */
using System;
using System.Windows;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using DVBLink.Common;

namespace DVBLinkFrontend
{
    class PipeClientWrapper
    {
        private static readonly int PIPE_CONNECTION_TIMEOUT_MS = 30000;

        private string pipe_name_;

        public PipeClientWrapper(string pipe_name)
        {
            this.pipe_name_ = pipe_name;
        }

        public void CommandExecute(string command, string xml_string, out PipeData response)
        {
            // Three checks run in order. No reply at all gives the localized "no response"
            // message. A reply with Success false uses the server's DataString as the message. A
            // reply naming a different command also gives "no response".
            if (!this.SendCommand(command, xml_string, out response))
            {
                throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_NOT_RESPONSE_MSG));
            }

            if (!response.Success)
            {
                throw new Exception(response.DataString);
            }

            if (command != response.Command)
            {
                throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_NOT_RESPONSE_MSG));
            }
        }

        /// <summary>
        /// Connection and I/O exceptions are swallowed and reported as false. The response stays
        /// null if the connect or the write fails.
        /// </summary>
        private bool SendCommand(string command, string xml_string, out PipeData response)
        {
            bool res = false;
            response = null;

            try
            {
                PipeClient pipe_client = new PipeClient(pipe_name_);

                if (pipe_client.Connect(PIPE_CONNECTION_TIMEOUT_MS) && pipe_client.Write(new PipeData(command, xml_string)))
                {
                    res = pipe_client.Read(out response);
                }
            }
            catch
            {
                res = false;
            }

            return res;
        }
    }

}
