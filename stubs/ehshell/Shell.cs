// Stand-in for the Media Center shell program (ehshell.exe). It does the host's part for the
// MediaControl add-in: plays files (one ffdshow stand-in decoder per played file), TV and DVD,
// publishes the playback status as Media Center's status service does, runs the background add-in and
// the bootstrap, opens add-in pages with their entry-point parameters and shows dialogs. A viewer's
// actions come as typed commands (Shell.Execute; Main reads them from standard input).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.Samples.MediaState;
using Microsoft.MediaCenter.Shell;
using Microsoft.MediaCenter.UI;
using Microsoft.Win32;
using FFDShowStandIn;
using MediaCenter.Video;
using MediaControl;
using ServiceBus.UIFramework;

namespace EHShell
{
    /// <summary>
    /// The shell: what plays, the status service, the add-ins, and the typed commands.
    /// </summary>
    public class Shell
    {
        private const string registryKey = @"SOFTWARE\RallaTo\MediaControl";

        private readonly TextWriter output;
        private readonly MediaCenterEnvironment environment = new MediaCenterEnvironment();
        private readonly MediaStatusService status;
        private readonly PageBasedUCPService ucp = PageBasedUCPService.DefaultUCP;
        private readonly BlockingCollection<DialogResult> answers = new BlockingCollection<DialogResult>();
        /// <summary>
        /// File -> the play command that played it, so PlayMedia plays it the same way again.
        /// </summary>
        private readonly Dictionary<string, string> played = new Dictionary<string, string>();
        private FFDShowDecoder decoder;
        private SessionType session = SessionType.MSST_MEDIAPROCESSOR;
        private bool paused;
        private MCMLAddin page;

        /// <summary>
        /// Sets InstallDir to this folder when missing, starts the status service and the bootstrap.
        /// Lines the shell shows by itself (dialogs, menus, property changes) go to output.
        /// </summary>
        public Shell(TextWriter output)
        {
            this.output = output;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey))
                if (key.GetValue("InstallDir") == null)
                    key.SetValue("InstallDir", Path.GetDirectoryName(typeof(Shell).Assembly.Location));
            status = MediaStatusService.Start();
            environment.MediaPlayRequested += playMedia;
            environment.DialogAnswer = dialog;
            ucp.Shown += output.WriteLine;
            new MediaControlBootstrap();
        }

        /// <summary>
        /// The background add-in, once started by the "addin" command.
        /// </summary>
        public MediaControl.MediaControl AddIn { get; private set; }

        #region Commands
        /// <summary>
        /// Runs one command and returns its result line.
        /// </summary>
        public string Execute(string line)
        {
            string[] words = line.Trim().Split(new char[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1] : "";
            try
            {
                switch (words[0])
                {
                    case "play": return play(rest);
                    case "tv": return start(SessionType.MSST_TV, rest, null);
                    case "dvd": return start(SessionType.MSST_DVD, rest, null);
                    case "pause": return pause();
                    case "stop": return stop();
                    case "position": return seek(int.Parse(rest));
                    case "info":
                        publish(SessionType.MSST_SESSION, MediaStatusPropertyTag.MSPT_VISUALSTATE, new ValueVariant(rest == "open"));
                        return "info menu " + rest;
                    case "addin": return addin();
                    case "page": return openPage(rest);
                    case "get": return rest + " = " + format(pageProperty(rest).GetValue(PageAddIn, null));
                    case "set": return set(rest);
                    case "call": return call(rest);
                    case "menu": return rest.StartsWith("pick ") ? pick(rest.Substring(5)) : menu();
                    case "infobar":
                        return ucp.CurrentPage.InfoBarHelper.Show ? "info bar: " + ucp.CurrentPage.MediaInfo.Content : "info bar hidden";
                    case "answer":
                        answers.Add(rest == "yes" ? DialogResult.Yes : DialogResult.No);
                        return "answer " + rest;
                    case "quit": return quit();
                }
                return "unknown command: " + words[0];
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException)
                    e = e.InnerException;
                return "error: " + e.Message;
            }
        }

        /// <summary>
        /// play FILE SECONDS [audio:Name/lang,...] [subs:Name/lang,...]: a new decoder for the file;
        /// the first stream of each list is the enabled one.
        /// </summary>
        private string play(string arguments)
        {
            string[] args = arguments.Split(' ');
            string file = Path.GetFullPath(args[0]);
            FFDShowDecoder playing = new FFDShowDecoder();
            playing.SourceFile = file;
            playing.Duration = int.Parse(args[1]);
            playing.State = 2;
            // ffdshow's video presets are the subkeys of its registry key
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\GNU\ffdshow"))
                if (key != null)
                    playing.Presets.AddRange(key.GetSubKeyNames());
            if (playing.Presets.Count == 0)
                playing.Presets.Add("default");
            playing.ActivePreset = playing.Presets[0];
            for (int i = 2; i < args.Length; i++)
            {
                List<FFDShowStream> streams = args[i].StartsWith("audio:") ? playing.AudioStreams : playing.SubtitleStreams;
                foreach (string stream in args[i].Substring(args[i].IndexOf(':') + 1).Split(','))
                {
                    string[] nameLanguage = stream.Split('/');
                    streams.Add(new FFDShowStream { Id = streams.Count, Name = nameLanguage[0],
                        Language = nameLanguage.Length > 1 ? nameLanguage[1] : "", Enabled = streams.Count == 0 });
                }
            }
            args[0] = file;
            played[file] = "play " + string.Join(" ", args);
            return start(SessionType.MSST_MEDIAPROCESSOR, Path.GetFileNameWithoutExtension(file), playing);
        }

        /// <summary>
        /// Replaces what plays: its decoder (null for TV and DVD), the media experience with its title,
        /// and tells the status service.
        /// </summary>
        private string start(SessionType session, string title, FFDShowDecoder playing)
        {
            if (decoder != null)
                decoder.Dispose();
            decoder = playing;
            this.session = session;
            paused = false;
            MediaExperience experience = new MediaExperience();
            experience.MediaMetadata["Title"] = title;
            experience.Transport.PositionChanged += delegate { output.WriteLine(seek((int)experience.Transport.Position.TotalSeconds)); };
            experience.FullScreenRequested += delegate { output.WriteLine("full screen"); };
            environment.MediaExperience = experience;
            publish(session, MediaStatusPropertyTag.MSPT_NOWPLAYING, new ValueVariant(title));
            publish(session, MediaStatusPropertyTag.MSPT_STATUS, new ValueVariant(MediaStatusPropertyTag.MSV_PLAYING));
            return "playing " + title;
        }

        /// <summary>
        /// Pauses, or plays on when paused.
        /// </summary>
        private string pause()
        {
            paused = !paused;
            if (decoder != null)
                decoder.State = paused ? 1 : 2;
            publish(session, MediaStatusPropertyTag.MSPT_STATUS, new ValueVariant(paused ? MediaStatusPropertyTag.MSV_PAUSED : MediaStatusPropertyTag.MSV_PLAYING));
            return paused ? "paused" : "playing";
        }

        private string stop()
        {
            publish(session, MediaStatusPropertyTag.MSPT_STATUS, new ValueVariant(MediaStatusPropertyTag.MSV_STOPPED));
            if (decoder != null)
                decoder.Dispose();
            decoder = null;
            environment.MediaExperience = null;
            return "stopped";
        }

        private string seek(int seconds)
        {
            if (decoder != null)
                decoder.Position = seconds;
            publish(session, MediaStatusPropertyTag.MSPT_POSITION, new ValueVariant(seconds));
            return "position " + seconds;
        }

        /// <summary>
        /// Starts the background add-in on its own thread (its Launch runs until Uninitialize) and waits
        /// up to 10 s for its keyboard hook server.
        /// </summary>
        private string addin()
        {
            MediaControl.MediaControl addIn = new MediaControl.MediaControl();
            addIn.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
            AddIn = addIn;
            Thread thread = new Thread(() => addIn.Launch(new AddInHost(environment, null)));
            thread.IsBackground = true;
            thread.Start();
            for (int i = 0; i < 100 && addIn.KeyboardHook == null && thread.IsAlive; i++)
                Thread.Sleep(100);
            return addIn.KeyboardHook != null ? "background add-in started" : "background add-in failed (see its log)";
        }

        /// <summary>
        /// page NAME [EMAIL]: launches MCMLAddin with the entry point parameters of its registration
        /// [NAME, log file, log level, graph data flag (on: the pages read ffdshow's streams; the e-mail
        /// address for Messenger)]; Default through AddinLauncher.
        /// </summary>
        private string openPage(string arguments)
        {
            string[] args = arguments.Split(' ');
            AddInHost host = new AddInHost(environment, new ArrayList { args[0], "MediaControl.log", 0, args[0] == "Messenger" ? (object)args[1] : true });
            IDictionary<string, object> before = HistoryOrientedPageSession.CurrentProperties;
            if (args[0] == "Default")
            {
                AddinLauncher launcher = new AddinLauncher();
                launcher.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
                launcher.Launch(host);
            }
            else
            {
                MCMLAddin addIn = new MCMLAddin();
                addIn.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
                addIn.Launch(host);
            }
            return opened(before) ?? "page " + args[0] + " not opened";
        }

        /// <summary>
        /// The line telling which page opened since the page session had these properties, or null.
        /// </summary>
        private string opened(IDictionary<string, object> before)
        {
            if (HistoryOrientedPageSession.CurrentProperties == before)
                return null;
            MCMLAddin shown = PageAddIn;
            return "page " + HistoryOrientedPageSession.CurrentPage + " open";
        }

        /// <summary>
        /// The add-in of the page on screen (the page session's "MCMLAddin"); the shell prints its
        /// property changes.
        /// </summary>
        private MCMLAddin PageAddIn
        {
            get
            {
                IDictionary<string, object> properties = HistoryOrientedPageSession.CurrentProperties;
                MCMLAddin current = properties == null ? null : (MCMLAddin)properties["MCMLAddin"];
                if (current != page)
                {
                    if (page != null)
                        page.PropertyChanged -= propertyChanged;
                    if (current != null)
                        current.PropertyChanged += propertyChanged;
                    page = current;
                }
                if (page == null)
                    throw new InvalidOperationException("no page open");
                return page;
            }
        }

        private void propertyChanged(ModelItem item, string property)
        {
            output.WriteLine("changed " + property);
        }

        private PropertyInfo pageProperty(string name)
        {
            PropertyInfo property = PageAddIn.GetType().GetProperty(name);
            if (property == null)
                throw new MissingMemberException(PageAddIn.GetType().Name, name);
            return property;
        }

        /// <summary>
        /// set PROP VALUE: the value converted to the property's type.
        /// </summary>
        private string set(string arguments)
        {
            string[] args = arguments.Split(new char[] { ' ' }, 2);
            pageProperty(args[0]).SetValue(PageAddIn, convert(args[1], pageProperty(args[0]).PropertyType), null);
            return "set " + args[0];
        }

        /// <summary>
        /// call METHOD [ARGS]: arguments split on spaces, the last one taking the rest of the line.
        /// </summary>
        private string call(string arguments)
        {
            string[] args = arguments.Split(new char[] { ' ' }, 2);
            MethodInfo method = PageAddIn.GetType().GetMethod(args[0]);
            if (method == null)
                throw new MissingMethodException(PageAddIn.GetType().Name, args[0]);
            ParameterInfo[] parameters = method.GetParameters();
            string[] texts = parameters.Length == 0 ? new string[0] : args[1].Split(new char[] { ' ' }, parameters.Length);
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                values[i] = convert(texts[i], parameters[i].ParameterType);
            object result = method.Invoke(PageAddIn, values);
            return args[0] + (method.ReturnType == typeof(void) ? " done" : " = " + format(result));
        }

        /// <summary>
        /// A list item stands for its file: the text is its Description.
        /// </summary>
        private static object convert(string text, Type type)
        {
            if (type == typeof(ListItem))
                return new ListItem { Description = text };
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string format(object value)
        {
            if (value == null)
                return "null";
            if (value is string)
                return (string)value;
            if (value is ListItem)
                return ((ListItem)value).Description + " " + format(((ListItem)value).Items);
            if (value is Image)
                return ((Image)value).Uri;
            if (value is IEnumerable)
            {
                List<string> items = new List<string>();
                foreach (object item in (IEnumerable)value)
                    items.Add(format(item));
                return "[" + string.Join(", ", items) + "]";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private string menu()
        {
            ArrayList items = ucp.Toolbars.ContextMenuItems;
            if (items == null)
                return "no context menu";
            List<string> titles = new List<string>();
            foreach (MediaMenuItem item in items)
                titles.Add(item.Description);
            return "context menu: " + string.Join(", ", titles);
        }

        /// <summary>
        /// Calls the handler of the item with that title, as Media Center does when it is chosen.
        /// </summary>
        private string pick(string title)
        {
            ArrayList items = ucp.Toolbars.ContextMenuItems;
            if (items != null)
                foreach (MediaMenuItem item in items)
                    if (item.Description == title)
                    {
                        IDictionary<string, object> before = HistoryOrientedPageSession.CurrentProperties;
                        item.Handler(item, new MenuResultArgs(item));
                        if (item.CloseMenuOnSelect)
                            ucp.CancelContextMenuIfActive();
                        string shown = opened(before);
                        return "picked " + title + (shown == null ? "" : ", " + shown);
                    }
            return "no menu item " + title;
        }

        private string quit()
        {
            if (AddIn != null)
                AddIn.Uninitialize();
            if (decoder != null)
                decoder.Dispose();
            return "bye";
        }
        #endregion

        #region Media Center
        private void publish(SessionType session, MediaStatusPropertyTag tag, ValueVariant value)
        {
            status.Publish(new MediaStatusEventArgs(session, 0, tag, value));
        }

        /// <summary>
        /// PlayMedia from an add-in (the path comes with its backslashes doubled): plays the file as it
        /// was played before, or without streams and duration.
        /// </summary>
        private void playMedia(MediaType mediaType, object media, bool addToQueue)
        {
            string file = ((string)media).Replace(@"\\", @"\");
            string command;
            output.WriteLine(Execute(played.TryGetValue(file, out command) ? command : "play " + file + " 0"));
        }

        /// <summary>
        /// Prints the dialog; a Yes/No one waits for the next "answer" command, others answer Ok.
        /// </summary>
        private DialogResult dialog(string text, string caption, DialogButtons buttons, int timeout, bool modal)
        {
            output.WriteLine("dialog: " + caption + ": " + text + " [" + buttons + "]");
            if ((buttons & DialogButtons.No) == 0)
                return DialogResult.Ok;
            return answers.Take();
        }
        #endregion

        /// <summary>
        /// Reads commands from standard input, one per line, and prints each result. Answers to dialogs
        /// are taken while a command waits for one.
        /// </summary>
        public static void Main()
        {
            Shell shell = new Shell(Console.Out);
            BlockingCollection<string> commands = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.StartsWith("answer "))
                        Console.WriteLine(shell.Execute(line));
                    else
                        commands.Add(line);
                }
                commands.Add("quit");
            });
            reader.IsBackground = true;
            reader.Start();
            foreach (string command in commands.GetConsumingEnumerable())
            {
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + command);
                Console.WriteLine(shell.Execute(command));
                if (command == "quit")
                    break;
            }
        }
    }
}
