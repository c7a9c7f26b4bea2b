/*
 * Holds a page's content list and raises the "Content" property change only when a different list
 * instance is assigned.
 */
using System.Collections.Generic;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Hosting;
using System.Collections;

namespace DVBLinkFrontend
{
    public class ContentPage : ModelItem
    {
        private IList content_;

        public IList Content
        {
            get { return content_; }
            set { if (content_ != value) { content_ = value; FirePropertyChanged("Content"); } }
        }
    }
}
