/*
 * xUnit tests that open the settings screen, press its menu entries and check the page shown, its
 * status text and any dialog raised. Click passes a page label and button caption to the
 * Application model's MenuProcessing, and Text reads a string property from the same model. Each
 * test installs the environment first. Most also start the background service, and the last test
 * leaves it out to check the screen's error path.
 */
using Xunit;

namespace DVBLink.Tests
{
    public class SettingsScreenTests
    {
        /// <summary>
        /// The page label chooses the handler, so a caption under an unknown label is not acted on.
        /// </summary>
        private static void Click(AddIn screen, string page_label, string caption)
        {
            AddIn.Call(screen.Model("Application"), "MenuProcessing", page_label, caption);
        }

        private static string Text(AddIn screen, string property)
        {
            return (string)AddIn.Get(screen.Model("Application"), property);
        }

        [Fact]
        public void ChannelSyncReportsDoneOrDisabled()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn screen = AddIn.SettingsScreen())
            {
                Assert.Equal("MainPage", screen.PageName);
                Assert.Equal("Synchronize channels", Text(screen, "SyncChannelsButtonName"));
                Click(screen, "main_page", "Synchronize channels");
                Assert.Equal("Channels were synchronized", screen.LastDialog.Text);
                Assert.Equal("Information", screen.LastDialog.Caption);
                // refresh_count.txt records how many channel refreshes the sync caused.
                Assert.Equal("1", TestEnvironment.ReadData("refresh_count.txt"));

                // Reinstalling with sync disabled while the screen is open resets the count, which
                // must stay at 0.
                TestEnvironment.Install(sync_disabled: true);
                Click(screen, "main_page", "Synchronize channels");
                Assert.Equal("Channel synchronization is disabled", screen.LastDialog.Text);
                Assert.Equal("Error", screen.LastDialog.Caption);
                Assert.Equal("0", TestEnvironment.ReadData("refresh_count.txt"));
            }
        }

        [Fact]
        public void RecorderPageShowsMakesDefaultAndResets()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn screen = AddIn.SettingsScreen())
            {
                Click(screen, "main_page", "Recorder settings");
                Assert.Equal("Recorder", screen.PageName);
                Assert.Equal("Media Center is not the default recorder", Text(screen, "RecorderSettingsMessage"));
                Click(screen, "recorder_page", "Make default recorder");
                Assert.Equal("Media Center is the default recorder", Text(screen, "RecorderSettingsMessage"));
                Click(screen, "recorder_page", "Reset recorder");
                Assert.Equal("Media Center is not the default recorder", Text(screen, "RecorderSettingsMessage"));
                // Recorder page actions update the message text without raising any dialog.
                Assert.Equal(0, screen.DialogCount);
            }
        }

        [Fact]
        public void ParentalPageLocksAndUnlocksWithThePin()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn screen = AddIn.SettingsScreen())
            {
                Click(screen, "main_page", "Parental control");
                Assert.Equal("ParentalControl", screen.PageName);
                Assert.Equal("Parental lock is off", Text(screen, "ParentalControlMessage"));
                Click(screen, "parental_page", "Lock");
                Assert.Equal("Parental lock is on", Text(screen, "ParentalControlMessage"));

                Click(screen, "parental_page", "Unlock");
                Assert.Equal("ParentalUnlock", screen.PageName);
                // A wrong PIN shows a warning and keeps the unlock page open.
                AddIn.Call(screen.Model("Application"), "OnPincodeEntered", "0000");
                Assert.Equal("Wrong PIN", screen.LastDialog.Text);
                Assert.Equal("Warning", screen.LastDialog.Caption);
                Assert.Equal("ParentalUnlock", screen.PageName);

                // The right PIN returns to the parental page with the lock off.
                AddIn.Call(screen.Model("Application"), "OnPincodeEntered", "1234");
                Assert.Equal("ParentalControl", screen.PageName);
                Assert.Equal("Parental lock is off", Text(screen, "ParentalControlMessage"));
            }
        }

        [Fact]
        public void AnUnknownPageLabelIsNotImplemented()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn screen = AddIn.SettingsScreen())
            {
                // A known caption under an unknown page label shows the not-implemented dialog and
                // triggers no refresh.
                Click(screen, "other_page", "Synchronize channels");
                Assert.Equal("This function is not implemented", screen.LastDialog.Text);
                Assert.Equal("0", TestEnvironment.ReadData("refresh_count.txt"));
            }
        }

        [Fact]
        public void WithoutTheBackgroundServiceNothingResponds()
        {
            TestEnvironment.Install();
            using (AddIn screen = AddIn.SettingsScreen())
            {
                // Without the service the page still changes, but an error dialog reports the
                // service silent.
                Click(screen, "main_page", "Recorder settings");
                Assert.Equal("Recorder", screen.PageName);
                Assert.Equal("The background service does not respond", screen.LastDialog.Text);
                Assert.Equal("Error", screen.LastDialog.Caption);

                Click(screen, "parental_page", "Unlock");
                AddIn.Call(screen.Model("Application"), "OnPincodeEntered", "1234");
                Assert.Equal("ParentalUnlock", screen.PageName);
                // Two dialogs have been shown by this point, and the PIN is not accepted, so the
                // unlock page stays open.
                Assert.Equal(2, screen.DialogCount);
                Assert.Equal("The background service does not respond", screen.LastDialog.Text);
            }
        }
    }
}
