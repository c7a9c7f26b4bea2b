/*
 * Drives the frontend media library as a viewer would, next to a running background service. Tiles
 * are invoked to walk from the sources through the categories to the recordings, then to a
 * recording's details and its commands. The helpers read the current page model after every
 * navigation, so each step both checks the page name and hands the next step its model. Dialog
 * answers are queued on the host before a command runs. Deletions and stops are checked both in
 * the UI and in the test server's items.txt. The last test changes server state directly over the
 * pipe so the library's own request is refused.
 */
using System.Collections;
using System.Linq;
using DVBLinkFrontend;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Xunit;

namespace DVBLink.Tests
{
    public class MediaLibraryTests
    {
        private static GalleryPage Gallery(AddIn library)
        {
            // Throws unless the current page is a gallery, so a navigation that lands elsewhere
            // fails here.
            Assert.Equal("GalleryPage", library.PageName);
            return (GalleryPage)library.Model("Page");
        }

        private static ThumbnailCommand Tile(GalleryPage page, string description)
        {
            // Throws if no tile, or more than one tile, has the given name.
            return page.Content.Cast<ThumbnailCommand>().Single(t => Name(t) == description);
        }

        /// <summary>Category tiles carry no caption; the container they open has the name.</summary>
        private static string Name(ThumbnailCommand tile)
        {
            Container container = tile.Data["container"] as Container;
            // Falls back to the tile's own description for items that open no container, such as
            // recordings.
            return container != null ? container.Name : tile.Description;
        }

        /// <summary>Opens the source, the recorded-TV type and its container of all recordings.</summary>
        private static GalleryPage OpenRecordings(AddIn library)
        {
            // Every Invoke moves to a new page, so the gallery is read again before each tile
            // lookup.
            Tile(Gallery(library), "TV Server").Invoke();
            Tile(Gallery(library), "Recorded TV").Invoke();
            Tile(Gallery(library), "All recordings").Invoke();
            return Gallery(library);
        }

        private static DetailsPage OpenDetails(AddIn library, GalleryPage gallery, string title)
        {
            Tile(gallery, title).Invoke();
            Assert.Equal("DetailsPage", library.PageName);
            return (DetailsPage)library.Model("Page");
        }

        private static DetailsCommand Action(DetailsPage details, DetailsActionType type)
        {
            // Yields null when the details page does not offer that command, which tests use to
            // check for its absence.
            return details.Commands.Cast<DetailsCommand>().SingleOrDefault(c => c.Type == (int)type);
        }

        [Fact]
        public void RootGalleryListsTheSources()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn library = AddIn.MediaLibrary())
            {
                GalleryPage root = Gallery(library);
                Assert.Equal("media library", root.Description);
                Assert.False(root.IsApplicationBusy);
                Assert.Equal(new[] { "TV Server" }, root.Content.Cast<ThumbnailCommand>().Select(t => t.Description));
                // The Application model the markup uses must be the static current library
                // instance.
                Assert.Same(library.Model("Application"), MediaLibrary.Current);
                Assert.True(library.Host.ApplicationContext.SingleInstance);
            }
        }

        [Fact]
        public void RecordingsArriveAcrossPages()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn library = AddIn.MediaLibrary())
            {
                Tile(Gallery(library), "TV Server").Invoke();
                GalleryPage categories = Gallery(library);
                // Categories show as medium tiles and recordings as a small list.
                Assert.Equal(GalleryItemType.MediumTile, categories.ItemSize);
                Tile(categories, "Recorded TV").Invoke();
                Assert.Equal(new[] { "All recordings", "News" }, Gallery(library).Content.Cast<ThumbnailCommand>().Select(Name));
                Tile(Gallery(library), "All recordings").Invoke();

                GalleryPage recordings = Gallery(library);
                Assert.Equal("all recordings", recordings.Description);
                Assert.False(recordings.IsApplicationBusy);
                Assert.Equal(GalleryItemType.SmallList, recordings.ItemSize);
                // All 60 recordings must be present once loading has finished, in order from 01 to
                // 60.
                Assert.Equal(60, recordings.Content.Count);
                Assert.Equal("Recording 01", ((ThumbnailCommand)recordings.Content[0]).Description);
                Assert.Equal("Recording 60", ((ThumbnailCommand)recordings.Content[59]).Description);
            }
        }

        [Fact]
        public void FocusDescribesTheContainerOrTheItem()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn library = AddIn.MediaLibrary())
            {
                Tile(Gallery(library), "TV Server").Invoke();
                Tile(Gallery(library), "Recorded TV").Invoke();
                GalleryPage categories = Gallery(library);
                // Focus is simulated by calling ItemFocused through reflection with the index of
                // the focused tile.
                AddIn.Call(categories, "ItemFocused", 0);
                Assert.Equal("All recordings", categories.ItemName);
                Assert.Equal("Every recording of the server", categories.ItemDescription);
                // A focused container shows its item count instead of channel and duration.
                Assert.Equal("Items: 60", categories.ItemMediaInfo);

                Tile(categories, "All recordings").Invoke();
                GalleryPage recordings = Gallery(library);
                AddIn.Call(recordings, "ItemFocused", 0);
                Assert.Equal("Recording 01", recordings.ItemName);
                Assert.Equal("Description of recording 01", recordings.ItemDescription);
                // A recording's media info starts with the channel name and ends with its
                // duration, each set apart by two spaces.
                Assert.StartsWith("Two  ", recordings.ItemMediaInfo);
                Assert.EndsWith("  31 min", recordings.ItemMediaInfo);

                // A focus outside the gallery clears the description.
                AddIn.Call(recordings, "ItemFocused", 60);
                Assert.Equal("", recordings.ItemName);
                Assert.Equal("", recordings.ItemMediaInfo);
            }
        }

        [Fact]
        public void FilterSwitchesBetweenListAndTiles()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn library = AddIn.MediaLibrary())
            {
                GalleryPage recordings = OpenRecordings(library);
                Assert.Equal(new[] { "list", "tiles" }, recordings.Filters.Options.Cast<ModelItem>().Select(f => f.Description));
                // Choosing the second filter switches to small tiles and choosing the first
                // switches back. The content stays 60 items throughout.
                recordings.Filters.ChosenIndex = 1;
                Assert.Equal(GalleryItemType.SmallTile, recordings.ItemSize);
                Assert.Equal(60, recordings.Content.Count);
                recordings.Filters.ChosenIndex = 0;
                Assert.Equal(GalleryItemType.SmallList, recordings.ItemSize);
                Assert.Equal("Recording 01", ((ThumbnailCommand)recordings.Content[0]).Description);
            }
        }

        [Fact]
        public void DetailsShowTheRecordingAndItsCommands()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn library = AddIn.MediaLibrary())
            {
                GalleryPage recordings = OpenRecordings(library);
                DetailsPage details = OpenDetails(library, recordings, "Recording 01");
                Assert.Equal("details", details.Description);
                Assert.Equal("Recording 01", details.Title);
                // The metadata ends with the channel number and the channel name.
                Assert.EndsWith("   2   Two", details.Metadata);
                Assert.Equal("Description of recording 01\n", details.Summary);
                Assert.Equal("31 min", details.Footer);
                Assert.Equal("resx://DVBLinkFrontend/DVBLinkFrontend.Resources/recorded_tv_cover", details.Thumbnail.Source);
                // In progress and not deletable: play and stop.
                Assert.Equal(new[] { (int)DetailsActionType.Play, (int)DetailsActionType.StopRecord }, details.Commands.Cast<DetailsCommand>().Select(c => c.Type));

                // Going back returns to the recordings gallery, whose tiles are still valid for
                // the next lookup.
                library.Session.BackPage();
                DetailsPage finished = OpenDetails(library, recordings, "Recording 02");
                Assert.Equal(new[] { (int)DetailsActionType.Play, (int)DetailsActionType.Delete }, finished.Commands.Cast<DetailsCommand>().Select(c => c.Type));
            }
        }

        [Fact]
        public void PlayStartsTheUrlAndResumesItTheSecondTime()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn library = AddIn.MediaLibrary())
            {
                DetailsPage details = OpenDetails(library, OpenRecordings(library), "Recording 03");
                MediaCenterEnvironment environment = library.Host.MediaCenterEnvironment;
                Action(details, DetailsActionType.Play).Invoke();
                Assert.Equal(new object[] { "http://localhost:8100/recordings/rec03.ts" }, environment.PlayedMedia);
                Assert.True(environment.MediaExperience.IsFullScreen);

                // A play rate of 1 makes the transport count as playing, so the second Play
                // resumes it and adds no new media entry.
                environment.MediaExperience.Transport.PlayRate = 1;
                Action(details, DetailsActionType.Play).Invoke();
                Assert.Single(environment.PlayedMedia);
                Assert.Equal(PlayState.Playing, environment.MediaExperience.Transport.PlayState);
            }
        }

        [Fact]
        public void DeleteAsksAndRemovesOnlyOnYes()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn library = AddIn.MediaLibrary())
            {
                GalleryPage recordings = OpenRecordings(library);
                DetailsPage details = OpenDetails(library, recordings, "Recording 02");
                // The answer is queued before the command because the confirmation dialog is
                // answered as soon as it is shown. 101 leaves everything in place, and 100 below
                // performs the delete.
                library.Host.MediaCenterEnvironment.AnswerNextDialog(101);
                Action(details, DetailsActionType.Delete).Invoke();
                Assert.Equal("Delete this recording?", library.LastDialog.Text);
                Assert.Equal(new[] { "Yes", "No" }, library.LastDialog.Buttons);
                Assert.Equal(60, recordings.Content.Count);
                Assert.Contains("rec02", TestEnvironment.ReadData("media/server/recorded/all/items.txt"));

                library.Host.MediaCenterEnvironment.AnswerNextDialog(100);
                Action(details, DetailsActionType.Delete).Invoke();
                // A confirmed delete drops the tile, removes rec02 from the server's items file
                // and navigates back to the gallery.
                Assert.Equal(59, recordings.Content.Count);
                Assert.DoesNotContain(recordings.Content.Cast<ThumbnailCommand>(), t => t.Description == "Recording 02");
                Assert.DoesNotContain("rec02", TestEnvironment.ReadData("media/server/recorded/all/items.txt"));
                Assert.Equal("GalleryPage", library.PageName);
            }
        }

        [Fact]
        public void StopRecordingTurnsTheItemIntoAFinishedOne()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn library = AddIn.MediaLibrary())
            {
                DetailsPage details = OpenDetails(library, OpenRecordings(library), "Recording 01");
                library.Host.MediaCenterEnvironment.AnswerNextDialog(101);
                Action(details, DetailsActionType.StopRecord).Invoke();
                Assert.Equal("Stop this recording?", library.LastDialog.Text);
                // A declined stop keeps the stop command on offer.
                Assert.NotNull(Action(details, DetailsActionType.StopRecord));

                library.Host.MediaCenterEnvironment.AnswerNextDialog(100);
                Action(details, DetailsActionType.StopRecord).Invoke();
                Assert.Equal(new[] { (int)DetailsActionType.Play }, details.Commands.Cast<DetailsCommand>().Select(c => c.Type));
                // Once stopped, rec01's record in the server's items file must match this
                // tab-separated line exactly.
                Assert.Contains("rec01\tRecording 01\tDescription of recording 01\tTwo\t2\t1796003600\t1860\t2\t", TestEnvironment.ReadData("media/server/recorded/all/items.txt"));
            }
        }

        [Fact]
        public void RefusalsOfTheServerShowErrorDialogs()
        {
            TestEnvironment.Install();
            using (AddIn service = AddIn.BackgroundService())
            using (AddIn library = AddIn.MediaLibrary())
            {
                GalleryPage recordings = OpenRecordings(library);
                DetailsPage deleted = OpenDetails(library, recordings, "Recording 04");
                // rec04 is removed over the pipe first, so the library's own delete is refused by
                // the server. The gallery still shows all 60 items afterwards.
                AddIn.Send("remove_object", "<object_remover xmlns=\"http://www.tortetix.com\"><object_id>server/recorded/all/rec04</object_id></object_remover>");
                library.Host.MediaCenterEnvironment.AnswerNextDialog(100);
                Action(deleted, DetailsActionType.Delete).Invoke();
                Assert.Equal("The recording could not be deleted", library.LastDialog.Text);
                Assert.Equal("Error", library.LastDialog.Caption);
                Assert.Equal(60, recordings.Content.Count);

                library.Session.BackPage();
                DetailsPage stopped = OpenDetails(library, recordings, "Recording 01");
                // Stopping rec01 directly first means the library's stop request fails, because a
                // recording is stopped only once.
                AddIn.Send("stop_recording", "<stop_recording xmlns=\"http://www.tortetix.com\"><object_id>server/recorded/all/rec01</object_id></stop_recording>");
                library.Host.MediaCenterEnvironment.AnswerNextDialog(100);
                Action(stopped, DetailsActionType.StopRecord).Invoke();
                Assert.Equal("The recording could not be stopped", library.LastDialog.Text);
            }
        }
    }
}
