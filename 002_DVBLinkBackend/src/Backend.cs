using System;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using DVBLink.Common;

namespace DVBLinkBackend
{
    /// <summary>
    /// Background service of the add-in. It loads the TV server's library and answers the pipe
    /// commands of the settings screen, the media library and the TV server through it.
    /// </summary>
    public class Backend : IEntryPoint
    {
        private AddInHost host_ = null;
        private DataProvider data_provider_ = new DataProvider();
        private PipeServer pipe_server_ = null;

        public Backend(AddInHost host)
        {
            host_ = host;
        }

        #region IEntryPoint
        public void Start()
        {
            if (!data_provider_.Init())
            {
                host_.MediaCenterEnvironment.Dialog(Localization.Instance.GetString(Localization.IDS_DVBLINK_LIB_LOAD_FAILED_MSG),
                    Localization.Instance.GetString(Localization.IDS_CAPTION_ERROR), DialogButtons.Ok, DVBLinkConstants.DIALOG_VISIBLE_TIMEOUT_SEC, true);
                return;
            }

            pipe_server_ = new PipeServer(DVBLinkConstants.DVBLINK_BACKEND_PIPE + Utils.GetPostfix(host_.MediaCenterEnvironment.Capabilities), OnPipeCommand);
            pipe_server_.Start();
        }

        public void Stop()
        {
            if (pipe_server_ != null)
                pipe_server_.Stop();
            data_provider_.Term();
        }
        #endregion

        #region Pipe commands
        /// <summary>
        /// Fills the request in place with the reply. Yes/no answers are XML-serialized bools; a
        /// command that cannot be answered gets a failed reply carrying the error text.
        /// </summary>
        private void OnPipeCommand(object sender, PipeData data)
        {
            string request = data.DataString;
            string response = string.Empty;
            bool success = true;
            switch (data.Command)
            {
                case DVBLinkConstants.COMMAND_SYNC_CHANNELS:
                    response = Utils.XmlSerialize<bool>(!DVBLinkSettings.IsChannelSyncDisabled && data_provider_.SynchronizeChannels());
                    break;
                case DVBLinkConstants.COMMAND_IS_RECORDER:
                    response = Utils.XmlSerialize<bool>(data_provider_.IsDefaultRecorderSelected());
                    break;
                case DVBLinkConstants.COMMAND_SET_RECORDER:
                    response = Utils.XmlSerialize<bool>(data_provider_.SetDefaultRecorder(Utils.XmlDeserialize<bool>(request)));
                    break;
                case DVBLinkConstants.COMMAND_IS_PARENTAL_CONTROL:
                    response = Utils.XmlSerialize<bool>(data_provider_.IsParentalControlEnabled());
                    break;
                case DVBLinkConstants.COMMAND_SET_PARENTAL_CONTROL:
                    response = Utils.XmlSerialize<bool>(data_provider_.EnableParentalControl());
                    break;
                case DVBLinkConstants.COMMAND_RESET_PARENTAL_CONTROL:
                    response = Utils.XmlSerialize<bool>(data_provider_.DisableParentalControl(Utils.XmlDeserialize<string>(request)));
                    break;
                case DVBLinkConstants.COMMAND_GET_SERVER_ADDRESS:
                    success = data_provider_.GetServerAddress(out response);
                    break;
                case DVBLinkConstants.COMMAND_GET_OBJECT:
                    success = data_provider_.GetObject(request, out response);
                    break;
                case DVBLinkConstants.COMMAND_REMOVE_OBJECT:
                    response = Utils.XmlSerialize<bool>(data_provider_.RemoveObject(request));
                    break;
                case DVBLinkConstants.COMMAND_STOP_RECORDING:
                    response = Utils.XmlSerialize<bool>(data_provider_.StopRecording(request));
                    break;
                default:
                    success = false;
                    response = Localization.Instance.GetString(Localization.IDS_DVBLINK_NOT_IMPLEMENTED_MSG);
                    break;
            }
            if (!success && response.Length == 0)
                response = Localization.Instance.GetString(Localization.IDS_DVBLINK_INVALID_RESPONSE_MSG);
            data.Success = success;
            data.DataString = response;
        }
        #endregion
    }
}
