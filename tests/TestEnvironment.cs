/*
 * Builds, from files kept in the repository, the directory layout the backend reads at run time.
 * Tests call Install, or InstallWithGuide when the guide must be filled, before they use the
 * backend, and then read the server's data files with ReadData. Tests run one at a time because
 * they all share this fixed directory and the host's default object store.
 */
using System;
using System.IO;
using System.Xml;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DVBLink.Tests
{
    /// <summary>
    /// Installs what the TV server leaves on a machine: the settings file, the language file, the
    /// native library stand-in and a fresh copy of its data, under /usr/share/tortetix/dvblink.
    /// </summary>
    static class TestEnvironment
    {
        /// <summary>
        /// Resolved once, at type initialization, by walking up from the test binaries to the
        /// directory that holds the solution file.
        /// </summary>
        public static readonly string Root = FindRoot();
        public static readonly string DVBLinkDirectory = "/usr/share/tortetix/dvblink";
        public static readonly string ServerDirectory = Path.Combine(DVBLinkDirectory, "server");
        public static readonly string DataDirectory = Path.Combine(ServerDirectory, "data");

        /// <summary>
        /// Each call writes the settings file again from the template, so options from an earlier
        /// call never carry over; a null install_path means the server directory.
        /// </summary>
        public static void Install(bool sync_disabled = false, string install_path = null, string language = "English.xml")
        {
            Directory.CreateDirectory(Path.Combine(DVBLinkDirectory, "languages"));
            Directory.CreateDirectory(ServerDirectory);
            XmlDocument settings = new XmlDocument();
            settings.Load(Path.Combine(Root, "stubs/ConfigProvider/dvblink_settings.xml"));
            settings.SelectSingleNode("//install_path").InnerText = install_path ?? ServerDirectory;
            // The settings file stores this flag as 1 or 0.
            settings.SelectSingleNode("//is_channel_sync_disabled").InnerText = sync_disabled ? "1" : "0";
            settings.SelectSingleNode("//language").InnerText = language;
            settings.Save(Path.Combine(DVBLinkDirectory, "dvblink_settings.xml"));
            File.Copy(Path.Combine(Root, "DVBLinkCommon/languages/English.xml"), Path.Combine(DVBLinkDirectory, "languages/English.xml"), true);

            // The library may be mapped by this process already, so it is replaced, never rewritten.
            string library = Path.Combine(ServerDirectory, "mc_config_provider.dll");
            File.Copy(Path.Combine(Root, "stubs/ConfigProvider/build/mc_config_provider.dll"), library + ".new", true);
            File.Move(library + ".new", library, true);
            // The data is deleted and copied again, so every test starts from the same files.
            if (Directory.Exists(DataDirectory))
                Directory.Delete(DataDirectory, true);
            CopyDirectory(Path.Combine(Root, "stubs/ConfigProvider/data"), DataDirectory);
        }

        /// <summary>Installs the TV server and fills the host's guide from the start commands' guide file.</summary>
        public static void InstallWithGuide()
        {
            Install();
            // Fills the host's default object store from the guide file after the server files are
            // in place.
            Microsoft.MediaCenter.Guide.GuideFile.Load(Microsoft.MediaCenter.Pvr.Util.DefaultObjectStore, Path.Combine(Root, "stubs/MediaCenterHost/guide.txt"));
        }

        public static string ReadData(string name)
        {
            // Trimmed, so a trailing newline in a data file does not affect comparisons.
            return File.ReadAllText(Path.Combine(DataDirectory, name)).Trim();
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            // Copies without overwrite, which works because Install deletes the target first.
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        private static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            // Goes up one parent directory at a time until the solution file is found.
            while (!File.Exists(Path.Combine(dir, "DVBLink.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
