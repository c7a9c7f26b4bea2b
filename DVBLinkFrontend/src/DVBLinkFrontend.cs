/*
 * Media Center add-in entry point. Initialize keeps the entry-point info, and Launch creates the
 * media library only when that info's ID matches a fixed identifier. The language must load before
 * the library starts, and Uninitialize stops the library if it was created.
 */
using System;
using System.Collections.Generic;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using DVBLink.Common;

namespace DVBLinkFrontend
{
    public class DVBLinkFrontend : IAddInModule, IAddInEntryPoint
    {
        /// <summary>
        /// Entry point object
        /// </summary>
        private IEntryPoint dvblink_;

        /// <summary>
        /// Add-In Information Dictionary
        /// </summary>
        private Dictionary<String, Object> entry_point_info_;

        /// <summary>
        /// Initialize Add-In and store provided data.
        /// </summary>
        public void Initialize(Dictionary<String, Object> appInfo, Dictionary<String, Object> entryPointInfo)
        {
            entry_point_info_ = entryPointInfo;
        }

        /// <summary>
        /// Cleanup Add-In
        /// </summary>
        public void Uninitialize()
        {
            // Launch may never have created the entry point, hence the null check.
            if (dvblink_ != null)
            {
                dvblink_.Stop();
            }
        }

        /// <summary>
        /// Creates Add-In Host and entry point experiences.
        /// </summary>
        /// <param name="host"></param>
        public void Launch(AddInHost host)
        {
            // Case-insensitive ID match; for any other entry point dvblink_ stays null and Launch
            // does nothing further.
            if (string.Compare((string)entry_point_info_["ID"], "{D2828050-9EB1-4994-B9F8-9037EA09DB36}", true) == 0)
            {
                //media library 
                dvblink_ = new MediaLibrary(new Microsoft.MediaCenter.Hosting.HistoryOrientedPageSession(), host);
            }
            if (dvblink_ != null)
            {
                // The library starts only after the language file loads. Otherwise an error dialog
                // is shown with texts from DVBLinkConstants rather than Localization, since no
                // localized strings are available.
                if (Localization.Instance.LoadLanguage())
                {
                    if (host != null && host.ApplicationContext != null)
                    {
                        host.ApplicationContext.SingleInstance = true;
                    }
                    dvblink_.Start();
                }
                else
                {
                    host.MediaCenterEnvironment.Dialog(DVBLinkConstants.ERROR_LANGUAGE_FILE, DVBLinkConstants.CAPTION_ERROR, DialogButtons.Ok, DVBLinkConstants.DIALOG_VISIBLE_TIMEOUT_SEC, true);
                }
            }
        } 
    }
}
