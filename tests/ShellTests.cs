/*
 * Drives the Media Control add-in through a scripted shell that takes text commands and returns
 * text replies, all from xUnit tests. ShellFixture creates one shell on first access, pointing the
 * registry's install directory at the test assembly's folder and running "addin", and every test
 * then shares that instance. Tests send commands through Expect, which compares the exact reply.
 * To see what the shell printed on its own, such as dialogs or seeks, a test records the length of
 * Output before an action and compares only the text added after it. Playback, open page and
 * settings carry over from test to test, so most tests play a file and open their page first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using EHShell;
using MediaControl;
using Microsoft.Win32;
using MSNMessengerAPI;
using Xunit;

namespace MediaControlTests
{
    /// <summary>
    /// The one Media Center shell stand-in of the test process (its ports 1080-1082 bind once), started
    /// with the background add-in on first use.
    /// </summary>
    public static class ShellFixture
    {
        /// <summary>
        /// Holds everything the shell writes; the synchronized wrapper below is what the shell
        /// gets, so writes from its own threads are serialized.
        /// </summary>
        private static readonly StringWriter output = new StringWriter();
        private static readonly TextWriter writer = TextWriter.Synchronized(output);
        /// <summary>
        /// Stays null until the first read of Shell.
        /// </summary>
        private static Shell shell;

        public static Shell Shell
        {
            get
            {
                // The lock makes sure only one shell is built if two tests touch Shell at once.
                lock (output)
                {
                    if (shell == null)
                    {
                        // The add-in starts the hook program of this build
                        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\RallaTo\MediaControl"))
                            key.SetValue("InstallDir", Path.GetDirectoryName(typeof(ShellFixture).Assembly.Location));
                        // The install directory must be set before this, since it is read when the
                        // add-in starts.
                        shell = new Shell(writer);
                        // Runs once, right after construction, so every later test finds the
                        // add-in and its KeyboardHook already running.
                        shell.Execute("addin");
                    }
                    return shell;
                }
            }
        }

        /// <summary>
        /// Everything the shell printed by itself (dialogs, menus, property changes, seeks).
        /// </summary>
        public static string Output
        {
            get
            {
                // Newlines become "\n" so expected strings hold on any platform; callers use
                // Length as a mark and Substring(mark) for later text.
                lock (writer)
                    return output.ToString().Replace(Environment.NewLine, "\n");
            }
        }
    }

    /// <summary>
    /// The add-in's page jobs and the bootstrap, driven as a viewer drives Media Center.
    /// </summary>
    public class ShellTests
    {
        /// <summary>
        /// All test media, subtitles and the relaunch script go under this one temp folder.
        /// </summary>
        private static readonly string folder = Path.Combine(Path.GetTempPath(), "ShellTests");

        /// <summary>
        /// Fails the test on the first reply that differs, so later steps never run against an
        /// unexpected state.
        /// </summary>
        private static void Expect(string command, string result)
        {
            Assert.Equal(result, ShellFixture.Shell.Execute(command));
        }

        /// <summary>
        /// Plays folder/NAME.avi and opens the page.
        /// </summary>
        private static string PlayAndOpen(string name, string page, string streams = "")
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name + ".avi");
            // An empty file is enough for the path to exist; each call overwrites it.
            File.WriteAllText(file, "");
            // With no streams the command ends in a space; the reply names the file without its
            // extension, e.g. "Streams" gives "playing Streams".
            Expect("play " + file + " 5400 " + streams, "playing " + name);
            Expect("page " + page, "page " + page + " open");
            return file;
        }

        /// <summary>
        /// The friendly name "Friend" reappears in the Messenger and info bar assertions.
        /// </summary>
        private static MessengerData Message(string text)
        {
            MessengerData data = new MessengerData();
            data.User.FriendlyName = "Friend";
            data.User.Email = "friend@test";
            data.TextMessage = text;
            return data;
        }

        [Fact]
        public void Streams_SelectingAudioStreamSwitchesFFDShow()
        {
            // Two audio streams share the name English, so the page lists the second as "English
            // (2)".
            PlayAndOpen("Streams", "Streams", "audio:English/eng,English/fre subs:English/eng");
            Expect("get AudioStreams", "AudioStreams = [English, English (2)]");
            Expect("get CurrentAudioStream", "CurrentAudioStream = 0");
            Expect("set CurrentAudioStream 1", "set CurrentAudioStream");
            // Opening the page again before reading checks that the choice outlives the page that
            // made it.
            Expect("page Streams", "page Streams open");
            Expect("get CurrentAudioStream", "CurrentAudioStream = 1");
        }

        [Fact]
        public void Bookmarks_SetWithSnapshotAndLoadPlaysTheFileAgain()
        {
            string file = PlayAndOpen("Bookmarked", "Bookmarks");
            // Clearing first leaves only the two bookmarks set below in the list.
            Expect("call deleteBookmarks", "deleteBookmarks = True");
            Expect("position 754", "position 754");
            Expect("call setBookmark", "setBookmark = True");
            Expect("position 90", "position 90");
            Expect("call setBookmark", "setBookmark = True");
            // Bookmarks come back sorted by time: 90 s is 00:01:30 and 754 s is 00:12:34, though
            // 754 was set first.
            Expect("get Bookmarks", "Bookmarks = [00:01:30, 00:12:34]");
            // Only the prefix is checked, as the snapshot path depends on the machine.
            Assert.StartsWith("getBookmarkImage = file://", ShellFixture.Shell.Execute("call getBookmarkImage 00:12:34"));

            // Playing a different file makes loadBookmark switch files, not just seek.
            PlayAndOpen("Other", "Bookmarks");
            ShellFixture.Shell.Execute("get AllBookmarks");
            int mark = ShellFixture.Output.Length;
            Expect("call loadBookmark " + file + " 00:12:34", "loadBookmark done");
            // Loading replays the bookmarked file, goes full screen and seeks to 754 s, in that
            // order.
            Assert.Equal("playing Bookmarked\nfull screen\nposition 754\n", ShellFixture.Output.Substring(mark));
        }

        /// <summary>
        /// ffdshow's presets are registry subkeys (Mono's registry gives their names in lower case).
        /// </summary>
        [Fact]
        public void Presets_ChangesActiveVideoAndAudioPreset()
        {
            // Keys are closed at once; the finally block removes them even when an assertion
            // fails.
            Registry.CurrentUser.CreateSubKey(@"Software\GNU\ffdshow\ShellTestA").Close();
            Registry.CurrentUser.CreateSubKey(@"Software\GNU\ffdshow\ShellTestB").Close();
            try
            {
                PlayAndOpen("Presets", "Presets");
                string presets = ShellFixture.Shell.Execute("get presetsList");
                Assert.Contains("shelltestb", presets);
                // the page shows the preset the decoder uses: its first, and not one it rejects
                string first = presets.Split('[', ',', ']')[1];
                Expect("get ActivePreset", "ActivePreset = " + first);
                // A rejected name gets the same reply as an accepted one, so only the following
                // get shows it was ignored.
                Expect("set ActivePreset NoSuchPreset", "set ActivePreset");
                Expect("get ActivePreset", "ActivePreset = " + first);
                Expect("set ActivePreset shelltestb", "set ActivePreset");
                Expect("get ActivePreset", "ActivePreset = shelltestb");
                // This audio preset has no registry key of its own, yet it is still stored and
                // read back.
                Expect("set ActiveAudioPreset ShellTestAudio", "set ActiveAudioPreset");
                Expect("get ActiveAudioPreset", "ActiveAudioPreset = ShellTestAudio");
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKey(@"Software\GNU\ffdshow\ShellTestA");
                Registry.CurrentUser.DeleteSubKey(@"Software\GNU\ffdshow\ShellTestB");
            }
        }

        [Fact]
        public void Picture_SetsPropertiesInFFDShow()
        {
            PlayAndOpen("Picture", "Picture");
            // The switch is turned on before the hue, and both are read back afterwards.
            Expect("set DoPictureProperties true", "set DoPictureProperties");
            Expect("set PictureHue 30", "set PictureHue");
            Expect("get DoPictureProperties", "DoPictureProperties = True");
            Expect("get PictureHue", "PictureHue = 30");
        }

        [Fact]
        public void Postprocessing_AutoCropResizeAndDeinterlace()
        {
            PlayAndOpen("Postprocessing", "Postprocessing");
            int mark = ShellFixture.Output.Length;
            Expect("set AutoCrop true", "set AutoCrop");
            // Setting AutoCrop prints exactly one property-change line and nothing else.
            Assert.Equal("changed AutoCrop\n", ShellFixture.Output.Substring(mark));
            Expect("set ResizeHorizontal 640", "set ResizeHorizontal");
            Expect("set DoDeinterlace true", "set DoDeinterlace");
            Expect("get AutoCrop", "AutoCrop = True");
            Expect("get ResizeHorizontal", "ResizeHorizontal = 640");
            Expect("get DoDeinterlace", "DoDeinterlace = True");
        }

        [Fact]
        public void Controls_SubtitleFileAndDelays()
        {
            Directory.CreateDirectory(folder);
            // The subtitle shares the video's base name, so the list shows it before "None".
            File.WriteAllText(Path.Combine(folder, "Subtitled.srt"), "");
            PlayAndOpen("Subtitled", "Controls");
            Expect("get SubtitleFilesList", "SubtitleFilesList = [Subtitled.srt, None]");
            Expect("set SubtitleFileIndex 0", "set SubtitleFileIndex");
            Expect("set SubtitleDelay 500", "set SubtitleDelay");
            Expect("set AudioDelay 200", "set AudioDelay");
            Expect("get ActiveSubtitleFile", "ActiveSubtitleFile = Subtitled.srt");
            Expect("get SubtitleDelay", "SubtitleDelay = 500");
            Expect("get AudioDelay", "AudioDelay = 200");
        }

        [Fact]
        public void Instances_ListsAndChoosesFFDShowInstance()
        {
            PlayAndOpen("Instances", "Default");
            // The list starts with "None", then one entry named after the playing file; index 1
            // picks that entry.
            Expect("get FFDShowInstances", "FFDShowInstances = [None, Instances]");
            Expect("set FFDShowActiveInstance 1", "set FFDShowActiveInstance");
            Expect("get FFDShowActiveInstance", "FFDShowActiveInstance = 1");
            Expect("get isFFDShowActive", "isFFDShowActive = True");
        }

        /// <summary>
        /// MCERelaunch ends every ehshell (none of this process's) and starts SystemRoot\ehome\ehshell.exe:
        /// here a script that leaves a file.
        /// </summary>
        [Fact]
        public void RelaunchWMC_StartsMediaCenterAgain()
        {
            string root = Path.Combine(folder, "SystemRoot");
            string started = Path.Combine(root, "started");
            string program = Path.Combine(root, "ehome", "ehshell.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(program));
            // Removes a marker left by an earlier run, so only this relaunch can create it.
            File.Delete(started);
            // The script only touches the marker; chmod makes it executable, which needs sh and
            // chmod on the host.
            File.WriteAllText(program, "#!/bin/sh\ntouch " + started + "\n");
            Process.Start("chmod", "+x " + program).WaitForExit();
            // Changes SystemRoot for the whole test process, not just this test.
            Environment.SetEnvironmentVariable("SystemRoot", root);
            Expect("page Default", "page Default open");
            Expect("call RelaunchWMC", "RelaunchWMC done");
            // The script runs in a separate process, so the test polls up to 100 times at 100 ms,
            // about 10 seconds.
            for (int i = 0; i < 100 && !File.Exists(started); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(started));
        }

        [Fact]
        public void AddFFDShow_WithoutGraphsShowsDialog()
        {
            // Plays TV rather than a file, so there is no graph for ffdshow to join and a dialog
            // is shown instead.
            Expect("tv News", "playing News");
            Expect("page Default", "page Default open");
            int mark = ShellFixture.Output.Length;
            Expect("call addFFDShowToGraph", "addFFDShowToGraph done");
            Assert.StartsWith("dialog: Media Control: ", ShellFixture.Output.Substring(mark));
        }

        /// <summary>
        /// Mono has no WMI, so the device list is empty and a device outside it is not taken.
        /// </summary>
        [Fact]
        public void AudioDevice_IgnoresDeviceOutsideList()
        {
            Expect("page AudioDevice", "page AudioDevice open");
            // With an empty list, index 1 is out of range and the default stays 0.
            Expect("get AudioDevices", "AudioDevices = []");
            Expect("set DefaultAudioDevice 1", "set DefaultAudioDevice");
            Expect("get DefaultAudioDevice", "DefaultAudioDevice = 0");
        }

        [Fact]
        public void Messenger_PageShowsConversation()
        {
            // The contact's address matches the one Message sets, which the page command then
            // names.
            Messenger.Contacts.Add(new MessengerContact("friend@test", "Friend", MISTATUS.MISTATUS_ONLINE));
            ShellFixture.Shell.AddIn.KeyboardHook.MessengerIncomingMessage(Message("hello"));
            Expect("page Messenger friend@test", "page Messenger open");
            Expect("get UserFrom", "UserFrom = Friend");
            // A second message arrives while the page is open; ReceivedText must hold both.
            ShellFixture.Shell.AddIn.KeyboardHook.MessengerIncomingMessage(Message("again"));
            string text = ShellFixture.Shell.Execute("get ReceivedText");
            Assert.Contains("hello", text);
            Assert.Contains("again", text);
        }

        [Fact]
        public void Bootstrap_InfoMenuShowsContextMenuThatOpensDefaultPage()
        {
            KeyboardHook hook = ShellFixture.Shell.AddIn.KeyboardHook;
            // true shows the context menu and false hides it; picking the entry opens the Default
            // page and closes the menu.
            hook.InfoMenu(true);
            Expect("menu", "context menu: Media Control");
            hook.InfoMenu(false);
            Expect("menu", "no context menu");
            hook.InfoMenu(true);
            Expect("menu pick Media Control", "picked Media Control, page Default open");
            Expect("menu", "no context menu");
        }

        [Fact]
        public void Bootstrap_ChangesRefreshRateOrSaysSoInDialog()
        {
            // Only reads Shell, so the add-in and its bootstrap are listening before the TCP proxy
            // below is used.
            ShellFixture.Shell.ToString();
            // Activator.GetObject only builds a remoting proxy; the first method call makes the
            // connection.
            BootstrapOperations bootstrap = (BootstrapOperations)Activator.GetObject(typeof(BootstrapOperations),
                "tcp://127.0.0.1:" + MediaControlBootstrap.Port + "/" + MediaControlBootstrap.ObjectUri);
            bootstrap.ChangeRefreshRate(50);
            DisplaySettings.DisplayDevice display = new DisplaySettings().getDefaultDevice();
            // Reads the frequency of the adapter's current mode after the switch to 50 Hz.
            Assert.Equal(50, display.deviceModes[display.currentMode].deviceMode.dmDisplayFrequency);

            int mark = ShellFixture.Output.Length;
            bootstrap.ChangeRefreshRate(75);
            // 75 Hz is not offered, so the bootstrap shows a dialog with an OK button instead.
            Assert.Equal("dialog: Media Control: No display mode at 75 Hz [OK]\n", ShellFixture.Output.Substring(mark));

            // the stand-in adapter takes its 24 Hz mode only after a restart
            mark = ShellFixture.Output.Length;
            bootstrap.ChangeRefreshRate(24);
            Assert.Equal("dialog: Media Control: No display mode at 24 Hz [OK]\n", ShellFixture.Output.Substring(mark));
            display = new DisplaySettings().getDefaultDevice();
            // The refused 24 Hz request leaves the rate at the 50 Hz set above.
            Assert.Equal(50, display.deviceModes[display.currentMode].deviceMode.dmDisplayFrequency);
        }

        [Fact]
        public void Bootstrap_MessengerMessageShowsInInfoBar()
        {
            ShellFixture.Shell.AddIn.KeyboardHook.MessengerIncomingMessage(Message("see you"));
            // The info bar shows the sender's friendly name, then " : ", then the text.
            Expect("infobar", "info bar: Friend : see you");
        }
    }
}
