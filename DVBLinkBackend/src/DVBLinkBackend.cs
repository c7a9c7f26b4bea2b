/*
 * Serves as the Media Center add-in entry point. Initialize keeps the entry-point info, and Launch
 * reads its "Category" value to create either the background Backend or the page-based
 * Configurator. Launch then loads the language resources and starts the chosen object only if they
 * load, otherwise it shows an error dialog. Uninitialize stops whichever object Launch created.
 */
using System;
using System.ComponentModel;
using System.Web;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using System.Collections.Generic;
using DVBLink.Common;

namespace DVBLinkBackend
{
  public class DVBLinkBackend : IAddInModule, IAddInEntryPoint
  {    
    public DVBLinkBackend()
    {
    }

    #region IAddInModule Members

    public void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo)
    {
      //// initialize data required to run the backend
      entry_point_info_ = entryPointInfo;
    }

    public void Uninitialize()
    {
      if (dvblink_ != null)
        dvblink_.Stop();
    }

    #endregion

    #region IAddInEntryPoint Members

    public void Launch(AddInHost host)
    {      
      // The comparison ignores case, so "background" also matches. Any other value, including
      // another category name, gets the Configurator. This relies on Initialize having run first.
      if (String.Compare((String)entry_point_info_["Category"], "Background", true) == 0)
      {
        dvblink_ = new Backend(host);
      }
      else
      {
        dvblink_ = new Configurator(new HistoryOrientedPageSession(), host);
      }

      if (dvblink_ != null)
      {
        // initialize current language resource
        if (Localization.Instance.LoadLanguage())
        {
          dvblink_.Start();
        }
        else
        {
          // When loading fails, the object is still created but Start is never called.
          host.MediaCenterEnvironment.Dialog(
							 DVBLinkConstants.ERROR_LANGUAGE_FILE,
							 DVBLinkConstants.CAPTION_ERROR,
							 DialogButtons.Ok, DVBLinkConstants.DIALOG_VISIBLE_TIMEOUT_SEC, true);
        }
      }
    }

    #endregion

    private IEntryPoint dvblink_;
    private Dictionary<string, object> entry_point_info_;
  }
}
