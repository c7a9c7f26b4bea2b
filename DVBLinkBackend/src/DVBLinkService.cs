using Microsoft.MediaCenter.Store;

namespace DVBLinkBackend
{
    /// <summary>
    /// Stored record that keeps the TV server's EPG id of one merged channel; the channel reaches it
    /// through the unique id MCDataBaseHelper.GetDVBLinkServiceUId.
    /// </summary>
    public class DVBLinkService : StoredObject
    {
        public DVBLinkService(string epg_id)
        {
            EpgId = epg_id;
        }

        public string EpgId { get; set; }
    }

    public class DVBLinkServices : StoredObjects<DVBLinkService>
    {
        public DVBLinkServices(ObjectStore store) : base(store) { }
    }
}
