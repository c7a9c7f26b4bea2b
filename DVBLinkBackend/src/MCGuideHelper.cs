/*
 * Moves programme guide data between the program's own MCProgram and MCPrograms objects and the
 * Media Center guide store. The write path starts at UpdateDVBLinkService. It detaches expired
 * schedule entries, then updates entries whose start and length still match, or else detaches
 * overlapping entries and creates new ones, filling Program fields, credits, keywords and images
 * along the way. The read path (GetEpgData, FindEpgData, GetProgramInfo) turns stored schedule
 * entries back into MCProgram objects with recording flags. Programs, schedule entries and person
 * roles found by the GetAvaliable* seeks are reused before new stored objects are created. Other
 * helpers attach lineups and channels to the main merged lineup and keep EPG ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Store;
using DVBLink.Common;
using System.Collections;

namespace DVBLinkBackend
{
    /// <summary>
    /// Holds no state of its own. Every method reads and writes the guide store that
    /// MCDataBaseHelper exposes, and changes are written through each object's Update call.
    /// </summary>
    static class MCGuideHelper
    {

        /// <summary>
        /// Number of days ahead that UpdateDVBLinkService accepts programs for. Programs starting
        /// later are dropped.
        /// </summary>
        private const int MAX_EPG_DAYS = 14;
        /// <summary>
        /// Top of the half-star scale used in SetProgramFields. An incoming rating equal to its own
        /// maximum becomes this value.
        /// </summary>
        private const int MAX_HALF_STARS = 8;

        /// <summary>
        /// Subscribes a device to a lineup and makes the main merged lineup the provider for the
        /// device's lineups. It returns without any change when the main lineup or the given lineup
        /// cannot be loaded, and does nothing when the device is missing.
        /// </summary>
        public static void SubscribeDeviceToLineup(long device_id, long lineup_id)
        {
            MergedLineup main_lineup = MCDataBaseHelper.GetStoredObject<MergedLineup>(MCDataBaseHelper.GetMainLineup());
            if (main_lineup == null)
            {
                return;
            }

            Lineup dvblink_lineup = MCDataBaseHelper.GetStoredObject<Lineup>(lineup_id);
            if (dvblink_lineup == null)
            {
                return;
            }

            Device device = MCDataBaseHelper.GetStoredObject<Device>(device_id);
            if (device != null)
            {
                device.SubscribeToWmisLineup(dvblink_lineup);
                device.Update();

                if (device.WmisLineups != null)
                {
                    // Each WMIS lineup of the device gets the main lineup as its primary provider.
                    // The change is made inside that lineup's Update delegate.
                    var enumerator = device.WmisLineups.GetEnumerator();
                    UpdateDelegate update_delegate = null;
                    while (enumerator.MoveNext())
                    {
                        // wmis_lineup is declared inside the loop body, so each delegate captures
                        // that iteration's lineup rather than one shared variable.
                        Lineup wmis_lineup = (Lineup)enumerator.Current;
                        update_delegate = delegate
                        {
                            wmis_lineup.PrimaryProvider = main_lineup;
                        };
                        wmis_lineup.Update(update_delegate);
                    }
                }

                if (device.ScannedLineup != null)
                {
                    // The scanned lineup takes the main lineup as its secondary provider, so both
                    // kinds of lineup point at the same merged lineup.
                    UpdateDelegate update_delegate = delegate
                    {
                        device.ScannedLineup.SecondaryProvider = main_lineup;
                    };
                    device.ScannedLineup.Update(update_delegate);
                }

                // The device is saved again after the providers are set. Only then is
                // FullMerge(false) run on the main lineup.
                device.Update();
                main_lineup.FullMerge(false);
            }

        }


        /// <summary>
        /// Returns the EPG id stored on the DVBLinkService linked to a merged channel. It returns
        /// an empty string when the link has no target or the target is not a DVBLinkService.
        /// </summary>
        public static string GetEpgChannelId(long merged_channel_id)
        {
            string epg_id = string.Empty;
            UId dvblink_service_uid = MCDataBaseHelper.GetDVBLinkServiceUId(merged_channel_id);
            if (dvblink_service_uid.Target != null)
            {
                DVBLinkService dvblink_service = dvblink_service_uid.Target as DVBLinkService;
                if (dvblink_service != null)
                {
                    epg_id = dvblink_service.EpgId;
                }
            }

            return epg_id;
        }


        /// <summary>
        /// Stores an EPG id for a merged channel. An existing DVBLinkService target gets its EpgId
        /// overwritten and saved. When the link has no target, a new DVBLinkService built from the
        /// id is added to the store and the link is pointed at it. A target of any other type is
        /// left unchanged.
        /// </summary>
        public static void SetEpgChannelId(long merged_channel_id, string epg_channel_id)
        {
            UId dvblink_service_uid = MCDataBaseHelper.GetDVBLinkServiceUId(merged_channel_id);
            if (dvblink_service_uid.Target != null)
            {
                DVBLinkService dvblink_service = dvblink_service_uid.Target as DVBLinkService;
                if (dvblink_service != null)
                {
                    dvblink_service.EpgId = epg_channel_id;
                    dvblink_service.Update();
                    return;
                }
            }
            else
            {
                // The new service is added and saved before it is assigned, so the link refers to
                // a stored object when the link itself is updated.
                using (DVBLinkServices services = new DVBLinkServices(MCDataBaseHelper.MCObjectStore))
                {
                    DVBLinkService service = new DVBLinkService(epg_channel_id);
                    services.Add(service);
                    service.Update();
                    dvblink_service_uid.Target = service;
                    dvblink_service_uid.Update();
                }
            }
        }


        /// <summary>
        /// Finds a WMIS channel by lineup name and call sign, both compared ignoring case. Lineups
        /// are scanned in the order MCDataBaseHelper returns them, and the first matching channel
        /// wins. Returns null when nothing matches.
        /// </summary>
        public static Channel GetWmisChannel(string provider_name, string channel_name)
        {
            Channel wmis_channel = null;

            List<long> wmis_lineup_ids = MCDataBaseHelper.GetWmisLineups();
            foreach (long wmis_lineup_id in wmis_lineup_ids)
            {
                string wmis_lineup_name = MCDataBaseHelper.GetLineupName(wmis_lineup_id);
                if (string.Compare(provider_name, wmis_lineup_name, true) == 0)
                {
                    List<long> chan_ids = MCDataBaseHelper.GetLineupChannels(wmis_lineup_id);
                    foreach (long chan_id in chan_ids)
                    {
                        // Ids that no longer resolve to a Channel are skipped.
                        Channel test_channel = MCDataBaseHelper.GetStoredObject<Channel>(chan_id);
                        if (test_channel != null)
                        {
                            if (string.Compare(channel_name, test_channel.CallSign, true) == 0)
                            {
                                return test_channel;
                            }
                        }
                    }
                }
            }
            return wmis_channel;
        }

        /// <summary>
        /// Puts a named WMIS channel in front of a merged channel. The WMIS channel becomes primary
        /// and the former primary is kept as a secondary, which is what RemoveWmisChannel promotes
        /// back. Nothing changes when GetWmisChannel finds no match.
        /// </summary>
        public static void SetWmisChannel(MergedChannel merged_channel, string provider_name, string channel_name)
        {
            Channel wmis_channel = GetWmisChannel(provider_name, channel_name);
            if (wmis_channel != null)
            {
                Channel orig_channel = merged_channel.PrimaryChannel;
                merged_channel.PrimaryChannel = wmis_channel;
                merged_channel.AddSecondaryChannel(orig_channel);
                // The merge runs after both primary and secondary are set. Then the channel and
                // its lineup are saved.
                merged_channel.FullMerge();
                merged_channel.Update();
                merged_channel.Lineup.Update();
            }
        }

        /// <summary>
        /// Reverses SetWmisChannel. When there is at least one secondary and either the merged
        /// channel or its primary is of WMIS type, the first secondary is removed from the
        /// secondary list and becomes primary again.
        /// </summary>
        public static void RemoveWmisChannel(MergedChannel merged_channel)
        {
            if (!merged_channel.IsSecondaryChannelListEmpty())
            {
                if (((Channel)merged_channel).ChannelType == ChannelType.Wmis ||
                    merged_channel.PrimaryChannel.ChannelType == ChannelType.Wmis)
                {
                    Channel new_primary_channel = merged_channel.SecondaryChannels.First;
                    merged_channel.RemoveSecondaryChannel(new_primary_channel);
                    merged_channel.PrimaryChannel = new_primary_channel;
                    merged_channel.CallSign = new_primary_channel.CallSign;
                    // Numbers are copied only from a secondary with a positive Number. With 0 or
                    // less, the merged channel keeps its current numbering and only the call sign
                    // changes.
                    if (new_primary_channel.Number > 0)
                    {
                        merged_channel.Number = new_primary_channel.Number;
                        merged_channel.OriginalNumber = new_primary_channel.OriginalNumber;
                        merged_channel.SubNumber = new_primary_channel.SubNumber;
                        merged_channel.OriginalSubNumber = new_primary_channel.OriginalSubNumber;
                    }

                    merged_channel.FullMerge();
                    merged_channel.Update();
                    merged_channel.Lineup.Update();
                }
            }
        }

        /// <summary>
        /// Detaches every schedule entry from the channel's service and clears the schedule end
        /// time, leaving the service with no guide data.
        /// </summary>
        public static void CleanupDVBLinkService(MergedChannel dvblink_channel)
        {
            Service dvblink_service = dvblink_channel.Service;
            dvblink_service.ScheduleEndTime = DateTime.MinValue;

            // ToList copies the entries first, so the loop walks a fixed list while each entry is
            // detached.
            CleanupDVBLinkService(dvblink_service, dvblink_service.ScheduleEntries.ToList());
        }

        /// <summary>
        /// Replaces a channel's guide data with the given programs. It does nothing when the list
        /// is empty, so an empty update never clears existing data. The epg_id parameter is not
        /// read here.
        /// </summary>
        public static void UpdateDVBLinkService(MergedChannel dvblink_channel, string epg_id, MCPrograms programs)
        {
            if (programs.Count > 0)
            {
                Service dvblink_service = dvblink_channel.Service;
                // Window bounds are in UTC. For example, at now = T, prev_expired_dt is T minus 1
                // day, and future_expired_dt is T minus 1 day plus 1 day plus MAX_EPG_DAYS, which
                // is T plus 14 days.
                DateTime prev_expired_dt = DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)).ToUniversalTime();
                DateTime future_expired_dt = prev_expired_dt.Add(new TimeSpan(1, 0, 0, 0)).AddDays(MAX_EPG_DAYS);
                // The store query takes local times, hence ToLocalTime. The EndTime check below
                // keeps only entries that are fully over by the cutoff, not ones still running
                // across it.
                ScheduleEntry[] entries = dvblink_service.GetScheduleEntriesBetween(DateTime.MinValue, prev_expired_dt.ToLocalTime());
                List<ScheduleEntry> past_entries = new List<ScheduleEntry>();
                foreach (ScheduleEntry entry in entries)
                {
                    if (entry.EndTime <= prev_expired_dt.ToLocalTime())
                    {
                        past_entries.Add(entry);
                    }
                }
                CleanupDVBLinkService(dvblink_service, past_entries);

                foreach (MCProgram program_item in programs)
                {
                    // StartTime is seconds since the Unix epoch; 3600, for example, is one hour
                    // after it. The result has unspecified kind and is compared against the UTC
                    // bounds by raw ticks.
                    DateTime start_date = new DateTime(1970, 1, 1).Add(TimeSpan.FromSeconds(program_item.StartTime));
                    // Both bounds are exclusive, and programs outside the window are skipped
                    // without any error.
                    if (start_date > prev_expired_dt && start_date < future_expired_dt)
                    {
                        // An in-place update is tried first. It succeeds only when an entry starts
                        // at the same moment and has the same length.
                        if (!UpdateScheduleEntry(dvblink_service, program_item))
                        {
                            DateTime end_date = start_date + TimeSpan.FromSeconds(program_item.Duration);
                            // Otherwise, every entry returned for the new program's span is
                            // detached before the new entry is created. ToLocalTime treats the
                            // unspecified-kind times as UTC.
                            entries = dvblink_service.GetScheduleEntriesBetween(start_date.ToLocalTime(), end_date.ToLocalTime());
                            if (entries.Length > 0)
                            {
                                CleanupDVBLinkService(dvblink_service, entries.ToList<ScheduleEntry>());
                            }

                            CreateScheduleEntry(dvblink_service, program_item);
                        }
                    }
                }

                // The end time is recomputed from scratch. It is MinValue when no entries remain,
                // and otherwise the EndTime of the last entry in the service's ScheduleEntries
                // collection.
                dvblink_service.ScheduleEndTime = DateTime.MinValue;
                if (!dvblink_service.ScheduleEntries.Empty)
                {
                    ScheduleEntry schedule = dvblink_service.ScheduleEntries.Last<ScheduleEntry>();
                    if (schedule != null)
                    {
                        dvblink_service.ScheduleEndTime = schedule.EndTime;
                    }
                }
                dvblink_service.Update();
            }
        }

        /// <summary>
        /// Returns the entries of a service between the given local times as MCPrograms. It returns
        /// null, not an empty list, when no entries exist or any exception is thrown. Entries whose
        /// conversion returns null are skipped.
        /// </summary>
        public static MCPrograms GetEpgData(Service service, DateTime start_time, DateTime end_time, bool is_epg_short)
        {
            MCPrograms programs = null;
            try
            {
                ScheduleEntry[] entries = service.GetScheduleEntriesBetween(start_time, end_time);
                if (entries.Length > 0)
                {
                    programs = new MCPrograms();
                    foreach (ScheduleEntry entry in entries)
                    {
                        MCProgram program = GetProgramInfo(entry, is_epg_short);
                        if (program != null)
                        {
                            programs.Add(program);
                        }
                    }
                }
            }
            catch (Exception)
            {
                programs = null;
            }

            return programs;
        }


        /// <summary>
        /// Searches every program whose searchable fields contain the keyword and returns its
        /// schedule entries that overlap the time range, grouped by service id. An exception ends
        /// the search and returns whatever was gathered so far, which may be an empty dictionary.
        /// </summary>
        public static Dictionary<long, MCPrograms> FindEpgData(string keyword, DateTime start_time, DateTime end_time, bool is_epg_short)
        {
            Dictionary<long, MCPrograms> programs = new Dictionary<long, MCPrograms>();
            try
            {
                using (Programs all_programs = new Programs(MCDataBaseHelper.MCObjectStore))
                {
                    foreach (Program pr in all_programs.WithSearchableFieldsContaining(keyword))
                    {
                        List<ScheduleEntry> entries = pr.ScheduleEntries.ToList<ScheduleEntry>();
                        foreach (ScheduleEntry entry in entries)
                        {
                            // This is an overlap test with open ends. For a range of 10:00–11:00
                            // it keeps entries 10:30–11:30 and 09:00–10:01, but not an entry
                            // ending exactly at 10:00.
                            if(entry.StartTime < end_time && entry.EndTime > start_time)
                            {
                                MCProgram program = GetProgramInfo(entry, is_epg_short);
                                if (program != null)
                                {
                                    // The list for a service is created on its first hit. Entries
                                    // from different programs on the same service then share that
                                    // list.
                                    if (!programs.ContainsKey(entry.Service.Id))
                                    {
                                        programs[entry.Service.Id] = new MCPrograms();
                                    }

                                    programs[entry.Service.Id].Add(program);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return programs;
        }

        /// <summary>
        /// Loads a schedule entry by id and converts it with full detail. Returns null when the id
        /// does not resolve or the conversion fails.
        /// </summary>
        public static MCProgram GetProgramInfo(long schedule_id)
        {
            MCProgram programInfo = null;
            ScheduleEntry entry = MCDataBaseHelper.GetStoredObject<ScheduleEntry>(schedule_id);
            if (entry != null)
            {
                programInfo = GetProgramInfo(entry, false);
            }

            return programInfo;
        }

        /// <summary>
        /// Converts one schedule entry and adds two recording flags. Any exception, for example
        /// from a missing Program, makes the result null, so callers drop the entry.
        /// </summary>
        public static MCProgram GetProgramInfo(ScheduleEntry entry, bool is_epg_short)
        {
            MCProgram programInfo = null;
            try
            {
                programInfo = FillProgramInfoFields(entry, entry.Program, is_epg_short);
                if (entry.ProgramContent != null)
                {
                    Microsoft.MediaCenter.Pvr.Recordings recs = entry.ProgramContent.Recordings;
                    if (recs != null)
                    {
                        // IsRecord is set when an untagged recording has an incomplete request,
                        // its requested program will record, and its state is Recording,
                        // PartiallyRecorded or Scheduled. Neither flag is set back to false in
                        // this method.
                        using (IEnumerator<Microsoft.MediaCenter.Pvr.Recording> enumerator = recs.HavingNoTags().GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                if (!enumerator.Current.Request.Complete)
                                {
                                    if (enumerator.Current.RequestedProgram.WillRecord == true)
                                    {
                                        if (enumerator.Current.State == Microsoft.MediaCenter.Pvr.RecordingState.Recording ||
                                            enumerator.Current.State == Microsoft.MediaCenter.Pvr.RecordingState.PartiallyRecorded ||
                                            enumerator.Current.State == Microsoft.MediaCenter.Pvr.RecordingState.Scheduled)
                                        {
                                            programInfo.IsRecord = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // IsRepeatRecord marks an entry covered by any incomplete recurring request,
                    // independent of the recording state checked above.
                    List<Microsoft.MediaCenter.Pvr.RequestedProgram> request_recs = entry.ProgramContent.RequestedPrograms.ToList();
                    foreach (Microsoft.MediaCenter.Pvr.RequestedProgram request_rec in request_recs)
                    {
                        if (!request_rec.Request.Complete)
                        {
                            if (request_rec.Request.IsRecurring == true)
                            {
                                programInfo.IsRepeatRecord = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                programInfo = null;
            }

            return programInfo;
        }

        /// <summary>
        /// Copies store fields into a new MCProgram. Id, times, title, genre flags and entry flags
        /// are always set. Descriptions, credits, keywords, language, image, year, episode data and
        /// stars are set only when is_epg_short is false.
        /// </summary>
        public static MCProgram FillProgramInfoFields(ScheduleEntry entry, Program program, bool is_epg_short)
        {
            MCProgram p_info = new MCProgram();
            p_info.ID = entry.Id.ToString();
            // The start time is converted to UTC before being passed to Utils.DateTimeToCTime. The
            // duration is in whole seconds; the int cast drops any fraction.
            p_info.StartTime = Utils.DateTimeToCTime(entry.StartTime.ToUniversalTime());
            p_info.Duration = (int)entry.Duration.TotalSeconds;
            p_info.Title = program.Title;

            p_info.IsSeries = program.IsSeries;
            p_info.IsAction = program.IsAction;
            p_info.IsAdult = program.HasAdult;
            p_info.IsComedy = program.IsComedy;
            p_info.IsDocumentary = program.IsDocumentary;
            p_info.IsDrama = program.IsDrama;
            p_info.IsEducational = program.IsEducational;
            p_info.IsHorror = program.IsHorror;
            p_info.IsKids = program.IsKids;
            p_info.IsMovie = program.IsMovie;
            p_info.IsMusic = program.IsMusic;
            p_info.IsNews = program.IsNews;
            p_info.IsReality = program.IsReality;
            p_info.IsRomance = program.IsRomance;
            p_info.IsSerial = program.IsSerial;
            p_info.IsScifi = program.IsScienceFiction;
            p_info.IsSoap = program.IsSoap;
            p_info.IsSpecial = program.IsSpecial;
            p_info.IsSports = program.IsSports;
            p_info.IsThriller = program.IsThriller;

            p_info.IsHdtv = entry.IsHdtv;
            p_info.IsPremiere = entry.IsPremiere;
            p_info.IsRepeat = entry.IsRepeat;

            if (!is_epg_short)
            {
                p_info.ShortDesc = program.Description;
                p_info.Subname = program.EpisodeTitle;

                p_info.Actors = program.Actors;
                p_info.Directors = program.Directors;
                p_info.Guests = program.GuestActors;
                p_info.Producers = program.Producers;
                p_info.Writers = program.Writers;
                // Keywords are joined with "/" and the last slash is trimmed. For example, the
                // words News and Sport append News/Sport/ and end as News/Sport. SetProgramFields
                // splits on the same separator.
                foreach (Keyword kw in program.Keywords)
                {
                    p_info.Keywords = p_info.Keywords + kw.Word + "/";
                }
                p_info.Keywords = p_info.Keywords.TrimEnd("/".ToCharArray());

                p_info.Language = program.Language;
                if (program.GuideImage != null)
                {
                    p_info.Image = program.GuideImage.ImageUrl;
                }
                p_info.Year = program.Year;

                p_info.EpisodeNum = program.EpisodeNumber;
                p_info.SeasonNum = program.SeasonNumber;

                // The stored half-star count is copied as it is; StarsMaxNum is not set here.
                p_info.StarsNum = program.HalfStars;
            }

            return p_info;
        }


        /// <summary>
        /// Detaches entries from the guide. An entry with no program content, whose program also
        /// has no content, first gets that program blanked by ClearProgram. Each entry then loses
        /// its service, and also its program when it has no content, inside its own Update
        /// delegate. The service is saved once at the end.
        /// </summary>
        private static void CleanupDVBLinkService(Service channel_service, List<ScheduleEntry> entries)
        {
            foreach (ScheduleEntry entry in entries)
            {
                if (entry.ProgramContent == null && entry.Program.ProgramContents.Empty)
                {
                    ClearProgram(entry.Program);
                }

                UpdateDelegate UpdateScheduleEntryDelegate = delegate
                {
                    entry.Service = null;
                    if (entry.ProgramContent == null)
                    {
                        entry.Program = null;
                    }
                    entry.Unlock();
                };
                entry.Update(UpdateScheduleEntryDelegate);
            }
            channel_service.Update();
        }

        /// <summary>
        /// Builds a schedule entry for one program, reusing a Program and a ScheduleEntry from the
        /// GetAvaliable seeks before creating new ones. Any exception is swallowed, so a program
        /// that fails here is simply absent from the guide.
        /// </summary>
        private static void CreateScheduleEntry(Service service, MCProgram program_item)
        {
            try
            {
                Program program = GetAvaliableProgram();
                if (program == null)
                {
                    using (Programs programs = new Programs(MCDataBaseHelper.MCObjectStore))
                    {
                        program = new Program();
                        programs.Add(program);

                    }
                }

                // The program is filled and saved before the schedule entry refers to it.
                UpdateProgram(program, program_item);

                DateTime start_date = new DateTime(1970, 1, 1).Add(TimeSpan.FromSeconds(program_item.StartTime));
                // Converts the epoch-based time with the machine's current time zone. The end is
                // the start plus Duration seconds, so a duration of 1800 gives an entry half an
                // hour long.
                DateTime start = System.TimeZone.CurrentTimeZone.ToLocalTime(start_date);
                DateTime end = System.TimeZone.CurrentTimeZone.ToLocalTime(start_date.AddSeconds(program_item.Duration));
                ScheduleEntry schedule = GetAvaliableSchedule();
                if (schedule == null)
                {
                    using (ScheduleEntries schedules = new ScheduleEntries(MCDataBaseHelper.MCObjectStore))
                    {
                        schedule = new ScheduleEntry(program, service, start, end - start, 1, 3);
                        schedules.Add(schedule);
                    }
                }
                else
                {
                    // A reused entry is re-pointed at this service and program and given new
                    // times. Its previous links and times are overwritten.
                    schedule.Service = service;
                    schedule.Program = program;

                    schedule.StartTime = start;
                    schedule.EndTime = end;
                }

                // The flags are written and the entry is saved in both the new and the reused
                // case.
                UpdateSchedule(schedule, program_item);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Updates, in place, the entry that the service reports at the program's start time. It
        /// returns true only if that entry's length in seconds equals Duration. For example, 1800
        /// against a 30-minute entry matches, while 3600 returns false and the caller replaces the
        /// entry. An exception also gives false.
        /// </summary>
        private static bool UpdateScheduleEntry(Service service, MCProgram program_item)
        {
            bool res = false;
            try
            {
                ScheduleEntry entry = service.GetScheduleEntryAt(new DateTime(1970, 1, 1).Add(TimeSpan.FromSeconds(program_item.StartTime)).ToLocalTime());
                if (entry != null)
                {
                    if (program_item.Duration == entry.Duration.TotalSeconds)
                    {
                        UpdateProgram(entry.Program, program_item);
                        UpdateSchedule(entry, program_item);

                        res = true;
                    }
                }
            }
            catch
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// A non-movie is attached to a SeriesInfo found or created by its title and marked as a
        /// series. A movie keeps whatever series the program already has. The remaining fields are
        /// then set and the program is saved.
        /// </summary>
        private static void UpdateProgram(Program program, MCProgram program_info)
        {
            if (!program_info.IsMovie)
            {
                using (SeriesInfos seriesInfos = new SeriesInfos(MCDataBaseHelper.MCObjectStore))
                {
                    SeriesInfo seriesInfo = seriesInfos.FindOrCreateSeriesInfo(program_info.Title, true);
                    program.Series = seriesInfo;
                    program.IsSeries = true;
                }
            }

            SetProgramFields(program, program_info);
            program.Update();
        }

        /// <summary>
        /// Writes the entry flags and saves the entry. A null entry or null program is ignored.
        /// </summary>
        private static void UpdateSchedule(ScheduleEntry entry, MCProgram program_item)
        {
            if (entry != null && program_item != null)
            {
                SetScheduleEntryFields(entry, program_item);
                entry.Update();
            }
        }

        /// <summary>
        /// Copies an MCProgram onto a stored Program. Each credit string is stored verbatim and
        /// also split on "/" with empty pieces dropped, and each name becomes a role link. Roles
        /// and keywords are only added here; ClearProgram is where role links are removed.
        /// </summary>
        private static void SetProgramFields(Program program, MCProgram program_item)
        {
            program.Title = program_item.Title;
            program.Description = program_item.ShortDesc;
            program.EpisodeTitle = program_item.Subname;

            program.Actors = program_item.Actors;
            // For example, A/B//C yields three names. Each name is trimmed inside the matching
            // Add*Role method.
            string[] actors = program_item.Actors.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (actors.Length > 0)
            {
                foreach (string actor in actors)
                {
                    AddActorRole(program, actor);
                }
            }

            program.Directors = program_item.Directors;
            string[] directors = program_item.Directors.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (directors.Length > 0)
            {
                foreach (string director in directors)
                {
                    AddDirectorRole(program, director);
                }
            }

            program.GuestActors = program_item.Guests;
            string[] gactors = program_item.Guests.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (gactors.Length > 0)
            {
                foreach (string gactor in gactors)
                {
                    AddGuestActorRole(program, gactor);
                }
            }

            program.Producers = program_item.Producers;
            string[] producers = program_item.Producers.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (producers.Length > 0)
            {
                foreach (string producer in producers)
                {
                    AddProducerRole(program, producer);
                }
            }

            program.Writers = program_item.Writers;
            string[] writers = program_item.Writers.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (writers.Length > 0)
            {
                foreach (string writer in writers)
                {
                    AddWriterRole(program, writer);
                }
            }

            program.Hosts = program_item.Presenters;
            string[] hosts = program_item.Presenters.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (hosts.Length > 0)
            {
                foreach (string host in hosts)
                {
                    AddHostRole(program, host);
                }
            }

            string[] keywords = program_item.Keywords.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (keywords.Length > 0)
            {
                using (Keywords keywords_store = new Keywords(MCDataBaseHelper.MCObjectStore))
                {
                    foreach (string keyword in keywords)
                    {
                        // Keywords are looked up or created in the keyword store. Each is added
                        // only if the program does not already hold it, so repeated updates do not
                        // duplicate it.
                        Keyword keyword_item = keywords_store.FindOrCreate(keyword);
                        if (!program.Keywords.Contains(keyword_item))
                        {
                            program.Keywords.Add(keyword_item);
                        }
                    }
                }
            }

            if (!String.IsNullOrEmpty(program_item.Image))
            {
                // A new GuideImage is created and stored only when the program has none or its URL
                // differs. A null or empty incoming URL leaves the existing image in place.
                if (program.GuideImage == null || program.GuideImage.ImageUrl != program_item.Image)
                {
                    program.GuideImage = new GuideImage();
                    program.GuideImage.ImageUrl = program_item.Image;
                    using (GuideImages iamges = new GuideImages(MCDataBaseHelper.MCObjectStore))
                    {
                        iamges.Add(program.GuideImage);
                    }
                }
            }
            program.Language = program_item.Language;

            program.Year = program_item.Year;
            program.EpisodeNumber = program_item.EpisodeNum;
            program.SeasonNumber = program_item.SeasonNum;

            // Rescales to half stars: 3 of 5 gives 3 × 8 / 5 = 4.8, which rounds to 5. Math.Round
            // uses banker's rounding, so 2.5 becomes 2. A maximum of 0 leaves HalfStars unchanged
            // and avoids dividing by zero.
            if (program_item.StarsMaxNum != 0)
            {
                double coeff = (double)MAX_HALF_STARS / program_item.StarsMaxNum;
                program.HalfStars = (int)Math.Round(program_item.StarsNum * coeff);
            }

            // For repeats, the original air date is set to 8 days before this showing's local
            // start time. For other programs the field is not touched.
            if (program_item.IsRepeat)
            {
                DateTime start_date = new DateTime(1970, 1, 1).Add(TimeSpan.FromSeconds(program_item.StartTime));
                DateTime orig_air_date = System.TimeZone.CurrentTimeZone.ToLocalTime(start_date);
                program.OriginalAirdate = orig_air_date.Subtract(new TimeSpan(8, 0, 0, 0));
            }

            program.IsAction = program_item.IsAction;
            program.HasAdult = program_item.IsAdult;
            program.IsComedy = program_item.IsComedy;
            program.IsDocumentary = program_item.IsDocumentary;
            program.IsDrama = program_item.IsDrama;
            program.IsEducational = program_item.IsEducational;
            program.IsHorror = program_item.IsHorror;
            program.IsKids = program_item.IsKids;
            program.IsMovie = program_item.IsMovie;
            program.IsMusic = program_item.IsMusic;
            program.IsNews = program_item.IsNews;
            program.IsReality = program_item.IsReality;
            program.IsRomance = program_item.IsRomance;
            program.IsSerial = program_item.IsSerial;
            program.IsScienceFiction = program_item.IsScifi;
            program.IsSoap = program_item.IsSoap;
            program.IsSpecial = program_item.IsSpecial;
            program.IsSports = program_item.IsSports;
            program.IsThriller = program_item.IsThriller;
        }

        /// <summary>
        /// Links a person, trimmed and found or created by name, to the program as an actor. When
        /// the seek on the roles index with the (program, person, empty character) key fails, a
        /// role from GetAvaliableActorRole is reused, or a new one is created and added to the
        /// person. Either way, the role then gets this program and is saved.
        /// </summary>
        private static void AddActorRole(Program program, string person_name)
        {
            using (People people = new People(MCDataBaseHelper.MCObjectStore))
            {
                Person person = people.FindOrCreate(person_name.Trim());
                using (ActorRoles all_roles = new ActorRoles(MCDataBaseHelper.MCObjectStore))
                using (StoredObjectsEnumerator<ActorRole> roles = all_roles.GetStoredObjectsEnumerator())
                {
                    ProgramPersonCharacterKey DummyProgramPersonCharacter = new ProgramPersonCharacterKey(program, person, string.Empty);
                    if (!roles.Seek(DummyProgramPersonCharacter, SeekType.Approximate))
                    {
                        ActorRole role = GetAvaliableActorRole(person);
                        if (role == null)
                        {
                            role = new ActorRole();
                            person.ActorRoles.Add(role);
                            role.Person = person;
                        }
                        role.Program = program;
                        role.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as AddActorRole for directors, keyed by program and person with no character.
        /// </summary>
        private static void AddDirectorRole(Program program, string person_name)
        {
            using (People people = new People(MCDataBaseHelper.MCObjectStore))
            {
                Person person = people.FindOrCreate(person_name.Trim());
                using (DirectorRoles all_roles = new DirectorRoles(MCDataBaseHelper.MCObjectStore))
                using (StoredObjectsEnumerator<DirectorRole> roles = all_roles.GetStoredObjectsEnumerator())
                {
                    ProgramPersonKey DummyProgramPerson = new ProgramPersonKey(program, person);
                    if (!roles.Seek(DummyProgramPerson, SeekType.Approximate))
                    {
                        DirectorRole role = GetAvaliableDirectorRole(person);
                        if (role == null)
                        {
                            role = new DirectorRole();
                            person.DirectorRoles.Add(role);
                            role.Person = person;
                        }
                        role.Program = program;
                        role.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Guest actors use the same three-part key as actors, with an empty character.
        /// </summary>
        private static void AddGuestActorRole(Program program, string person_name)
        {
            using (People people = new People(MCDataBaseHelper.MCObjectStore))
            {
                Person person = people.FindOrCreate(person_name.Trim());
                using (GuestActorRoles all_roles = new GuestActorRoles(MCDataBaseHelper.MCObjectStore))
                using (StoredObjectsEnumerator<GuestActorRole> roles = all_roles.GetStoredObjectsEnumerator())
                {
                    ProgramPersonCharacterKey DummyProgramPersonCharacter = new ProgramPersonCharacterKey(program, person, string.Empty);
                    if (!roles.Seek(DummyProgramPersonCharacter, SeekType.Approximate))
                    {
                        GuestActorRole role = GetAvaliableGuestActorRole(person);
                        if (role == null)
                        {
                            role = new GuestActorRole();
                            person.GuestActorRoles.Add(role);
                            role.Person = person;
                        }
                        role.Program = program;
                        role.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Same steps for producers, keyed by program and person.
        /// </summary>
        private static void AddProducerRole(Program program, string person_name)
        {
            using (People people = new People(MCDataBaseHelper.MCObjectStore))
            {
                Person person = people.FindOrCreate(person_name.Trim());
                using (ProducerRoles all_roles = new ProducerRoles(MCDataBaseHelper.MCObjectStore))
                using (StoredObjectsEnumerator<ProducerRole> roles = all_roles.GetStoredObjectsEnumerator())
                {
                    ProgramPersonKey DummyProgramPerson = new ProgramPersonKey(program, person);
                    if (!roles.Seek(DummyProgramPerson, SeekType.Approximate))
                    {
                        ProducerRole role = GetAvaliableProducerRole(person);
                        if (role == null)
                        {
                            role = new ProducerRole();
                            person.ProducerRoles.Add(role);
                            role.Person = person;
                        }
                        role.Program = program;
                        role.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Same steps for writers, keyed by program and person.
        /// </summary>
        private static void AddWriterRole(Program program, string person_name)
        {
            using (People people = new People(MCDataBaseHelper.MCObjectStore))
            {
                Person person = people.FindOrCreate(person_name.Trim());
                using (WriterRoles all_roles = new WriterRoles(MCDataBaseHelper.MCObjectStore))
                using (StoredObjectsEnumerator<WriterRole> roles = all_roles.GetStoredObjectsEnumerator())
                {
                    ProgramPersonKey DummyProgramPerson = new ProgramPersonKey(program, person);
                    if (!roles.Seek(DummyProgramPerson, SeekType.Approximate))
                    {
                        WriterRole role = GetAvaliableWriterRole(person);
                        if (role == null)
                        {
                            role = new WriterRole();
                            person.WriterRoles.Add(role);
                            role.Person = person;
                        }
                        role.Program = program;
                        role.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Same steps for hosts, keyed by program and person.
        /// </summary>
        private static void AddHostRole(Program program, string person_name)
        {
            using (People people = new People(MCDataBaseHelper.MCObjectStore))
            {
                Person person = people.FindOrCreate(person_name.Trim());
                using (HostRoles all_roles = new HostRoles(MCDataBaseHelper.MCObjectStore))
                using (StoredObjectsEnumerator<HostRole> roles = all_roles.GetStoredObjectsEnumerator())
                {
                    ProgramPersonKey DummyProgramPerson = new ProgramPersonKey(program, person);
                    if (!roles.Seek(DummyProgramPerson, SeekType.Approximate))
                    {
                        HostRole role = GetAvaliableHostRole(person);
                        if (role == null)
                        {
                            role = new HostRole();
                            person.HostRoles.Add(role);
                            role.Person = person;
                        }
                        role.Program = program;
                        role.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the HDTV, repeat and premiere flags; the callers set times and links.
        /// </summary>
        private static void SetScheduleEntryFields(ScheduleEntry entry, MCProgram program_item)
        {
            entry.IsHdtv = program_item.IsHdtv;
            entry.IsRepeatFlag = program_item.IsRepeat;
            entry.IsPremiere = program_item.IsPremiere;
        }


        /// <summary>
        /// Blanks a program so it carries no guide data. Text, credits, keywords, image, numbers,
        /// series, original air date and every genre flag are reset. Each actor, director, guest
        /// actor, producer and writer role is unlinked from it. The program object itself stays in
        /// the store and is saved.
        /// </summary>
        private static void ClearProgram(Program program)
        {
            program.Title = string.Empty;
            program.Description = string.Empty;
            program.EpisodeTitle = string.Empty;

            program.Actors = string.Empty;
            IEnumerator link_enum = program.ActorRoles.GetEnumerator();
            if (link_enum != null)
            {
                while (link_enum.MoveNext())
                {
                    ActorRole role = link_enum.Current as ActorRole;
                    // role is declared in the loop body, so each delegate clears Program on its
                    // own role.
                    UpdateDelegate update_delegate = delegate
                    {
                        role.Program = null;
                    };
                    role.Update(update_delegate);
                }
            }

            program.Directors = string.Empty;
            link_enum = program.DirectorRoles.GetEnumerator();
            if (link_enum != null)
            {
                while (link_enum.MoveNext())
                {
                    DirectorRole role = link_enum.Current as DirectorRole;
                    UpdateDelegate update_delegate = delegate
                    {
                        role.Program = null;
                    };
                    role.Update(update_delegate);
                }
            }

            program.GuestActors = string.Empty;
            link_enum = program.GuestActorRoles.GetEnumerator();
            if (link_enum != null)
            {
                while (link_enum.MoveNext())
                {
                    GuestActorRole role = link_enum.Current as GuestActorRole;
                    UpdateDelegate update_delegate = delegate
                    {
                        role.Program = null;
                    };
                    role.Update(update_delegate);
                }
            }

            program.Producers = string.Empty;
            link_enum = program.ProducerRoles.GetEnumerator();
            if (link_enum != null)
            {
                while (link_enum.MoveNext())
                {
                    ProducerRole role = link_enum.Current as ProducerRole;
                    UpdateDelegate update_delegate = delegate
                    {
                        role.Program = null;
                    };
                    role.Update(update_delegate);
                }
            }

            program.Writers = string.Empty;
            link_enum = program.WriterRoles.GetEnumerator();
            if (link_enum != null)
            {
                while (link_enum.MoveNext())
                {
                    WriterRole role = link_enum.Current as WriterRole;
                    UpdateDelegate update_delegate = delegate
                    {
                        role.Program = null;
                    };
                    role.Update(update_delegate);
                }
            }

            program.Keywords.Clear();
            program.Language = string.Empty;
            program.GuideImage = null;

            program.Year = 0;
            program.EpisodeNumber = 0;
            program.SeasonNumber = 0;

            program.HalfStars = 0;

            program.Series = null;
            program.IsSeries = false;
            // new DateTime() is DateTime.MinValue.
            program.OriginalAirdate = new DateTime();

            program.IsAction = false;
            program.HasAdult = false;
            program.IsComedy = false;
            program.IsDocumentary = false;
            program.IsDrama = false;
            program.IsEducational = false;
            program.IsHorror = false;
            program.IsKids = false;
            program.IsMovie = false;
            program.IsMusic = false;
            program.IsNews = false;
            program.IsReality = false;
            program.IsRomance = false;
            program.IsSerial = false;
            program.IsScienceFiction = false;
            program.IsSoap = false;
            program.IsSpecial = false;
            program.IsSports = false;
            program.IsThriller = false;

            program.Update();
        }

        /// <summary>
        /// Seeks the program index with a TitleKey of null. After a successful seek it returns the
        /// program the enumerator is on; otherwise it returns null, so CreateScheduleEntry makes a
        /// new program.
        /// </summary>
        private static Program GetAvaliableProgram()
        {
            using (Programs all_programs = new Programs(MCDataBaseHelper.MCObjectStore))
            using (StoredObjectsEnumerator<Program> programs = all_programs.GetStoredObjectsEnumerator())
            {
                TitleKey DummyTitle = new TitleKey(null);
                if (programs.Seek(DummyTitle, SeekType.Approximate))
                {
                    Program program = programs.Current;
                    if (program != null)
                    {
                        return program;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup for schedule entries, using a ProgramEndTimeKey of null. Null makes
        /// CreateScheduleEntry construct a new entry.
        /// </summary>
        private static ScheduleEntry GetAvaliableSchedule()
        {
            using (ScheduleEntries all_entries = new ScheduleEntries(MCDataBaseHelper.MCObjectStore))
            using (StoredObjectsEnumerator<ScheduleEntry> entries = all_entries.GetStoredObjectsEnumerator())
            {
                ProgramEndTimeKey DummyEndTimeKey = new ProgramEndTimeKey(null);
                if (entries.Seek(DummyEndTimeKey, SeekType.Approximate))
                {
                    ScheduleEntry entry = entries.Current;
                    if (entry != null)
                    {
                        return entry;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Seeks actor roles with a null program and this person. A hit is returned for
        /// AddActorRole to reuse; otherwise null is returned and a new role is created.
        /// </summary>
        private static ActorRole GetAvaliableActorRole(Person person)
        {
            using (ActorRoles all_roles = new ActorRoles(MCDataBaseHelper.MCObjectStore))
            using (StoredObjectsEnumerator<ActorRole> roles = all_roles.GetStoredObjectsEnumerator())
            {
                ProgramPersonCharacterKey DummyProgramPersonCharacter = new ProgramPersonCharacterKey(null, person, string.Empty);
                if (roles.Seek(DummyProgramPersonCharacter, SeekType.Approximate))
                {
                    ActorRole role = roles.Current;
                    if (role != null)
                    {
                        return role;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same seek for director roles, keyed by a null program and this person.
        /// </summary>
        private static DirectorRole GetAvaliableDirectorRole(Person person)
        {
            using (DirectorRoles all_roles = new DirectorRoles(MCDataBaseHelper.MCObjectStore))
            using (StoredObjectsEnumerator<DirectorRole> roles = all_roles.GetStoredObjectsEnumerator())
            {
                ProgramPersonKey DummyProgramPerson = new ProgramPersonKey(null, person);
                if (roles.Seek(DummyProgramPerson, SeekType.Approximate))
                {
                    DirectorRole role = roles.Current;
                    if (role != null)
                    {
                        return role;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same seek for guest actor roles, with a null program, this person and an empty
        /// character.
        /// </summary>
        private static GuestActorRole GetAvaliableGuestActorRole(Person person)
        {
            using (GuestActorRoles all_roles = new GuestActorRoles(MCDataBaseHelper.MCObjectStore))
            using (StoredObjectsEnumerator<GuestActorRole> roles = all_roles.GetStoredObjectsEnumerator())
            {
                ProgramPersonCharacterKey DummyProgramPersonCharacter = new ProgramPersonCharacterKey(null, person, string.Empty);
                if (roles.Seek(DummyProgramPersonCharacter, SeekType.Approximate))
                {
                    GuestActorRole role = roles.Current;
                    if (role != null)
                    {
                        return role;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same seek for producer roles, keyed by a null program and this person.
        /// </summary>
        private static ProducerRole GetAvaliableProducerRole(Person person)
        {
            using (ProducerRoles all_roles = new ProducerRoles(MCDataBaseHelper.MCObjectStore))
            using (StoredObjectsEnumerator<ProducerRole> roles = all_roles.GetStoredObjectsEnumerator())
            {
                ProgramPersonKey DummyProgramPerson = new ProgramPersonKey(null, person);
                if (roles.Seek(DummyProgramPerson, SeekType.Approximate))
                {
                    ProducerRole role = roles.Current;
                    if (role != null)
                    {
                        return role;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same seek for writer roles, keyed by a null program and this person.
        /// </summary>
        private static WriterRole GetAvaliableWriterRole(Person person)
        {
            using (WriterRoles all_roles = new WriterRoles(MCDataBaseHelper.MCObjectStore))
            using (StoredObjectsEnumerator<WriterRole> roles = all_roles.GetStoredObjectsEnumerator())
            {
                ProgramPersonKey DummyProgramPerson = new ProgramPersonKey(null, person);
                if (roles.Seek(DummyProgramPerson, SeekType.Approximate))
                {
                    WriterRole role = roles.Current;
                    if (role != null)
                    {
                        return role;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same seek for host roles, keyed by a null program and this person.
        /// </summary>
        private static HostRole GetAvaliableHostRole(Person person)
        {
            using (HostRoles all_roles = new HostRoles(MCDataBaseHelper.MCObjectStore))
            using (StoredObjectsEnumerator<HostRole> roles = all_roles.GetStoredObjectsEnumerator())
            {
                ProgramPersonKey DummyProgramPerson = new ProgramPersonKey(null, person);
                if (roles.Seek(DummyProgramPerson, SeekType.Approximate))
                {
                    HostRole role = roles.Current;
                    if (role != null)
                    {
                        return role;
                    }
                }
            }
            return null;
        }
    }
}
