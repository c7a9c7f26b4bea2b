/*
 * Launches a DVBLink add-in module in-process the way Media Center would, and gives tests
 * reflection access to the page models the markup binds to. Launch builds the host, calls
 * Initialize and then Launch on the module, and keeps the page session only if launching opened
 * one. Tests then read the current page, its models and the dialogs recorded by the host, and they
 * talk to the running backend over its named pipe. Dispose uninitializes the module, which the
 * tests rely on to shut the pipe down again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DVBLink.Common;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;

namespace DVBLink.Tests
{
    /// <summary>
    /// An add-in launched as the shell launches it, with the markup's ways of reaching its models.
    /// </summary>
    class AddIn : IDisposable
    {
        public AddInHost Host { get; private set; }
        public HistoryOrientedPageSession Session { get; private set; }
        private IAddInModule module_;

        /// <summary>
        /// Both backend entry points share one add-in ID and differ only in the category passed to
        /// Initialize, which is what selects the service or the settings screen.
        /// </summary>
        public static AddIn BackgroundService() { return Launch(new global::DVBLinkBackend.DVBLinkBackend(), "{D3CBA05A-EBBE-44d3-A32F-85E4A8246C30}", "Background"); }
        public static AddIn SettingsScreen() { return Launch(new global::DVBLinkBackend.DVBLinkBackend(), "{D3CBA05A-EBBE-44d3-A32F-85E4A8246C30}", "Settings"); }
        public static AddIn MediaLibrary() { return Launch(new global::DVBLinkFrontend.DVBLinkFrontend(), "{D2828050-9EB1-4994-B9F8-9037EA09DB36}", "MediaLibrary"); }

        public static AddIn Launch(IAddInModule module, string id, string category)
        {
            AddIn addin = new AddIn();
            addin.module_ = module;
            addin.Host = new AddInHost();
            // The latest session is captured before the launch so that a session is taken only if
            // this launch created one. A background service opens no page, so its Session stays
            // null.
            HistoryOrientedPageSession before = HistoryOrientedPageSession.Latest;
            module.Initialize(new Dictionary<string, object>(), new Dictionary<string, object> { { "ID", id }, { "Category", category } });
            ((IAddInEntryPoint)module).Launch(addin.Host);
            if (HistoryOrientedPageSession.Latest != before)
                addin.Session = HistoryOrientedPageSession.Latest;
            return addin;
        }

        /// <summary>
        /// Keeps the text after the last '/', so "…/GalleryPage" yields "GalleryPage". A URI
        /// without a slash is returned whole because LastIndexOf gives -1 and the substring starts
        /// at 0. This throws when no session was opened.
        /// </summary>
        public string PageName { get { string uri = Session.CurrentPage.Uri; return uri.Substring(uri.LastIndexOf('/') + 1); } }
        public object Model(string key) { return Session.CurrentPage.Properties[key]; }
        /// <summary>
        /// Yields null rather than throwing when the host has shown no dialog yet.
        /// </summary>
        public DialogRecord LastDialog { get { List<DialogRecord> all = Host.MediaCenterEnvironment.Dialogs; return all.Count > 0 ? all[all.Count - 1] : null; } }
        public int DialogCount { get { return Host.MediaCenterEnvironment.Dialogs.Count; } }

        public static object Call(object target, string method, params object[] args)
        {
            // Non-public instance members are included so tests can drive handlers the markup
            // calls. If the name is missing, GetMethod returns null and the call throws a
            // NullReferenceException; an overloaded name throws an AmbiguousMatchException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
        }

        public static object Get(object target, string property)
        {
            return target.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>Sends one command on the backend pipe, as the add-ins and the TV server do.</summary>
        public static PipeData Send(string command, string xml = "")
        {
            PipeClient client = new PipeClient(DVBLinkConstants.DVBLINK_BACKEND_PIPE);
            // The connection attempt waits up to 2000 ms. A null result covers a failed connect,
            // write or read, and tests use that to show that no backend is listening.
            if (!client.Connect(2000) || !client.Write(new PipeData(command, xml)))
                return null;
            PipeData reply;
            return client.Read(out reply) ? reply : null;
        }

        public static bool SendForBool(string command, string xml = "")
        {
            PipeData reply = Send(command, xml);
            // The reply is dereferenced directly, so a missing backend raises a
            // NullReferenceException here instead of returning false.
            return reply.Success && Utils.XmlDeserialize<bool>(reply.DataString);
        }

        public void Dispose()
        {
            module_.Uninitialize();
        }
    }
}
