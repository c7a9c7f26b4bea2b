/*
 * Reads and edits the platform's default PVR object store, which every method shares through
 * objectStore_. Devices are found by name inside enabled device groups, and their channels come
 * from each device's scanned lineup. Lineup ids come from the first enabled group or from all
 * regions. Each lookup of a stored object by id goes through GetStoredObject, which turns a
 * missing id, a store error or a wrong type into default(T). Callers test for null and fall back
 * to empty lists, 0, an empty string or a blank MCChannel instead of throwing.
 */
using System;
using System.Collections.Generic;
using Microsoft.MediaCenter.Store;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Pvr;
using Microsoft.MediaCenter;

namespace DVBLinkBackend
{
    static class MCDataBaseHelper
    {
        /// <summary>
        /// Taken once when the class is first used and shared by every method below.
        /// </summary>
        private static ObjectStore objectStore_ = Microsoft.MediaCenter.Pvr.Util.DefaultObjectStore;
        public static ObjectStore MCObjectStore { get { return objectStore_; } }

        private static readonly string MCPROGRAM_ID_FORMAT = "!MCProgram!{0}!{1}!{2}";
        private static readonly string DVBLINK_SERVICE_FORMAT = "!DVBLinkService!{0}";

        public static void StartIndexer()
        {
            // The helper is created only for this notification and is disposed when the using
            // block ends.
            using (WDSHelper wds = new WDSHelper())
            {
                wds.NotifyIndexerItemsChanged();
            }
        }

        public static UId GetDVBLinkServiceUId(long merged_channel_id)
        {
            // FindOrCreate keys the UId on the formatted string, so merged channel 42 gives
            // "!DVBLinkService!42". The same id therefore maps to the same key on every call.
            return objectStore_.UIds.FindOrCreate(String.Format(DVBLINK_SERVICE_FORMAT, merged_channel_id));
        }

        /// <summary>
        /// The name test is a case-sensitive substring match. Devices in groups that are not
        /// enabled are never considered.
        /// </summary>
        public static List<long> FindDVBLinkDevices(string name)
        {
            List<long> device_id_list = new List<long>();
            DeviceGroups device_groups = new DeviceGroups(objectStore_);
            foreach (DeviceGroup group in device_groups)
            {
                //Check if they are enabled
                if (group.IsEnabled == true)
                {
                    foreach (Device device in group.Devices)
                    {
                        if (device.Name.Contains(name))
                            device_id_list.Add(device.Id);
                    }
                }
            }

            return device_id_list;
        }

        public static void DisableBackgroundScan(long device_id)
        {
            Device device = GetStoredObject<Device>(device_id);
            // An id that does not resolve to a Device is ignored silently.
            if (device != null)
            {
                // disable the scan
                device.ScanDeviceConfig.PeriodicScanOptions = InbandLoaderOptions.None;
                // Both the scan configuration and the device are updated, so the change is written
                // back to the store.
                device.ScanDeviceConfig.Update();
                device.Update();
            }
        }

        public static bool IsBackgroundScanEnabled(long deviceId)
        {
            bool result = false;
            // A device that cannot be found counts as having background scan off.
            Device device = GetStoredObject<Device>(deviceId);
            // checks whether background scan enabled or not for given device
            if (device != null && device.ScanDeviceConfig.PeriodicScanOptions != InbandLoaderOptions.None)
                result = true;

            return result;
        }

        /// <summary>
        /// Merges the channels of all the given devices in first-seen order and drops ids that
        /// several devices share. The Contains check scans the list linearly for each channel.
        /// </summary>
        public static List<long> GetDVBLinkChannels(List<long> dvblink_devices)
        {
            List<long> channels = new List<long>();

            foreach (long device_id in dvblink_devices)
            {
                List<long> device_channels = GetDeviceChannels(device_id);
                foreach (long channel_id in device_channels)
                {
                    if (!channels.Contains(channel_id))
                        channels.Add(channel_id);
                }
            }

            return channels;
        }

        public static List<long> GetMergedChannels(long lineup_id)
        {
            List<long> channels = new List<long>();
            // An unknown lineup id gives an empty list.
            MergedLineup lineup = GetStoredObject<MergedLineup>(lineup_id);
            if (lineup != null)
            {
                List<Channel> merged_channels = lineup.GetGridChannels();
                foreach (Channel merged_channel in merged_channels)
                {
                    // Only these channel types are kept. A channel of any other type in the grid
                    // is left out of the result.
                    if (merged_channel.ChannelType == ChannelType.BroadcastService ||
                        merged_channel.ChannelType == ChannelType.AvPlayback     ||
                        merged_channel.ChannelType == ChannelType.DataService    ||
                        merged_channel.ChannelType == ChannelType.PayPerView     ||
                        merged_channel.ChannelType == ChannelType.MusicService   ||
                        merged_channel.ChannelType == ChannelType.Unknown)
                        channels.Add(merged_channel.Id); 
                }
            }

            return channels;
        }

        public static List<long> GetDeviceChannels(long device_id)
        {
            List<long> channels = new List<long>();
            Device device = GetStoredObject<Device>(device_id);
            if (device != null)
            {
                // Only the device's scanned lineup is read. A device without one gives an empty
                // list.
                Lineup scan_lineup = device.ScannedLineup;
                if (scan_lineup != null)
                {
                    Channel[] scan_channel = scan_lineup.GetChannels();
                    foreach (Channel one_scan_channel in scan_channel)
                    {
                        if (one_scan_channel.TuningInfos != null)
                        {
                            foreach (TuningInfo tune in one_scan_channel.TuningInfos)
                            {
                                // A channel counts when any of its tuning infos points at this
                                // device. The break stops after the first match, so each channel
                                // is added once.
                                if (tune.Device.Id == device_id)
                                {
                                    channels.Add(one_scan_channel.Id);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return channels;
        }

        /// <summary>
        /// Uses the first enabled group in the store's enumeration order. Returns 0 when no group
        /// is enabled or that group has no lineup.
        /// </summary>
        public static long GetMainLineup()
        {
            long mainLineupId = 0;
            DeviceGroups deviceGroups = new DeviceGroups(objectStore_);
            DeviceGroup mainDeviceGroup = null;
            //Get the main lineup device group
            foreach (DeviceGroup group in deviceGroups)
            {
                //Check if they are enabled
                if (group.IsEnabled == true)
                {
                    mainDeviceGroup = group;
                    break;
                }
            }

            if (mainDeviceGroup != null)
            {
                if(mainDeviceGroup.Lineup != null)
                    mainLineupId = mainDeviceGroup.Lineup.Id;
            }
            return mainLineupId;
        }

        /// <summary>
        /// Collects every lineup of every region, with no filtering and no duplicate check.
        /// </summary>
        public static List<long> GetWmisLineups()
        {
            List<long> lineups = new List<long>();

            Regions regions = new Regions(objectStore_);
            foreach (Region region in regions)
            {
                if (region.Lineups != null)
                {
                    foreach (Lineup lineup in region.Lineups)
                    {
                        lineups.Add(lineup.Id);
                    }
                }
            }
            return lineups;
        }

        public static string GetLineupName(long lineup_id)
        {
            string name = String.Empty;
            Lineup lineup = GetStoredObject<Lineup>(lineup_id);
            if (lineup != null)
            {
                name = lineup.Name;
            }
            // Returns an empty string when the id does not resolve to a Lineup.
            return name;
        }

        public static List<long> GetLineupChannels(long lineup_id)
        {
            List<long> channels = new List<long>();
            Lineup lineup = GetStoredObject<Lineup>(lineup_id);
            // An unknown id gives an empty list. Otherwise every channel of the lineup is returned
            // whatever its type, unlike GetMergedChannels.
            if (lineup != null)
                foreach (Channel channel in lineup.GetChannels())
                {
                    channels.Add(channel.Id);
                }
            return channels;
        }

        public static MCChannel GetChannelParams(long channel_id)
        {
            // Always returns an object. When the id is not a Channel, its fields, ID included,
            // keep MCChannel's initial values.
            MCChannel channel = new MCChannel();
            Channel mc_channel = GetStoredObject<Channel>(channel_id);
            if (mc_channel != null)
            {
                channel.ID = channel_id;
                // The channel's call sign is used as its name.
                channel.Name = mc_channel.CallSign;
                channel.Number = mc_channel.Number;
                channel.Subnumber = mc_channel.SubNumber;
            }
            return channel;
        }

        /// <summary>
        /// Returns default(T), which is null for the class types requested here, when the store
        /// indexer throws or the object found is not a T.
        /// </summary>
        public static T GetStoredObject<T>(long object_id)
        {
            T result = default(T);
            try
            {
                object mc_object = objectStore_[object_id];
                if (mc_object is T)
                    result = (T)mc_object;
            }
            catch { result = default(T); }
            return result;
        }
    }
}
