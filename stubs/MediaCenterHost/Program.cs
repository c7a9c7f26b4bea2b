// Stand-in for the Media Center shell. It does for an add-in what the shell does and no more:
//   MediaCenterHost run <assembly> <type> <entry point id> <category> [guide file]
// loads the add-in, fills the host's guide from the guide file, calls Initialize and Launch, then
// reads typed lines until "quit" or the end of input and calls Uninitialize.
//   MediaCenterHost pipe <command> [xml]
// sends one command on the background service's pipe, as the TV server does, and prints the reply.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DVBLink.Common;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

static class Program
{
    private const BindingFlags MEMBERS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private static AddInHost host_;

    static int Main(string[] args)
    {
        if (args.Length >= 2 && args[0] == "pipe")
            return SendPipeCommand(args[1], args.Length > 2 ? args[2] : string.Empty);
        if (args.Length < 5 || args[0] != "run")
        {
            Console.Error.WriteLine("usage: MediaCenterHost run <assembly> <type> <entry point id> <category> [guide file]");
            Console.Error.WriteLine("       MediaCenterHost pipe <command> [xml]");
            return 2;
        }

        if (args.Length > 5)
            GuideFile.Load(Microsoft.MediaCenter.Pvr.Util.DefaultObjectStore, args[5]);
        Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(args[1]));
        object addin = Activator.CreateInstance(assembly.GetType(args[2], true));

        host_ = new AddInHost();
        HistoryOrientedPageSession.PageChanged = delegate(PageRecord page) { Console.WriteLine("page: " + page.Uri); };
        ModelItem.PropertyChangedListener = delegate(object model, string property) { if (IsShown(model)) Console.WriteLine("changed: " + model.GetType().Name + "." + property + " = " + Show(Read(model, property))); };
        host_.MediaCenterEnvironment.DialogShown = delegate(DialogRecord dialog) { Console.WriteLine("dialog: [" + dialog.Caption + "] " + dialog.Text + " (" + string.Join(", ", dialog.Buttons) + ") -> " + dialog.Answer); };
        host_.MediaCenterEnvironment.MediaPlayed = delegate(object media) { Console.WriteLine("play: " + media); };

        ((IAddInModule)addin).Initialize(new Dictionary<string, object>(), new Dictionary<string, object> { { "ID", args[3] }, { "Category", args[4] } });
        ((IAddInEntryPoint)addin).Launch(host_);
        Console.WriteLine("launched " + args[2] + " " + args[4]);

        string line;
        // Typed commands stand in for the remote and the markup; unlike the shell, no page is
        // drawn, and models are read and called through reflection.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try
            {
                Execute(Split(line));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException.Message : e.Message));
            }
        }
        ((IAddInModule)addin).Uninitialize();
        Console.WriteLine("uninitialized");
        return 0;
    }

    /// <summary>Only changes of the models of the page on screen are printed.</summary>
    private static bool IsShown(object model)
    {
        HistoryOrientedPageSession session = HistoryOrientedPageSession.Latest;
        return session != null && session.CurrentPage != null && session.CurrentPage.Properties.Values.Contains(model);
    }

    private static void Execute(List<string> words)
    {
        if (words.Count == 0)
            return;
        HistoryOrientedPageSession session = HistoryOrientedPageSession.Latest;
        PageRecord page = session == null ? null : session.CurrentPage;
        object model = page != null && page.Properties.ContainsKey("Page") ? page.Properties["Page"] : null;
        switch (words[0])
        {
            case "page":
                if (page == null)
                {
                    Console.WriteLine("no page");
                    return;
                }
                Console.WriteLine("page: " + page.Uri);
                foreach (KeyValuePair<string, object> property in page.Properties)
                    ShowModel(property.Key, property.Value);
                break;
            case "gallery":
                ((Command)((IList)Read(model, "Content"))[int.Parse(words[1])]).Invoke();
                break;
            case "details":
                ((Command)((IList)Read(model, "Commands"))[int.Parse(words[1])]).Invoke();
                break;
            case "filter":
                ((Choice)Read(model, "Filters")).ChosenIndex = int.Parse(words[1]);
                break;
            case "answer":
                host_.MediaCenterEnvironment.AnswerNextDialog(int.Parse(words[1]));
                break;
            case "back":
                if (model != null && model.GetType().GetMethod("BackPageHandler", MEMBERS) != null)
                    model.GetType().GetMethod("BackPageHandler", MEMBERS).Invoke(model, null);
                session.BackPage();
                break;
            default:
                Call(page, words[0], words.Skip(1).ToArray());
                break;
        }
    }

    /// <summary>Calls a markup-visible method of a page model, as the markup would.</summary>
    private static void Call(PageRecord page, string name, string[] args)
    {
        foreach (object model in page.Properties.Values)
        {
            MethodInfo method = model.GetType().GetMethods(MEMBERS).FirstOrDefault(m => m.Name == name && m.GetCustomAttribute<MarkupVisibleAttribute>() != null && m.GetParameters().Length == args.Length);
            if (method != null)
            {
                object[] values = method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray();
                method.Invoke(model, values);
                return;
            }
        }
        Console.WriteLine("unknown command: " + name);
    }

    private static void ShowModel(string key, object model)
    {
        Console.WriteLine(key + ": " + model.GetType().Name);
        foreach (PropertyInfo property in model.GetType().GetProperties(MEMBERS).Where(IsMarkupVisible).OrderBy(p => p.Name))
        {
            object value = property.GetValue(model);
            Console.WriteLine("  " + property.Name + " = " + Show(value));
            if (value is IList && !(value is string))
            {
                int index = 0;
                foreach (object item in (IList)value)
                    Console.WriteLine("    [" + index++ + "] " + Show(item));
            }
        }
    }

    /// <summary>Public properties of the page models, and the private ones marked for the markup.</summary>
    private static bool IsMarkupVisible(PropertyInfo property)
    {
        if (property.GetIndexParameters().Length > 0 || property.Name == "Data" || property.Name == "Owner")
            return false;
        return property.GetCustomAttribute<MarkupVisibleAttribute>() != null || (property.GetMethod != null && property.GetMethod.IsPublic);
    }

    private static object Read(object model, string property)
    {
        return model.GetType().GetProperty(property, MEMBERS).GetValue(model);
    }

    private static string Show(object value)
    {
        if (value == null)
            return "(none)";
        if (value is string)
            return "\"" + value + "\"";
        if (value is Choice)
            return "choice of " + string.Join(", ", ((Choice)value).Options.Cast<ModelItem>().Select(o => o.Description)) + ", chosen " + ((Choice)value).ChosenIndex;
        if (value is ModelItem)
        {
            ModelItem item = (ModelItem)value;
            PropertyInfo type = value.GetType().GetProperty("Type");
            return value.GetType().Name + " \"" + item.Description + "\"" + (type != null ? " type " + type.GetValue(value) : "");
        }
        if (value is ICollection)
            return ((ICollection)value).Count + " items";
        return value.ToString();
    }

    /// <summary>Splits a typed line into words; double quotes keep spaces in a word.</summary>
    private static List<string> Split(string line)
    {
        return Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
    }

    private static int SendPipeCommand(string command, string xml)
    {
        PipeClient client = new PipeClient(DVBLinkConstants.DVBLINK_BACKEND_PIPE);
        PipeData reply;
        if (!client.Connect(5000) || !client.Write(new PipeData(command, xml)) || !client.Read(out reply))
        {
            Console.WriteLine("no reply");
            return 1;
        }
        Console.WriteLine("command: " + reply.Command);
        Console.WriteLine("success: " + reply.Success);
        Console.WriteLine(reply.DataString);
        return reply.Success ? 0 : 1;
    }
}
