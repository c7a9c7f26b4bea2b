/*
 * xUnit tests that install a host guide, start the background service and drive its recorder
 * commands through AddIn.Send, reading each XML reply back into the matching type. Command expects
 * a successful reply and Refused expects a failed one whose text is returned. Search builds the
 * EPG query that Program and ByEpg build on. Because recording flags live in the guide, tests call
 * Program again after each change to read fresh IsRecord and IsRepeatRecord values.
 */
using System;
using System.Linq;
using DVBLink.Common;
using DVBLinkBackend;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Pvr;
using Xunit;

namespace DVBLink.Tests
{
    /// <summary>The TV server's recorder commands, sent on the background service's pipe.</summary>
    public class RecorderCommandsTests
    {
        /// <summary>
        /// Read once, when the class is first used, so every query in a test run shares the same
        /// window.
        /// </summary>
        private static readonly long Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// A failed reply fails the test with DataString as the message before any deserialization
        /// is tried.
        /// </summary>
        private static T Command<T>(string command, string request)
        {
            PipeData reply = AddIn.Send(command, request);
            Assert.True(reply.Success, reply.DataString);
            return Utils.XmlDeserialize<T>(reply.DataString);
        }

        /// <summary>
        /// Returns the error text so callers can compare it; every use here expects "Key not
        /// found".
        /// </summary>
        private static string Refused(string command, string request)
        {
            PipeData reply = AddIn.Send(command, request);
            Assert.False(reply.Success);
            return reply.DataString;
        }

        /// <summary>
        /// A channel_id of 0 leaves ChannelIDs empty, so no channel filter is sent. The window runs
        /// from an hour before Now to a day after it; with Now = 1,000,000 it spans 996,400 to
        /// 1,086,400.
        /// </summary>
        private static EpgSearcher Search(long channel_id = 0, string program_id = "", string keywords = "", bool is_short = false)
        {
            EpgSearcher searcher = new EpgSearcher();
            if (channel_id != 0)
                searcher.ChannelIDs.Add(channel_id);
            searcher.ProgramID = program_id;
            searcher.Keywords = keywords;
            searcher.StartTime = Now - 3600;
            searcher.EndTime = Now + 86400;
            searcher.IsEpgShort = is_short;
            return searcher;
        }

        /// <summary>
        /// Single requires the keyword match to land on exactly one channel and exactly one program
        /// with that exact title; otherwise it throws.
        /// </summary>
        private static MCProgram Program(string title)
        {
            ChannelsIdWithPrograms found = Command<ChannelsIdWithPrograms>("search_epg", Utils.XmlSerialize(Search(keywords: title)));
            return found.Single().Programs.Single(p => p.Title == title);
        }

        private static Schedule ByEpg(string call_sign, string title, bool repeat)
        {
            // The program ID comes back as a string and is parsed to long, so a non-numeric ID
            // throws here.
            return new Schedule(new ByEpgSchedule(GuideImportTests.Merged(call_sign).Id, long.Parse(Program(title).ID), repeat));
        }

        [Fact]
        public void ChannelsAndGuideSearchesAnswerFromTheHostsGuide()
        {
            TestEnvironment.InstallWithGuide();
            using (AddIn service = AddIn.BackgroundService())
            {
                MCChannels channels = Command<MCChannels>("get_channels", Utils.XmlSerialize(new MCChannelsRequest()));
                // Channels are expected in this order, and the first must carry the merged guide
                // id of ONE.
                Assert.Equal(new[] { "ONE", "TWO", "THREE", "LOCAL" }, channels.Select(c => c.Name));
                long one = channels[0].ID;
                Assert.Equal(GuideImportTests.Merged("ONE").Id, one);

                ChannelIdWithProgram full = Command<ChannelsIdWithPrograms>("search_epg", Utils.XmlSerialize(Search(channel_id: one))).Single();
                Assert.Equal(one, full.ChannelId);
                Assert.Equal(new[] { "Morning News", "Cooking Show", "Evening Film" }, full.Programs.Select(p => p.Title));
                Assert.Equal("The news of the morning", full.Programs[0].ShortDesc);
                Assert.Equal("news/live", full.Programs[0].Keywords);
                // The short form still carries flags such as IsNews but leaves ShortDesc empty.
                MCProgram brief = Command<ChannelsIdWithPrograms>("search_epg", Utils.XmlSerialize(Search(channel_id: one, is_short: true))).Single().Programs[0];
                Assert.Equal("", brief.ShortDesc);
                Assert.True(brief.IsNews);

                // A program_id search needs no channel filter and still reports the owning
                // channel.
                ChannelIdWithProgram by_id = Command<ChannelsIdWithPrograms>("search_epg", Utils.XmlSerialize(Search(program_id: full.Programs[1].ID))).Single();
                Assert.Equal(one, by_id.ChannelId);
                Assert.Equal("Cooking Show", by_id.Programs.Single().Title);
                Assert.Equal("Key not found", Refused("search_epg", Utils.XmlSerialize(Search(program_id: "999999"))));

                // "of the" matches programs on ONE and TWO. The ids are sorted, so the check holds
                // only while ONE's id is below TWO's.
                ChannelsIdWithPrograms by_words = Command<ChannelsIdWithPrograms>("search_epg", Utils.XmlSerialize(Search(keywords: "of the")));
                Assert.Equal(new[] { one, channels[1].ID }, by_words.Select(c => c.ChannelId).OrderBy(id => id));
                Assert.Equal(2, by_words.Single(c => c.ChannelId == one).Programs.Count);
            }
        }

        [Fact]
        public void SchedulesRecordOnceAsSeriesOrManuallyWithTheHostsDefaults()
        {
            TestEnvironment.InstallWithGuide();
            using (AddIn service = AddIn.BackgroundService())
            {
                Schedule once = Command<Schedule>("add_schedule", Utils.XmlSerialize(ByEpg("ONE", "Cooking Show", false)));
                Assert.True(once.ScheduleID > 0);
                // A one-off schedule marks the program as recorded but not as a series recording.
                Assert.True(Program("Cooking Show").IsRecord);
                Assert.False(Program("Cooking Show").IsRepeatRecord);

                Command<Schedule>("add_schedule", Utils.XmlSerialize(ByEpg("ONE", "Morning News", true)));
                Assert.True(Program("Morning News").IsRecord && Program("Morning News").IsRepeatRecord);

                // The manual recording starts when Kids Cartoons starts and lasts 1800 seconds (30
                // minutes) on TWO. Football Live staying unmarked shows the window covers nothing
                // else.
                ManualSchedule manual = new ManualSchedule();
                manual.ChannelID = GuideImportTests.Merged("TWO").Id;
                manual.Title = "Cartoon hour";
                manual.StartTime = Program("Kids Cartoons").StartTime;
                manual.Duration = 1800;
                Command<Schedule>("add_schedule", Utils.XmlSerialize(new Schedule(manual)));
                Assert.True(Program("Kids Cartoons").IsRecord);
                Assert.False(Program("Football Live").IsRecord);

                // get_schedules and get_recordings take an empty request string.
                Schedules schedules = Command<Schedules>("get_schedules", "");
                Assert.Equal(3, schedules.Items.Count);
                Assert.Equal(long.Parse(Program("Cooking Show").ID), schedules.Items.Single(s => s.ScheduleID == once.ScheduleID).ByEpg.ProgramID);
                Assert.Single(schedules.Items, s => s.IsByEpg && s.ByEpg.IsRepeat);
                Assert.Equal("Cartoon hour", schedules.Items.Single(s => s.IsManual).Manual.Title);
                Assert.Equal(new[] { "Cooking Show", "Kids Cartoons", "Morning News" }, Command<MCRecordings>("get_recordings", "").Select(r => r.Program.Title).OrderBy(t => t));

                // The schedule id equals the Id of the host's Request, so the defaults can be read
                // from the host's object store.
                Request request = Microsoft.MediaCenter.Pvr.Util.DefaultObjectStore.All<Request>().Single(r => r.Id == once.ScheduleID);
                // Pre-padding is stored as a negative span of 60 seconds and post-padding as 120
                // seconds.
                Assert.Equal(TimeSpan.FromSeconds(-60), request.PrePaddingRequested);
                Assert.Equal(TimeSpan.FromSeconds(120), request.PostPaddingRequested);
                Assert.Equal(KeepLength.UntilSpaceNeeded, request.KeepLength);
                Assert.Equal(RunType.Any, request.RunType);
                Assert.True(request.AnyTime && request.AnyLanguage && !request.AnyChannel);
            }
        }

        [Fact]
        public void SchedulesAndRecordingsAreUpdatedAndRemovedByTheirIds()
        {
            TestEnvironment.InstallWithGuide();
            using (AddIn service = AddIn.BackgroundService())
            {
                Schedule once = Command<Schedule>("add_schedule", Utils.XmlSerialize(ByEpg("TWO", "Football Live", false)));
                Schedule series = ByEpg("TWO", "Football Live", true);
                // Reusing the one-off schedule's id makes update_schedule replace it with a
                // series.
                series.ScheduleID = once.ScheduleID;
                Schedule updated = Command<Schedule>("update_schedule", Utils.XmlSerialize(series));
                Assert.True(Program("Football Live").IsRepeatRecord);
                // Exactly one schedule remains afterwards, under the id returned by the update.
                Assert.Equal(new[] { updated.ScheduleID }, Command<Schedules>("get_schedules", "").Items.Select(s => s.ScheduleID));
                // Resending the same update is refused, so the id it named no longer exists.
                Assert.Equal("Key not found", Refused("update_schedule", Utils.XmlSerialize(series)));

                MCRecording recording = Command<MCRecordings>("get_recordings", "").Single();
                RecordingRemover recording_remover = new RecordingRemover();
                recording_remover.RecordingID = recording.RecordingID;
                // remove_recording replies with a serialized bool.
                Assert.True(Command<bool>("remove_recording", Utils.XmlSerialize(recording_remover)));
                Assert.Empty(Command<MCRecordings>("get_recordings", ""));
                // Removing the only recording clears the program's IsRecord flag.
                Assert.False(Program("Football Live").IsRecord);
                // A second removal of the same recording is refused.
                Assert.Equal("Key not found", Refused("remove_recording", Utils.XmlSerialize(recording_remover)));

                ScheduleRemover remover = new ScheduleRemover();
                remover.ScheduleID = updated.ScheduleID;
                Assert.True(Command<bool>("remove_schedule", Utils.XmlSerialize(remover)));
                Assert.Empty(Command<Schedules>("get_schedules", "").Items);
                Assert.False(Program("Football Live").IsRepeatRecord);
                Assert.Equal("Key not found", Refused("remove_schedule", Utils.XmlSerialize(remover)));
                // Adding a schedule for a program id that is not in the guide is refused.
                Assert.Equal("Key not found", Refused("add_schedule", Utils.XmlSerialize(new Schedule(new ByEpgSchedule(GuideImportTests.Merged("TWO").Id, 999999)))));
            }
        }
    }
}
