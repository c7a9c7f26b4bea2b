/*
 * Content page with a filter Choice, re-raising the choice's ChosenChanged as its own
 * ActiveFilterChanged with the page as sender.
 */
using System;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Hosting;

namespace DVBLinkFrontend
{
    public class FilteredContentPage : ContentPage
    {
        private Choice filters_;

        public event EventHandler ActiveFilterChanged;

        public virtual  Choice Filters
        {
            get { return filters_; }
            // Moves the ChosenChanged subscription from the old choice to the new one so only the
            // current choice drives the event, then raises ActiveFilterChanged once for the
            // assignment itself, even when the new value is null.
            set
            {
                if (filters_ != value)
                {
                    if (filters_ != null)
                    {
                        filters_.ChosenChanged -= new EventHandler(OnActiveFilterChanged);
                    }
                    filters_ = value;
                    if (filters_ != null)
                    {
                        //attach updating property
                        filters_.ChosenChanged += new EventHandler(OnActiveFilterChanged);
                    }
                    OnActiveFilterChanged(filters_, EventArgs.Empty);
                    FirePropertyChanged("Filters");
                }
            }
        }

        virtual protected void OnActiveFilterChanged(object sender, EventArgs args)
        {
            if (ActiveFilterChanged != null)
            {
                ActiveFilterChanged(this, EventArgs.Empty);
            }
        }
    }
}
