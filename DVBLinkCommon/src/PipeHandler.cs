/*
 * Callback signature that receives a PipeData response along with its sender.
 */
namespace DVBLink.Common
  {
  public delegate void PipeHandler(object sender, PipeData response);
  }
