/*
 * Checks how the background service imports the test guide data into the Media Center object
 * store. Programmes go into schedule entries, merged channels take their primary channel from
 * guide services, old entries are removed, and tuners receive their scan options. Each test
 * installs the environment with guide data, launches the service (which imports once), and then
 * reads the store through the helpers. Some tests then edit the data files and send sync_channels
 * to import again and compare. The store is shared state: a test can add entries before the launch
 * and see how the import treats them.
 */
using System;
using System.IO;
using System.Linq;
using DVBLinkBackend;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Store;
using Xunit;

namespace DVBLink.Tests
{
    public class GuideImportTests
    {
        private static ObjectStore Store { get { return Microsoft.MediaCenter.Pvr.Util.DefaultObjectStore; } }

        /// <summary>
        /// Single throws unless exactly one merged channel has the call sign.
        /// </summary>
        public static MergedChannel Merged(string call_sign)
        {
            return Store.All<MergedChannel>().Single(c => c.CallSign == call_sign);
        }

        private static ScheduleEntry[] Entries(string call_sign)
        {
            return Merged(call_sign).Service.ScheduleEntries.ToArray();
        }

        private static string EpgId(string call_sign)
        {
            // The service object is found through a UId key built from the merged channel's Id.
            // For example, Id 42 gives "!DVBLinkService!42".
            return ((DVBLinkService)Store.UIds.FindOrCreate("!DVBLinkService!" + Merged(call_sign).Id).Target).EpgId;
        }

        private static void ChangeData(string name, string from, string to)
        {
            // A plain text replacement on the data file. If the text is not found, the file is
            // rewritten unchanged.
            string path = Path.Combine(TestEnvironment.DataDirectory, name);
            File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
        }

        [Fact]
        public void ProgrammesLandInTheChannelsOwnService()
        {
            TestEnvironment.InstallWithGuide();
            // The indexing notification counter is recorded before the launch so the import can be
            // shown to raise exactly one notification.
            int indexed = WDSHelper.NotificationCount;
            using (AddIn service = AddIn.BackgroundService())
            {
                ScheduleEntry[] one = Entries("ONE");
                Assert.Equal(new[] { "Morning News", "Cooking Show", "Evening Film" }, one.Select(e => e.Program.Title));
                Assert.Equal("epg_one", EpgId("ONE"));
                Assert.Equal(new[] { "Kids Cartoons", "Football Live" }, Entries("TWO").Select(e => e.Program.Title));
                Assert.Empty(Entries("LOCAL"));

                // The current UTC hour with minutes and seconds dropped, converted to local time,
                // is where the first programme must start.
                DateTime hour = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, 0, 0).ToLocalTime();
                Program news = one[0].Program;
                Assert.Equal(hour, one[0].StartTime);
                Assert.Equal(TimeSpan.FromHours(1), one[0].Duration);
                Assert.True(one[0].IsHdtv);
                Assert.Equal("The news of the morning", news.Description);
                Assert.Equal("Monday edition", news.EpisodeTitle);
                Assert.Equal(new[] { "Ann Anchor", "Bob Reporter" }, news.ActorRoles.Select(r => r.Person.Name).OrderBy(n => n));
                Assert.Equal("Dan Director", news.DirectorRoles.Single().Person.Name);
                Assert.Equal(new[] { "news", "live" }, news.Keywords.Select(k => k.Word));
                Assert.Equal(6, news.HalfStars);
                Assert.True(news.IsNews && news.IsSeries);
                Assert.Equal("Morning News", news.Series.Title);

                Assert.True(one[1].IsRepeat);
                // The repeat carries an original airdate eight days before its showing.
                Assert.Equal(one[1].StartTime.AddDays(-8), one[1].Program.OriginalAirdate);
                Assert.True(one[2].Program.IsMovie && !one[2].Program.IsSeries);

                // Sorting by name makes the order of the two tuners predictable: the first gets
                // periodic scans and the second none.
                Device[] tuners = Store.All<Device>().OrderBy(d => d.Name).ToArray();
                Assert.Equal(InbandLoaderOptions.Periodic, tuners[0].ScanDeviceConfig.PeriodicScanOptions);
                Assert.Equal(InbandLoaderOptions.None, tuners[1].ScanDeviceConfig.PeriodicScanOptions);
                Assert.Equal(indexed + 1, WDSHelper.NotificationCount);
            }
        }

        [Fact]
        public void ASecondImportReplacesChangedProgrammesAndKeepsTheOthers()
        {
            TestEnvironment.InstallWithGuide();
            using (AddIn service = AddIn.BackgroundService())
            {
                ScheduleEntry morning = Entries("ONE")[0];
                ChangeData("epg/474000.xml", "<name>Cooking Show</name>", "<name>Baking Show</name>");
                // The entry that starts 5400 s in shrinks from 5400 to 3600 s, while the title
                // edit renames the second programme.
                ChangeData("epg/474000.xml", "<start_time>+5400</start_time><duration>5400</duration>", "<start_time>+5400</start_time><duration>3600</duration>");
                Assert.True(AddIn.SendForBool("sync_channels"));

                ScheduleEntry[] one = Entries("ONE");
                Assert.Equal(new[] { "Morning News", "Baking Show", "Evening Film" }, one.Select(e => e.Program.Title));
                // The unchanged morning entry must be the same object after the re-import, not a
                // rebuilt copy.
                Assert.Same(morning, one[0]);
                Assert.Equal(TimeSpan.FromHours(1), one[2].Duration);
                // Exactly three entries remain on the service, so the replaced programme leaves no
                // duplicate behind.
                Assert.Equal(3, Store.All<ScheduleEntry>().Count(e => e.Service != null && e.Service == Merged("ONE").Service));
            }
        }

        [Fact]
        public void EntriesMoreThanADayOldAreRemoved()
        {
            TestEnvironment.InstallWithGuide();
            Service listings = Merged("ONE").Service;
            // The cutoff is one day, so the entries at 3 days and 27 hours go and the one at 12
            // hours stays.
            AddEntry(listings, "Old Show", DateTime.Now.AddDays(-3));
            AddEntry(listings, "Yesterday's Show", DateTime.Now.AddHours(-27));
            ScheduleEntry recent = AddEntry(listings, "Recent Show", DateTime.Now.AddHours(-12));
            using (AddIn service = AddIn.BackgroundService())
            {
                // The detached entry and its cleared programme are taken again for new listings.
                Assert.DoesNotContain(Entries("ONE"), e => e.StartTime < DateTime.Now.AddDays(-1));
                Assert.DoesNotContain(Store.All<Program>(), p => p.Title == "Old Show" || p.Title == "Yesterday's Show");
                Assert.Same(listings, recent.Service);
                Assert.Equal("Recent Show", recent.Program.Title);
            }
        }

        private static ScheduleEntry AddEntry(Service listings, string title, DateTime start)
        {
            Program program = new Program();
            program.Title = title;
            Store.Add(program);
            ScheduleEntry entry = new ScheduleEntry(program, listings, start, TimeSpan.FromHours(1), 1, 1);
            Store.Add(entry);
            return entry;
        }

        [Fact]
        public void AnEpgIdNamingAGuideServiceChannelMapsTheChannelUntilItNoLongerDoes()
        {
            TestEnvironment.InstallWithGuide();
            using (AddIn service = AddIn.BackgroundService())
            {
                MergedChannel three = Merged("THREE");
                // The scanned channel is the non-merged channel with the same call sign. The
                // merged channel keeps it as a secondary while a guide service channel is primary.
                Channel scanned = Store.All<Channel>().Single(c => c.CallSign == "THREE" && !(c is MergedChannel));
                Assert.Equal("G-THREE", three.PrimaryChannel.CallSign);
                Assert.Equal(new[] { scanned }, three.SecondaryChannels);
                Assert.Same(three.PrimaryChannel.Service, three.Service);
                // The primary channel's lineup must be registered on the DVBLink device.
                Assert.Contains(three.PrimaryChannel.Lineup, Store.All<Device>().Single(d => d.Name.Contains("DVBLink")).WmisLineups);

                // Pointing the ID file at a plain EPG ID instead of the guide service channel
                // makes the next sync restore the scanned channel as primary and drop the
                // secondary.
                ChangeData("epg/490000.id", "GuideService/G-THREE", "epg_three");
                Assert.True(AddIn.SendForBool("sync_channels"));
                Assert.Same(scanned, three.PrimaryChannel);
                Assert.Empty(three.SecondaryChannels);
                Assert.Equal("THREE", three.CallSign);
                Assert.Equal("epg_three", EpgId("THREE"));
            }
        }

        [Fact]
        public void TheServerGetsTheGuideServiceChannelsOnlyWhileItAsks()
        {
            TestEnvironment.InstallWithGuide();
            using (AddIn service = AddIn.BackgroundService())
            {
                Assert.Equal("0", TestEnvironment.ReadData("epg_needed.txt"));
                string sent = TestEnvironment.ReadData("epg_channels.xml");
                // The list sent to the server holds only guide service channels, not scanned ones
                // such as ONE.
                Assert.Contains("<channel_name>G-THREE</channel_name>", sent);
                Assert.Contains("<channel_name>G-FOUR</channel_name>", sent);
                Assert.DoesNotContain("<channel_name>ONE</channel_name>", sent);

                File.Delete(Path.Combine(TestEnvironment.DataDirectory, "epg_channels.xml"));
                // A later sync must not write the list again once the file has been taken away.
                Assert.True(AddIn.SendForBool("sync_channels"));
                Assert.False(File.Exists(Path.Combine(TestEnvironment.DataDirectory, "epg_channels.xml")));
            }
        }
    }
}
