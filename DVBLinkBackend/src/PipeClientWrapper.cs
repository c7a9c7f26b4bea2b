/*
 * Sends one command at a time over a named pipe. Each call connects a fresh PipeClient within 30
 * seconds, writes the command with its XML payload and reads a single reply. CommandExecute turns
 * every failure into an exception whose message is either a localized no-response text or the
 * reply's own DataString. A response it returns therefore always has Success set and echoes the
 * command that was sent.
 */
using System;
using System.Text;
using System.Security.Principal;
using System.Security.AccessControl;
using DVBLink.Common;

namespace DVBLinkBackend
{
    class PipeClientWrapper
    {
        private static readonly int PIPE_CONNECTION_TIMEOUT_MS = 30000;

        private string pipe_name_ = null;

        public PipeClientWrapper(string pipe_name)
        {
            pipe_name_ = pipe_name;
        }

        public void CommandExecute(string command, string xml_string, out PipeData response)
        {
            if (!SendCommand(command, xml_string, out response))
                throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_NOT_RESPONSE_MSG));

            // On a failed reply DataString carries the error text, which becomes the exception
            // message that Configurator shows.
            if (!response.Success)
                throw new Exception(response.DataString);

            // A reply for a different command is treated the same as no reply.
            if (command != response.Command)
                throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_NOT_RESPONSE_MSG));
        }

        /// <summary>
        /// Any exception during connect, write or read yields false, which CommandExecute reports
        /// as no response. Response stays null unless Read assigns it.
        /// </summary>
        private bool SendCommand(string command, string xml_string, out PipeData response)
        {
            bool result = false;
            response = null;
            try
            {
                PipeClient pipe_client = new PipeClient(pipe_name_);
                if (pipe_client.Connect(PIPE_CONNECTION_TIMEOUT_MS))
                {
                    if (pipe_client.Write(new PipeData(command, xml_string)))
                        result = pipe_client.Read(out response);
                }
            }
            catch { result = false; }
            return result;
        }
    }
}
