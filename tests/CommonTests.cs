/*
 * Exercises the shared DVBLink.Common helpers on their own, without launching an add-in: settings,
 * localization, logging, XML serialization, time conversion, user postfixes and the named-pipe
 * client and server. Settings and language tests install a fresh test environment first, and then
 * either edit its files or reinstall to show that each value is read from disk again. The pipe
 * test starts its own server under a separate pipe name, so it does not collide with the backend
 * pipe the other tests use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DVBLink.Common;
using Xunit;

namespace DVBLink.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SettingsAreReadFreshFromTheFile()
        {
            // Reinstalling rewrites the settings file, and the next property read must reflect the
            // new value without a restart.
            TestEnvironment.Install(sync_disabled: true);
            Assert.True(DVBLinkSettings.IsChannelSyncDisabled);
            Assert.Equal(TestEnvironment.ServerDirectory, DVBLinkSettings.GetInstallPath());
            Assert.Equal("English.xml", DVBLinkSettings.GetCurrentLanguage());

            TestEnvironment.Install(sync_disabled: false);
            Assert.False(DVBLinkSettings.IsChannelSyncDisabled);

            // Only an unsigned number counts; "true" fails to parse and reads as enabled.
            string settings = Path.Combine(TestEnvironment.DVBLinkDirectory, "dvblink_settings.xml");
            // Replacing the digit with "true" makes parsing fail, and the flag then reads as
            // enabled (false).
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("<is_channel_sync_disabled>0<", "<is_channel_sync_disabled>true<"));
            Assert.False(DVBLinkSettings.IsChannelSyncDisabled);
        }

        [Fact]
        public void LanguageLookupFallsBackToTheKey()
        {
            TestEnvironment.Install();
            BaseLocalization localization = new BaseLocalization();
            Assert.True(localization.LoadLanguage());
            Assert.Equal("Error", localization.GetString("IDS_CAPTION_ERROR"));
            // An unknown key comes back unchanged instead of as null or empty.
            Assert.Equal("IDS_NO_SUCH_KEY", localization.GetString("IDS_NO_SUCH_KEY"));

            TestEnvironment.Install(language: "Missing.xml");
            BaseLocalization missing = new BaseLocalization();
            // After a failed load, every lookup falls back to its key, including keys the real
            // file defines.
            Assert.False(missing.LoadLanguage());
            Assert.Equal("IDS_CAPTION_ERROR", missing.GetString("IDS_CAPTION_ERROR"));
        }

        [Fact]
        public void LoggerAppendsOnlyToAnExistingFile()
        {
            TestEnvironment.Install();
            string log = Path.Combine(TestEnvironment.DVBLinkDirectory, "test.log");
            // The log must already exist, so an empty file is created before Init.
            File.WriteAllText(log, "");
            Logger.Instance.Init("test.log");
            Assert.True(Logger.Instance.Write("first"));
            Assert.True(Logger.Instance.Write("second"));
            string[] lines = File.ReadAllLines(log);
            Assert.Equal(2, lines.Length);
            // Each Write appends one line that ends in ": " followed by the message.
            Assert.EndsWith(": second", lines[1]);

            File.Delete(log);
            // After the file is deleted, Write reports false and does not create the file again.
            Assert.False(Logger.Instance.Write("lost"));
            Assert.False(File.Exists(log));

            Logger.Instance.Reset(null);
            // With the logger reset to no file, Write throws instead of returning false.
            Assert.Throws<Exception>(() => Logger.Instance.Write("no file"));
        }

        [Fact]
        public void PipeDataSurvivesTheXmlRoundTrip()
        {
            // The "&" must be escaped on the way out and restored on the way back. The output
            // starts with an XML declaration.
            string xml = Utils.XmlSerialize(new PipeData("get_object", "<a>&</a>", true));
            Assert.StartsWith("<?xml", xml, StringComparison.Ordinal);
            PipeData data = Utils.XmlDeserialize<PipeData>(xml);
            Assert.Equal("get_object", data.Command);
            Assert.Equal("<a>&</a>", data.DataString);
            Assert.True(data.Success);
            // A PipeData built from only a command comes back with Success false.
            Assert.False(Utils.XmlDeserialize<PipeData>(Utils.XmlSerialize(new PipeData("x"))).Success);
        }

        [Fact]
        public void TimesConvertToAndFromSecondsSinceTheEpoch()
        {
            // 86400 seconds is exactly one day after the epoch. 1.9 seconds converts to 1, so
            // fractions are dropped. A date before 1970 gives a negative count.
            Assert.Equal(new DateTime(1970, 1, 2), Utils.CTimeToDateTime(86400));
            Assert.Equal(1, Utils.DateTimeToCTime(new DateTime(1970, 1, 1).AddSeconds(1.9)));
            Assert.Equal(-86400, Utils.DateTimeToCTime(new DateTime(1969, 12, 31)));
        }

        [Fact]
        public void OnlyExtendersGetAUserPostfix()
        {
            // The postfix is empty only when "console" is true or there are no settings at all.
            // With "console" false or absent, it is the user name with spaces and backslashes
            // replaced by underscores.
            Assert.Equal("", Utils.GetPostfix(new Dictionary<string, object> { { "console", true } }));
            Assert.Equal("", Utils.GetPostfix(null));
            string user = Environment.UserName.Replace(" ", "_").Replace("\\", "_");
            Assert.Equal(user, Utils.GetPostfix(new Dictionary<string, object> { { "console", false } }));
            Assert.Equal(user, Utils.GetPostfix(new Dictionary<string, object>()));
        }

        [Fact]
        public void PipeServerAnswersEachClientThroughItsHandler()
        {
            // The handler edits the received PipeData in place, and that same object is sent back
            // as the reply.
            PipeServer server = new PipeServer("dvblink-test-pipe", delegate(object sender, PipeData data)
            {
                if (data.Command == "fail")
                    throw new Exception("refused");
                data.DataString = data.DataString.ToUpper();
                data.Success = true;
            });
            server.Start();
            try
            {
                // Two clients in a row show that the server accepts a new connection after
                // answering one.
                for (int i = 0; i < 2; i++)
                {
                    PipeClient client = new PipeClient("dvblink-test-pipe");
                    Assert.True(client.Connect(5000));
                    Assert.True(client.Write(new PipeData("echo", "hello " + i)));
                    PipeData reply;
                    Assert.True(client.Read(out reply));
                    Assert.Equal("echo", reply.Command);
                    Assert.Equal("HELLO " + i, reply.DataString);
                    Assert.True(reply.Success);
                }

                PipeClient failing = new PipeClient("dvblink-test-pipe");
                Assert.True(failing.Connect(5000));
                Assert.True(failing.Write(new PipeData("fail")));
                PipeData refused;
                // An exception in the handler still produces a reply, with Success false and the
                // exception message as data.
                Assert.True(failing.Read(out refused));
                Assert.False(refused.Success);
                Assert.Equal("refused", refused.DataString);
            }
            finally
            {
                server.Stop();
            }
            // After Stop, no connection succeeds within 200 ms.
            Assert.False(new PipeClient("dvblink-test-pipe").Connect(200));
        }
    }
}
