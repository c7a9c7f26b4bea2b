// Stand-in helper of the Media Center host: fills the object store from a plain guide file, as the
// host's own guide database would hold it. One item a line, fields separated by '|':
//   group|<name>                         an enabled device group; the tuners below belong to it
//   tuner|<name>                         a tuner of the group with its scanned lineup
//   channel|<call sign>|<number>|<freq>  a channel of the lineup above; in a scanned lineup it is
//                                        tuned by its tuner at that frequency and has its own service
//   guide|<name>                         a guide-service lineup of a region; its channels are of that type
//   merged|<name>                        the group's merged lineup, one merged channel for each
//                                        scanned channel of its tuners, taking that channel's service
//   setting|<registry path>|<key>|<value>  a recorder setting in the host's registry
// Blank lines and lines starting with '#' are skipped.
using System;
using System.IO;
using System.Linq;
using Microsoft.MediaCenter.Pvr;
using Microsoft.MediaCenter.Store;

namespace Microsoft.MediaCenter.Guide
{
    public static class GuideFile
    {
        public static void Load(ObjectStore store, string path)
        {
            Load(store, File.ReadAllLines(path));
        }

        public static void Load(ObjectStore store, string[] lines)
        {
            store.Clear();
            DeviceGroup group = null;
            Device tuner = null;
            Lineup lineup = null;
            foreach (string line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] f = line.Split('|');
                switch (f[0])
                {
                    case "group":
                        group = Add(store, new DeviceGroup());
                        group.IsEnabled = true;
                        break;
                    case "tuner":
                        tuner = Add(store, new Device());
                        tuner.Name = f[1];
                        tuner.ScanDeviceConfig.PeriodicScanOptions = InbandLoaderOptions.Periodic;
                        lineup = tuner.ScannedLineup = Add(store, new Lineup());
                        lineup.Name = f[1];
                        group.Devices.Add(tuner);
                        break;
                    case "guide":
                        tuner = null;
                        lineup = Add(store, new Lineup());
                        lineup.Name = f[1];
                        Region region = Add(store, new Region());
                        region.Lineups.Add(lineup);
                        break;
                    case "channel":
                        Channel channel = Add(store, new Channel());
                        channel.CallSign = f[1];
                        channel.Number = channel.OriginalNumber = int.Parse(f[2]);
                        channel.Lineup = lineup;
                        channel.ChannelType = tuner == null ? ChannelType.Wmis : ChannelType.Scanned;
                        channel.Service = Add(store, new Service());
                        channel.Service.Name = f[1];
                        if (tuner != null)
                        {
                            TuningInfo tuning = Add(store, new TuningInfo());
                            tuning.Device = tuner;
                            tuning.Frequency = int.Parse(f[3]);
                            channel.TuningInfos.Add(tuning);
                        }
                        break;
                    case "merged":
                        MergedLineup merged = group.Lineup = Add(store, new MergedLineup());
                        merged.Name = f[1];
                        foreach (Device device in group.Devices)
                            foreach (Channel scanned in device.ScannedLineup.GetChannels())
                            {
                                MergedChannel merged_channel = Add(store, new MergedChannel());
                                merged_channel.CallSign = scanned.CallSign;
                                merged_channel.Number = merged_channel.OriginalNumber = scanned.Number;
                                merged_channel.ChannelType = ChannelType.BroadcastService;
                                merged_channel.Lineup = merged;
                                merged_channel.PrimaryChannel = scanned;
                                merged_channel.Service = scanned.Service;
                            }
                        break;
                    case "setting":
                        lock (Settings.Registry)
                        {
                            if (!Settings.Registry.ContainsKey(f[1]))
                                Settings.Registry[f[1]] = new System.Collections.Generic.Dictionary<string, object>();
                            Settings.Registry[f[1]][f[2]] = f[3];
                        }
                        break;
                    default:
                        throw new FormatException("unknown guide line: " + line);
                }
            }
        }

        private static T Add<T>(ObjectStore store, T stored_object) where T : StoredObject
        {
            store.Add(stored_object);
            return stored_object;
        }
    }
}
