/*
 * Selectable filter option carrying an integer ID; BaseItemsExperience casts the chosen ID to
 * GalleryItemType to set the item size.
 */
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Hosting;

namespace DVBLinkFrontend
{
    internal class Filter : ModelItem
    {
        private int id_;

        public Filter(IModelItemOwner owner, string description, int id): base(owner, description)
        {
            id_ = id;
        }
    
        public int ID
        {
            get { return id_; }
            set { id_ = value; }
        }
    }
}
