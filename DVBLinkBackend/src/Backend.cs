/*
 * Runs as the add-in's background entry point. Start initializes the data provider, then opens a
 * pipe whose name ends in a postfix taken from the host's capabilities, then imports the guide
 * once; Stop closes the pipe and terminates the provider. Every pipe request goes to
 * OnPipeCommand, which switches on the command code and deserializes the XML payload. It answers
 * through the data provider, the host's object store, the guide helpers or the recorder, and
 * writes the serialized reply back into the same PipeData. Guide import holds a named mutex, so an
 * import at startup and one started by a sync command never overlap.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Pvr;
using Microsoft.MediaCenter.Hosting;
using DVBLink.Common;

namespace DVBLinkBackend
{
    /// <summary>
    /// Background service of the add-in. It loads the TV server's library and answers the pipe
    /// commands of the settings screen, the media library and the TV server through it.
    /// </summary>
    public class Backend : IEntryPoint
    {
        private AddInHost host_ = null;
        /// <summary>
        /// Created with the backend but used for commands only after Init succeeds in Start,
        /// because the pipe server that drives it is started only then.
        /// </summary>
        private DataProvider data_provider_ = new DataProvider();
        /// <summary>
        /// Stays null when Init fails, which is why Stop checks it before stopping.
        /// </summary>
        private PipeServer pipe_server_ = null;
        /// <summary>
        /// Recorder bound to the host's object store; schedules and recordings are created, listed
        /// and cancelled through it.
        /// </summary>
        private Recorder recorder_ = new Recorder(MCDataBaseHelper.MCObjectStore);

        public Backend(AddInHost host)
        {
            host_ = host;
        }

        #region IEntryPoint
        public void Start()
        {
            // On failure no pipe is opened and no guide is imported, so nothing answers commands
            // for the rest of the session; the error dialog has an OK button and the shared dialog
            // timeout.
            if (!data_provider_.Init())
            {
                host_.MediaCenterEnvironment.Dialog(Localization.Instance.GetString(Localization.IDS_DVBLINK_LIB_LOAD_FAILED_MSG),
                    Localization.Instance.GetString(Localization.IDS_CAPTION_ERROR), DialogButtons.Ok, DVBLinkConstants.DIALOG_VISIBLE_TIMEOUT_SEC, true);
                return;
            }

            // Clients must build the same base name and postfix to reach this instance.
            pipe_server_ = new PipeServer(DVBLinkConstants.DVBLINK_BACKEND_PIPE + Utils.GetPostfix(host_.MediaCenterEnvironment.Capabilities), OnPipeCommand);
            pipe_server_.Start();
            // The pipe is already listening here, so a sync command can arrive during this first
            // import; the mutex inside ImportGuide makes the two run one after the other.
            ImportGuide();
        }

        public void Stop()
        {
            if (pipe_server_ != null)
            {
                pipe_server_.Stop();
            }
            data_provider_.Term();
        }
        #endregion

        #region Pipe commands
        /// <summary>
        /// Fills the request in place with the reply. Yes/no answers are XML-serialized bools; a
        /// command that cannot be answered gets a failed reply carrying the error text.
        /// </summary>
        private void OnPipeCommand(object sender, PipeData data)
        {
            string request = data.DataString;
            string response = string.Empty;
            // Most commands answer with a serialized bool and keep success true even when that
            // bool is false; only the address and object queries and unknown commands report
            // failure through success.
            bool success = true;
            switch (data.Command)
            {
                case DVBLinkConstants.COMMAND_SYNC_CHANNELS:
                    // The && short-circuits, so SynchronizeChannels is not called at all when sync
                    // is disabled; the guide is imported again only after a sync that succeeded.
                    bool synchronized = !DVBLinkSettings.IsChannelSyncDisabled && data_provider_.SynchronizeChannels();
                    if (synchronized)
                    {
                        ImportGuide();
                    }
                    response = Utils.XmlSerialize<bool>(synchronized);
                    break;
                case DVBLinkConstants.COMMAND_IS_RECORDER:
                    response = Utils.XmlSerialize<bool>(data_provider_.IsDefaultRecorderSelected());
                    break;
                case DVBLinkConstants.COMMAND_SET_RECORDER:
                    // The request body is a serialized bool that is passed on as the new setting.
                    response = Utils.XmlSerialize<bool>(data_provider_.SetDefaultRecorder(Utils.XmlDeserialize<bool>(request)));
                    break;
                case DVBLinkConstants.COMMAND_IS_PARENTAL_CONTROL:
                    response = Utils.XmlSerialize<bool>(data_provider_.IsParentalControlEnabled());
                    break;
                case DVBLinkConstants.COMMAND_SET_PARENTAL_CONTROL:
                    response = Utils.XmlSerialize<bool>(data_provider_.EnableParentalControl());
                    break;
                case DVBLinkConstants.COMMAND_RESET_PARENTAL_CONTROL:
                    // Unlike enabling, which takes no payload, resetting passes the request's
                    // serialized string to the provider.
                    response = Utils.XmlSerialize<bool>(data_provider_.DisableParentalControl(Utils.XmlDeserialize<string>(request)));
                    break;
                case DVBLinkConstants.COMMAND_GET_SERVER_ADDRESS:
                    // The provider's text is sent as is, not serialized; if it fails and leaves
                    // the text empty, the invalid-response text is filled in below.
                    success = data_provider_.GetServerAddress(out response);
                    break;
                case DVBLinkConstants.COMMAND_GET_OBJECT:
                    success = data_provider_.GetObject(request, out response);
                    break;
                case DVBLinkConstants.COMMAND_REMOVE_OBJECT:
                    response = Utils.XmlSerialize<bool>(data_provider_.RemoveObject(request));
                    break;
                case DVBLinkConstants.COMMAND_STOP_RECORDING:
                    response = Utils.XmlSerialize<bool>(data_provider_.StopRecording(request));
                    break;
                // Every merged channel of the main lineup with its parameters, in the order the
                // lineup helper returns them.
                case Constants.COMMAND_GET_CHANNELS:
                    MCChannels channels = new MCChannels();
                    foreach (long channel_id in MCDataBaseHelper.GetMergedChannels(MCDataBaseHelper.GetMainLineup()))
                    {
                        channels.Add(MCDataBaseHelper.GetChannelParams(channel_id));
                    }
                    response = Utils.XmlSerialize<MCChannels>(channels);
                    break;
                case Constants.COMMAND_SEARCH_EPG:
                    response = Utils.XmlSerialize<ChannelsIdWithPrograms>(SearchEpg(Utils.XmlDeserialize<EpgSearcher>(request)));
                    break;
                case Constants.COMMAND_ADD_SCHEDULE:
                    response = Utils.XmlSerialize<Schedule>(AddSchedule(Utils.XmlDeserialize<Schedule>(request)));
                    break;
                case Constants.COMMAND_UPDATE_SCHEDULE:
                    // The schedule is replaced: the old one ends only once its successor is made.
                    Schedule update = Utils.XmlDeserialize<Schedule>(request);
                    // The lookup comes first, so an unknown or already complete schedule fails
                    // before a successor is created; if AddSchedule then throws, the old request
                    // stays active.
                    Request replaced = FindStored<Request>(update.ScheduleID, delegate(Request r) { return !r.Complete; });
                    response = Utils.XmlSerialize<Schedule>(AddSchedule(update));
                    // The reply carries the successor's id, not the one the client sent.
                    replaced.Cancel();
                    break;
                case Constants.COMMAND_GET_SCHEDULES:
                    response = Utils.XmlSerialize<Schedules>(GetSchedules());
                    break;
                case Constants.COMMAND_REMOVE_SCHEDULE:
                    // Only requests that are not complete can be removed; an unknown or complete
                    // id throws in FindStored before the true reply is set.
                    FindStored<Request>(Utils.XmlDeserialize<ScheduleRemover>(request).ScheduleID, delegate(Request r) { return !r.Complete; }).Cancel();
                    response = Utils.XmlSerialize<bool>(true);
                    break;
                case Constants.COMMAND_GET_RECORDINGS:
                    response = Utils.XmlSerialize<MCRecordings>(GetRecordings());
                    break;
                case Constants.COMMAND_REMOVE_RECORDING:
                    // A recording that is already cancelled counts as not found, so removing the
                    // same recording twice fails the second time.
                    FindStored<Recording>(Utils.XmlDeserialize<RecordingRemover>(request).RecordingID, delegate(Recording r) { return r.State != RecordingState.Cancelled; }).Cancel();
                    response = Utils.XmlSerialize<bool>(true);
                    break;
                default:
                    success = false;
                    response = Localization.Instance.GetString(Localization.IDS_DVBLINK_NOT_IMPLEMENTED_MSG);
                    break;
            }
            // An empty failure reply gets a generic error text, so the client always receives some
            // text; a failure text that is already set, such as the not-implemented one, is kept.
            if (!success && response.Length == 0)
            {
                response = Localization.Instance.GetString(Localization.IDS_DVBLINK_INVALID_RESPONSE_MSG);
            }
            data.Success = success;
            data.DataString = response;
        }
        #endregion

        #region Guide import
        /// <summary>
        /// Fills the host's guide from the TV server, one backend at a time. The server's tuners stop
        /// their own background scan; each merged channel of the main lineup that they tune gets
        /// the EPG of its tuning frequency, or is mapped to the guide-service channel that its EPG id
        /// names as "provider/call sign".
        /// </summary>
        private void ImportGuide()
        {
            // A named mutex with the instance name, shared by every thread and process that opens
            // that name; it is released in finally even when a helper throws.
            using (Mutex mutex = new Mutex(false, Constants.DVBLINK_BACKEND_INSTANCE))
            {
                // Waits with no timeout until any other import has finished.
                mutex.WaitOne();
                try
                {
                    List<long> devices = MCDataBaseHelper.FindDVBLinkDevices(Constants.DVBLINK_DEVICE_NAME);
                    foreach (long device_id in devices)
                    {
                        MCDataBaseHelper.DisableBackgroundScan(device_id);
                    }
                    // Ids of the channels those devices carry; a merged channel is handled below
                    // only through one of these.
                    List<long> dvblink_channels = MCDataBaseHelper.GetDVBLinkChannels(devices);

                    foreach (long merged_channel_id in MCDataBaseHelper.GetMergedChannels(MCDataBaseHelper.GetMainLineup()))
                    {
                        MergedChannel merged_channel = MCDataBaseHelper.GetStoredObject<MergedChannel>(merged_channel_id);
                        if (merged_channel == null)
                        {
                            continue;
                        }
                        // The primary channel goes first, so it wins over secondary ones: with
                        // primary P off the server and secondaries S1 and S2 on it, S1 is chosen.
                        // Null entries are skipped by the search.
                        List<Channel> candidate_channels = new List<Channel>(merged_channel.SecondaryChannels);
                        candidate_channels.Insert(0, merged_channel.PrimaryChannel);
                        Channel tuned_channel = candidate_channels.Find(delegate(Channel c) { return c != null && dvblink_channels.Contains(c.Id); });
                        if (tuned_channel != null)
                        {
                            // Only the tuning info of a server device is passed, because its
                            // frequency is the key of the EPG lookup in ImportChannel.
                            ImportChannel(merged_channel, tuned_channel.TuningInfos.Find(delegate(TuningInfo t) { return devices.Contains(t.Device.Id); }));
                        }
                    }

                    // Runs once after every channel has been handled, not once per channel.
                    MCDataBaseHelper.StartIndexer();
                    // When the server asks for it, the channels of all guide-service lineups are
                    // sent to it as one MCChannels document, lineup by lineup.
                    if (data_provider_.IsEPGChannelRequired())
                    {
                        MCChannels channels = new MCChannels();
                        foreach (long lineup_id in MCDataBaseHelper.GetWmisLineups())
                        {
                            foreach (long channel_id in MCDataBaseHelper.GetLineupChannels(lineup_id))
                            {
                                channels.Add(MCDataBaseHelper.GetChannelParams(channel_id));
                            }
                        }
                        data_provider_.SendWmisChannels(Utils.XmlSerialize<MCChannels>(channels));
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        private void ImportChannel(MergedChannel merged_channel, TuningInfo tuning)
        {
            string epg_id;
            string epg;
            // A channel for which the server reports no EPG info at that frequency is left as it
            // is.
            if (!data_provider_.GetChannelEpgInfo(tuning.Frequency, out epg_id, out epg))
            {
                return;
            }

            // An id of the form "A/B" names a guide-service channel by provider A and call sign B;
            // an id with any other number of parts, as "A" or "A/B/C", falls through to the
            // server's own EPG.
            string[] wmis_name = epg_id.Split('/');
            Channel wmis_channel = wmis_name.Length == 2 ? MCGuideHelper.GetWmisChannel(wmis_name[0], wmis_name[1]) : null;
            if (wmis_channel != null)
            {
                // When the channel is already mapped, nothing is written, so repeated imports do
                // not subscribe the device again.
                if (merged_channel.PrimaryChannel != wmis_channel)
                {
                    // The device joins the channel's lineup before the mapping is set.
                    MCGuideHelper.SubscribeDeviceToLineup(tuning.Device.Id, wmis_channel.Lineup.Id);
                    MCGuideHelper.SetWmisChannel(merged_channel, wmis_name[0], wmis_name[1]);
                }
                return;
            }

            // When no guide-service channel matches, any earlier mapping is dropped and the
            // channel keeps the server's EPG id, which is written only when it has changed.
            MCGuideHelper.RemoveWmisChannel(merged_channel);
            if (MCGuideHelper.GetEpgChannelId(merged_channel.Id) != epg_id)
            {
                MCGuideHelper.SetEpgChannelId(merged_channel.Id, epg_id);
            }
            // An empty EPG text records only the id and leaves the guide's programs as they are.
            if (epg.Length > 0)
            {
                MCGuideHelper.UpdateDVBLinkService(merged_channel, epg_id, Utils.XmlDeserialize<MCPrograms>(epg));
            }
        }
        #endregion

        #region Recorder commands
        /// <summary>
        /// One program by its schedule entry id, the programs holding the keywords, or the programs
        /// of the given channels, each under the id of the main lineup's channel that shows it.
        /// </summary>
        private ChannelsIdWithPrograms SearchEpg(EpgSearcher searcher)
        {
            ChannelsIdWithPrograms result = new ChannelsIdWithPrograms();
            // Both bounds go through Utils.CTimeToDateTime and then into local time, the form the
            // guide helpers are given.
            DateTime start_time = Utils.CTimeToDateTime(searcher.StartTime).ToLocalTime();
            DateTime end_time = Utils.CTimeToDateTime(searcher.EndTime).ToLocalTime();
            List<MergedChannel> channels = new List<MergedChannel>();
            foreach (long id in MCDataBaseHelper.GetMergedChannels(MCDataBaseHelper.GetMainLineup()))
            {
                channels.Add(MCDataBaseHelper.GetStoredObject<MergedChannel>(id));
            }

            // The branches exclude each other: a program id wins over keywords, and keywords win
            // over channel ids.
            if (!String.IsNullOrEmpty(searcher.ProgramID))
            {
                // A non-numeric id makes long.Parse throw, and an entry without a service fails as
                // not found; a match yields at most one result, or none if no main-lineup channel
                // shows its service.
                ScheduleEntry entry = FindStored<ScheduleEntry>(long.Parse(searcher.ProgramID), delegate(ScheduleEntry e) { return e.Service != null; });
                MergedChannel channel = channels.Find(delegate(MergedChannel c) { return c.Service == entry.Service; });
                if (channel != null)
                {
                    result.Add(new ChannelIdWithProgram(channel.Id, new MCPrograms(MCGuideHelper.GetProgramInfo(entry, false))));
                }
            }
            else if (!String.IsNullOrEmpty(searcher.Keywords))
            {
                // Results are keyed by service id; a service shown by several merged channels is
                // added once for each of them.
                foreach (KeyValuePair<long, MCPrograms> found in MCGuideHelper.FindEpgData(searcher.Keywords, start_time, end_time, searcher.IsEpgShort))
                {
                    foreach (MergedChannel channel in channels)
                    {
                        if (channel.Service != null && channel.Service.Id == found.Key)
                        {
                            result.Add(new ChannelIdWithProgram(channel.Id, found.Value));
                        }
                    }
                }
            }
            else
            {
                // Ids keep the order of the request; ids outside the main lineup and channels for
                // which the guide helper returns null are skipped.
                foreach (long channel_id in searcher.ChannelIDs)
                {
                    MergedChannel channel = channels.Find(delegate(MergedChannel c) { return c.Id == channel_id; });
                    MCPrograms programs = channel == null ? null : MCGuideHelper.GetEpgData(channel.Service, start_time, end_time, searcher.IsEpgShort);
                    if (programs != null)
                    {
                        result.Add(new ChannelIdWithProgram(channel_id, programs));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A program once, or its series when repeat is set, or a manual time span of a channel,
        /// with the host's recording defaults. The reply carries the new schedule id.
        /// </summary>
        private Schedule AddSchedule(Schedule schedule)
        {
            Request request = null;
            if (schedule.IsByEpg)
            {
                // Entry and channel must both exist; if either is missing, FindStored throws
                // before the recorder is called.
                ScheduleEntry entry = FindStored<ScheduleEntry>(schedule.ByEpg.ProgramID, delegate(ScheduleEntry e) { return e.Service != null; });
                MergedChannel channel = FindStored<MergedChannel>(schedule.ByEpg.ChannelID);
                // The cast lets both request kinds share one expression: repeat gives a series
                // request, otherwise a one-time request.
                request = schedule.ByEpg.IsRepeat ? (Request)recorder_.CreateSeriesRequest(entry, channel) : recorder_.CreateOneTimeRequest(entry, channel);
            }
            else if (schedule.IsManual)
            {
                // Duration is in seconds, so 5400 gives a span of one and a half hours.
                request = recorder_.CreateManualRequest(Utils.CTimeToDateTime(schedule.Manual.StartTime).ToLocalTime(), TimeSpan.FromSeconds(schedule.Manual.Duration),
                    FindStored<MergedChannel>(schedule.Manual.ChannelID), schedule.Manual.Title);
            }
            else
            {
                // A schedule that is neither by EPG nor manual is rejected with the
                // invalid-response text.
                throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_INVALID_RESPONSE_MSG));
            }

            // Padding, keep length and matching rules always come from RecordingSettings as they
            // are at the time of the call.
            request.PrePaddingRequested = RecordingSettings.PrePadding;
            request.PostPaddingRequested = RecordingSettings.PostPadding;
            request.KeepLength = RecordingSettings.KeepUntil;
            request.AnyChannel = RecordingSettings.IsAnyChannel;
            request.AnyTime = RecordingSettings.IsSeriesAtAnyTime;
            request.RunType = RecordingSettings.AllowedShowTypes;
            request.AnyLanguage = RecordingSettings.IsAnyLanguage;
            // The request id is read only after Update.
            request.Update();
            // The incoming object is returned with only its id filled in, so the rest of the reply
            // echoes the request.
            schedule.ScheduleID = request.Id;
            return schedule;
        }

        private Schedules GetSchedules()
        {
            Schedules schedules = new Schedules();
            foreach (Request request in recorder_.Requests)
            {
                Schedule schedule = null;
                // Manual requests become manual schedules; every other request is read as a series
                // or a one-time request.
                ManualRequest manual = request as ManualRequest;
                if (manual != null)
                {
                    schedule = new Schedule(new ManualSchedule());
                    schedule.Manual.ChannelID = manual.Channel.Id;
                    schedule.Manual.Title = manual.Title;
                    // The start time goes back to UTC before the conversion, the reverse of the
                    // path in AddSchedule.
                    schedule.Manual.StartTime = Utils.DateTimeToCTime(manual.StartTime.ToUniversalTime());
                    // The cast truncates to whole seconds: 90.7 seconds become 90.
                    schedule.Manual.Duration = (int)manual.Duration.TotalSeconds;
                }
                else
                {
                    ScheduleEntry entry = request is SeriesRequest ? ((SeriesRequest)request).ScheduleEntry : ((OneTimeRequest)request).ScheduleEntry;
                    schedule = new Schedule(new ByEpgSchedule(request.Channel.Id, entry.Id, request.IsRecurring));
                }
                schedule.ScheduleID = request.Id;
                schedules.Items.Add(schedule);
            }
            return schedules;
        }

        private MCRecordings GetRecordings()
        {
            MCRecordings recordings = new MCRecordings();
            foreach (Recording recording in recorder_.Recordings)
            {
                MCRecording item = new MCRecording();
                item.RecordingID = recording.Id;
                item.ScheduleID = recording.Request.Id;
                item.ChannelID = recording.Request.Channel.Id;
                // Only a recording in progress is active; every other recording the recorder lists
                // is reported as inactive.
                item.IsActive = recording.State == RecordingState.Recording;
                // The program comes from the recording's own schedule entry, not from the
                // request's.
                item.Program = MCGuideHelper.GetProgramInfo(recording.ScheduleEntry, false);
                recordings.Add(item);
            }
            return recordings;
        }

        /// <summary>
        /// The stored object of that id and type that the condition accepts; otherwise the command
        /// fails with the key-not-found text.
        /// </summary>
        private static T FindStored<T>(long id) where T : class
        {
            return FindStored<T>(id, null);
        }

        private static T FindStored<T>(long id, Predicate<T> condition) where T : class
        {
            T found = MCDataBaseHelper.GetStoredObject<T>(id);
            // A null condition accepts any object that is found; the overload above passes null.
            if (found == null || (condition != null && !condition(found)))
            {
                throw new Exception(Localization.Instance.GetString(Localization.IDS_DVBLINK_KEY_NOT_FOUND_MSG));
            }
            return found;
        }
        #endregion
    }
}
