/*
 * Drives the add-in's configuration pages. As the entry point it opens the main page, and the
 * markup on each page calls MenuProcessing with that page's label and the text of the clicked
 * button, which selects a command. Commands go to the backend through one PipeClientWrapper as
 * XML-serialized values. The boolean replies choose which localized status text is set on
 * RecorderSettingsMessage or ParentalControlMessage, whose setters notify the bound markup. Every
 * page opens with the same properties_ dictionary, and exceptions from any command, pipe failures
 * included, are caught in MenuProcessing or OnPincodeEntered and shown as an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DVBLink.Common;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Pvr;

namespace DVBLinkBackend
{
    /// <summary>
    /// ModelItem lets page markup bind to the [MarkupVisible] members below, and IEntryPoint gives
    /// the host Start and Stop.
    /// </summary>
    public class Configurator : ModelItem, IEntryPoint
    {
        /// <summary>
        /// The markup passes one of these labels as the first argument of MenuProcessing. A page
        /// whose label matches none of them falls into the not-implemented branch.
        /// </summary>
        private static readonly string MAIN_PAGE_LABEL = "main_page";
        private static readonly string RECORDER_PAGE_LABEL = "recorder_page";
        private static readonly string PARENTAL_PAGE_LABEL = "parental_page";

        private AddInHost host_ = null;
        private HistoryOrientedPageSession session_ = null;
        /// <summary>
        /// Handed to every GoToPage call. It holds this object under the key "Application", so each
        /// page receives the same model.
        /// </summary>
        private Dictionary<string, object> properties_ = null;
        /// <summary>
        /// Created once in the constructor and reused by every command. Each command still opens
        /// its own pipe connection through it.
        /// </summary>
        private PipeClientWrapper pipe_client_ = null;

        /// <summary>
        /// Backing fields for the two status messages. They stay null until the matching page is
        /// first opened and queried.
        /// </summary>
        private string recorder_settings_ = null;
        private string parental_control_ = null;

        #region Markup

        /* Page visible stuff */

        [MarkupVisible]
        private string Title { get { return Localization.Instance.GetString(Localization.IDS_ADDIN_TITLE); } }
        [MarkupVisible]
        private string SyncChannelsButtonName { get { return Localization.Instance.GetString(Localization.IDS_SYNC_CHANNELS_MENU_NAME); } }
        [MarkupVisible]
        private string RecorderSettingsButtonName { get { return Localization.Instance.GetString(Localization.IDS_REC_SETTINGS_MENU_NAME); } }
        [MarkupVisible]
        private string ParentalControlButtonName { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_CONTROL_MENU_NAME); } }
        [MarkupVisible]
        private string RecorderSettingsTitle { get { return Localization.Instance.GetString(Localization.IDS_REC_SETTINGS_MENU_NAME).ToUpper(); } }
        /// <summary>
        /// The setter raises a change notification only when the text actually differs, so the
        /// bound page redraws only on a real change.
        /// </summary>
        [MarkupVisible]
        private string RecorderSettingsMessage { get { return recorder_settings_; } set { if (recorder_settings_ != value) { recorder_settings_ = value; FirePropertyChanged("RecorderSettingsMessage"); } } }
        [MarkupVisible]
        private string RecorderDefaultButtonName { get { return Localization.Instance.GetString(Localization.IDS_REC_SET_DEFAULT_MENU_NAME); } }
        [MarkupVisible]
        private string RecorderResetButtonName { get { return Localization.Instance.GetString(Localization.IDS_REC_RESET_MENU_NAME); } }
        [MarkupVisible]
        private string ParentalControlTitle { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_CONTROL_MENU_NAME).ToUpper(); } }
        [MarkupVisible]
        private string ParentalControlMessage { get { return parental_control_; } set { if (parental_control_ != value) { parental_control_ = value; FirePropertyChanged("ParentalControlMessage"); } } }
        [MarkupVisible]
        private string ParentalLockButtonName { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_LOCK_MENU_NAME); } }
        [MarkupVisible]
        private string ParentalUnlockButtonName { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_UNLOCK_MENU_NAME); } }
        [MarkupVisible]
        private string ParentalPinCodeTitle { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_PINCODE_TITLE_MSG).ToUpper(); } }
        [MarkupVisible]
        private string ParentalPinCodeMessage { get { return Localization.Instance.GetString(Localization.IDS_PARENTAL_PINCODE_MSG); } }
        #endregion

        /// <summary>
        /// Sets up all the state that Start and every command rely on: the session used for
        /// navigation, the host used for dialogs, and the pipe client. The pipe name is the backend
        /// pipe constant with a postfix that Utils.GetPostfix derives from the host's capabilities.
        /// </summary>
        public Configurator(HistoryOrientedPageSession session, AddInHost host)
        {
            // Unrestrict resource manager
            Utils.Unrestrict();

            session_ = session;
            host_ = host;
            properties_ = new Dictionary<string, object>();
            properties_["Application"] = this;

            pipe_client_ = new PipeClientWrapper(DVBLinkConstants.DVBLINK_BACKEND_PIPE + Utils.GetPostfix(host_.MediaCenterEnvironment.Capabilities));
        }

        #region IEntryPoint
        public void Start()
        {
            // Opening the main page is the only action at start. No pipe call happens until a
            // button is pressed.
            ShowMainPage();
        }

        /// <summary>
        /// Nothing is held open between commands, because PipeClientWrapper connects anew for each
        /// call.
        /// </summary>
        public void Stop()
        {
        }
        #endregion

        #region Markup processing
        /// <summary>
        /// Dispatches a click. The command text is compared with the same localized strings the
        /// button names are built from, so the labels and the dispatch agree in every language. A
        /// known page with an unrecognised command does nothing. An unknown page throws the
        /// not-implemented message. Every exception, whether from a command or from the pipe, ends
        /// here in an error dialog instead of reaching the host.
        /// </summary>
        [MarkupVisible]
        private void MenuProcessing(string clicked_text, string command)
        {
            // iterate over signals and launch appropriate command
            try
            {
                if (MAIN_PAGE_LABEL == clicked_text) // process main page
                {
                    if (Localization.Instance.GetString(Localization.IDS_SYNC_CHANNELS_MENU_NAME) == command)
                    {
                        SynchronizeChannels();
                    }
                    else if (Localization.Instance.GetString(Localization.IDS_REC_SETTINGS_MENU_NAME) == command)
                    {
                        ShowRecorderPage();
                    }
                    else if (Localization.Instance.GetString(Localization.IDS_PARENTAL_CONTROL_MENU_NAME) == command)
                    {
                        ShowParentalPage();
                    }
                }
                else if (RECORDER_PAGE_LABEL == clicked_text) // process recorder page
                {
                    if (Localization.Instance.GetString(Localization.IDS_REC_SET_DEFAULT_MENU_NAME) == command)
                    {
                        // The default button sends reset false, and the reset button below sends
                        // true. What each value does is decided by the backend.
                        SetDefaultRecording(false);
                    }
                    else if (Localization.Instance.GetString(Localization.IDS_REC_RESET_MENU_NAME) == command)
                    {
                        SetDefaultRecording(true);
                    }
                }
                else if (PARENTAL_PAGE_LABEL == clicked_text) // process parental page
                {
                    if (Localization.Instance.GetString(Localization.IDS_PARENTAL_LOCK_MENU_NAME) == command)
                    {
                        EnableParentalControl();
                    }
                    else if (Localization.Instance.GetString(Localization.IDS_PARENTAL_UNLOCK_MENU_NAME) == command)
                    {
                        // Unlock only opens the PIN page. The state changes later, in
                        // OnPincodeEntered, once a PIN is submitted.
                        ShowParentalUnlockPage();
                    }
                }
                else
                {
                    throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_NOT_IMPLEMENTED_MSG));
                }
            }
            catch (Exception e)
            {
                MessageBoxShow(e.Message, Localization.Instance.GetString(Localization.IDS_CAPTION_ERROR));
            }
        }
        #endregion

        #region UI
        /// <summary>
        /// With a null session nothing opens and no error is shown. The other Show methods behave
        /// the same way.
        /// </summary>
        private void ShowMainPage()
        {
            if (session_ != null)
            {
                session_.GoToPage("resx://DVBLinkBackend/DVBLinkBackend.Resources/MainPage", properties_);
            }
        }

        private void ShowRecorderPage()
        {
            if (session_ != null)
            {
                session_.GoToPage("resx://DVBLinkBackend/DVBLinkBackend.Resources/Recorder", properties_);
                // This runs after navigation. If the status query throws, the recorder page stays
                // open with an error dialog over it and its message unchanged.
                UpdateRecorderPage();
            }
        }

        /// <summary>
        /// Asks the backend on every call rather than caching the answer, so the text reflects the
        /// state after SetDefaultRecording.
        /// </summary>
        private void UpdateRecorderPage()
        {
            if (IsDefaultRecorder())
            {
                RecorderSettingsMessage = Localization.Instance.GetString(Localization.IDS_MCE_USED_AS_DEFAULT_RECORDER_MSG);
            }
            else
            {
                RecorderSettingsMessage = Localization.Instance.GetString(Localization.IDS_MCE_NOT_USED_AS_DEFAULT_RECORDER_MSG);
            }
        }

        private void ShowParentalPage()
        {
            if (session_ != null)
            {
                session_.GoToPage("resx://DVBLinkBackend/DVBLinkBackend.Resources/ParentalControl", properties_);
                // Same order as on the recorder page: navigate first, then query the lock state
                // and set the bound message.
                UpdateParentalPage();
            }
        }

        private void UpdateParentalPage()
        {
            if (IsChildProtectionEnabled())
            {
                ParentalControlMessage = Localization.Instance.GetString(Localization.IDS_PARENTAL_LOCK_IS_ENABLED_MSG);
            }
            else
            {
                ParentalControlMessage = Localization.Instance.GetString(Localization.IDS_PARENTAL_LOCK_IS_DISABLED_MSG);
            }
        }

        private void ShowParentalUnlockPage()
        {
            if (session_ != null)
            {
                session_.GoToPage("resx://DVBLinkBackend/DVBLinkBackend.Resources/ParentalUnlock", properties_);
            }
        }
        #endregion

        #region Page commands
        /// <summary>
        /// CommandExecute returns only after a reply for this same command with Success set, and
        /// throws otherwise, so data is non-null below. A false reply becomes an exception that
        /// MenuProcessing shows as an error. A true reply shows an information dialog.
        /// </summary>
        private void SynchronizeChannels()
        {
            PipeData data = null;
            pipe_client_.CommandExecute(DVBLinkConstants.COMMAND_SYNC_CHANNELS, string.Empty, out data);

            bool sync_result = Utils.XmlDeserialize<bool>(data.DataString);
            if (sync_result == false)
            {
                throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_SYNCHRONIZE_CHANNELS_DISABLED_MSG));
            }
            else
            {
                MessageBoxShow(Localization.Instance.GetString(Localization.IDS_DVBLINK_SYNCHRONIZE_CHANNELS_MSG), Localization.Instance.GetString(Localization.IDS_CAPTION_INFORMATION));
            }
        }

        /// <summary>
        /// reset is sent as an XML-serialized bool. When the backend replies false, the page keeps
        /// its old message and no dialog appears.
        /// </summary>
        private void SetDefaultRecording(bool reset)
        {
            PipeData data = null;
            pipe_client_.CommandExecute(DVBLinkConstants.COMMAND_SET_RECORDER, Utils.XmlSerialize<bool>(reset), out data);

            bool result = Utils.XmlDeserialize<bool>(data.DataString);
            if (result)
            {
                UpdateRecorderPage();
            }
        }

        /// <summary>
        /// The reply's DataString holds an XML-serialized bool, which is returned as is.
        /// </summary>
        private bool IsDefaultRecorder()
        {
            PipeData data = null;
            pipe_client_.CommandExecute(DVBLinkConstants.COMMAND_IS_RECORDER, string.Empty, out data);
            return Utils.XmlDeserialize<bool>(data.DataString);
        }

        private bool IsChildProtectionEnabled()
        {
            PipeData data = null;
            pipe_client_.CommandExecute(DVBLinkConstants.COMMAND_IS_PARENTAL_CONTROL, string.Empty, out data);
            return Utils.XmlDeserialize<bool>(data.DataString);
        }

        /// <summary>
        /// Sends an empty payload, since locking takes no PIN. On a false reply nothing changes on
        /// screen.
        /// </summary>
        private void EnableParentalControl()
        {
            PipeData data = null;
            pipe_client_.CommandExecute(DVBLinkConstants.COMMAND_SET_PARENTAL_CONTROL, string.Empty, out data);

            bool result = Utils.XmlDeserialize<bool>(data.DataString);
            if (result)
            {
                UpdateParentalPage();
            }
        }

        /// <summary>
        /// Sends the PIN as an XML-serialized string and returns the backend's verdict. A wrong PIN
        /// gives false, while pipe errors throw.
        /// </summary>
        private bool DisableParentalControl(string pincode)
        {
            PipeData data = null;
            pipe_client_.CommandExecute(DVBLinkConstants.COMMAND_RESET_PARENTAL_CONTROL, Utils.XmlSerialize<string>(pincode), out data);
            return Utils.XmlDeserialize<bool>(data.DataString);
        }

        /// <summary>
        /// Called from the PIN page. On success it leaves the PIN page first and then refreshes the
        /// status on the parental page. A pipe failure ends in an error dialog, as in MenuProcessing.
        /// </summary>
        [MarkupVisible]
        private void OnPincodeEntered(string pincode)
        {
            try
            {
                if (DisableParentalControl(pincode))
                {
                    session_.BackPage();
                    UpdateParentalPage();
                }
                else
                {
                    // The PIN page stays open after this warning, so the user can enter the PIN
                    // again.
                    MessageBoxShow(Localization.Instance.GetString(Localization.IDS_PARENTAL_PINCODE_ERROR_MSG), Localization.Instance.GetString(Localization.IDS_CAPTION_WARNING));
                }
            }
            catch (Exception e)
            {
                MessageBoxShow(e.Message, Localization.Instance.GetString(Localization.IDS_CAPTION_ERROR));
            }
        }

        /// <summary>
        /// Shows a modal dialog with only an Ok button, which closes by itself after
        /// DIALOG_VISIBLE_TIMEOUT_SEC seconds.
        /// </summary>
        private void MessageBoxShow(string text, string caption)
        {
            host_.MediaCenterEnvironment.Dialog(text, caption, DialogButtons.Ok, DVBLinkConstants.DIALOG_VISIBLE_TIMEOUT_SEC, true);
        }
        #endregion
    }
}
