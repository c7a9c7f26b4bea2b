/*
 * Runs the background service against the test environment and drives every backend pipe command
 * the way the add-ins and the TV server would. Each command's reply and its side effects in the
 * data directory are checked in sequence. Later steps depend on the state left by earlier ones,
 * such as the recorder flag, parental control and removed objects. The last two tests install
 * broken settings and expect an error dialog and no listening pipe.
 */
using System.IO;
using DVBLink.Common;
using Xunit;

namespace DVBLink.Tests
{
    public class BackendTests
    {
        /// <summary>
        /// Wraps an ID in the element the requester XML expects, e.g. "server/none" becomes
        /// "&lt;object_id&gt;server/none&lt;/object_id&gt;".
        /// </summary>
        private static string Object(string id) { return "<object_id>" + id + "</object_id>"; }

        [Fact]
        public void BackgroundServiceAnswersEveryCommandThroughTheLibrary()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            {
                Assert.Equal(0, service.DialogCount);

                // The test server counts refreshes in refresh_count.txt, so one sync must leave
                // exactly "1".
                Assert.True(AddIn.SendForBool("sync_channels"));
                Assert.Equal("1", TestEnvironment.ReadData("refresh_count.txt"));

                // The reported flag is the opposite of the value sent: set_recorder(false) makes
                // is_recorder true, and set_recorder(true) makes it false again.
                Assert.False(AddIn.SendForBool("is_recorder"));
                Assert.True(AddIn.SendForBool("set_recorder", Utils.XmlSerialize(false)));
                Assert.True(AddIn.SendForBool("is_recorder"));
                Assert.True(AddIn.SendForBool("set_recorder", Utils.XmlSerialize(true)));
                Assert.False(AddIn.SendForBool("is_recorder"));

                Assert.False(AddIn.SendForBool("is_parental_control"));
                Assert.True(AddIn.SendForBool("set_parental_control"));
                Assert.True(AddIn.SendForBool("is_parental_control"));
                // A wrong code is refused and leaves parental control on. Only "1234" clears it.
                Assert.False(AddIn.SendForBool("reset_parental_control", Utils.XmlSerialize("0000")));
                Assert.True(AddIn.SendForBool("is_parental_control"));
                Assert.True(AddIn.SendForBool("reset_parental_control", Utils.XmlSerialize("1234")));
                Assert.False(AddIn.SendForBool("is_parental_control"));

                PipeData address = AddIn.Send("get_server_address");
                Assert.True(address.Success);
                Assert.Equal("localhost", address.DataString);

                // A requester with no object ID returns the root, which lists the "server" object.
                PipeData root = AddIn.Send("get_object", "<object_requester xmlns=\"http://www.tortetix.com\"></object_requester>");
                Assert.True(root.Success);
                Assert.Contains("<object_id>server</object_id>", root.DataString);
                // An unknown object ID fails, but the reply still carries a message.
                PipeData unknown_object = AddIn.Send("get_object", "<object_requester xmlns=\"http://www.tortetix.com\">" + Object("server/none") + "</object_requester>");
                Assert.False(unknown_object.Success);
                Assert.NotEmpty(unknown_object.DataString);

                // Only an object that may be deleted is removed, and only once.
                string remover = "<object_remover xmlns=\"http://www.tortetix.com\">{0}</object_remover>";
                Assert.True(AddIn.SendForBool("remove_object", string.Format(remover, Object("server/recorded/all/rec02"))));
                Assert.False(AddIn.SendForBool("remove_object", string.Format(remover, Object("server/recorded/all/rec02"))));
                // rec01 is refused here, and the stop test below treats it as a recording still in
                // progress.
                Assert.False(AddIn.SendForBool("remove_object", string.Format(remover, Object("server/recorded/all/rec01"))));

                // Only a recording in progress is stopped.
                string stop = "<stop_recording xmlns=\"http://www.tortetix.com\">" + Object("server/recorded/all/rec01") + "</stop_recording>";
                Assert.True(AddIn.SendForBool("stop_recording", stop));
                Assert.False(AddIn.SendForBool("stop_recording", stop));

                PipeData not_a_command = AddIn.Send("no_such_command");
                Assert.False(not_a_command.Success);
                Assert.Equal("This function is not implemented", not_a_command.DataString);
            }
            // Once Dispose has uninitialized the service, nothing answers on the pipe.
            Assert.Null(AddIn.Send("is_recorder"));
        }

        [Fact]
        public void ALibraryThatCannotLoadShowsItsDialog()
        {
            // An install path that does not exist makes the TV server library fail to load. The
            // service then shows a dialog and opens no pipe.
            TestEnvironment.Install(install_path: "/nonexistent");
            using (AddIn service = AddIn.BackgroundService())
            {
                Assert.Equal("The TV server library could not be loaded", service.LastDialog.Text);
                Assert.Equal("Error", service.LastDialog.Caption);
                Assert.Null(AddIn.Send("is_recorder"));
            }
        }

        [Fact]
        public void AMissingLanguageFileShowsTheErrorDialog()
        {
            // A missing language file stops the service before the pipe opens, with the error text
            // already available.
            TestEnvironment.Install(language: "Missing.xml");
            using (AddIn service = AddIn.BackgroundService())
            {
                Assert.Equal("Unable to load language resource file", service.LastDialog.Text);
                Assert.Null(AddIn.Send("is_recorder"));
            }
        }
    }
}
