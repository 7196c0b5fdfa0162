/*
 * Checks the background add-in and the device layer that feeds it. KeyboardHook turns remote
 * button codes either into key presses reported through its callback or into block and unblock
 * calls on the add-in. The add-in saves a resume position when a video stops and seeks to it on
 * the next start, unless that start comes from a bookmark. RemoteControlDevice turns window
 * messages and Media Center status events into calls on the add-in reached through ShellFixture.
 * Saved positions are read back from the current user's registry, and status events are delivered
 * by invoking the device's private handler through reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FFDShowStandIn;
using MediaControl;
using Microsoft.MediaCenter.Samples.MediaState;
using Microsoft.Win32;
using Xunit;

namespace MediaControlTests
{
    /// <summary>
    /// The background add-in's own rules (remote buttons mapped to Media Center keys, resume positions)
    /// and the hook program's device forwarding to it over remoting.
    /// </summary>
    public class RemoteControlTests
    {
        [Fact]
        public void KeyboardHook_MapsRemoteButtonsToMediaCenterKeysAndBlocks()
        {
            List<string> keys = new List<string>();
            global::MediaControl.MediaControl addin = new global::MediaControl.MediaControl();
            // The callback records each key with prefixes: ^ for Control, + for Shift and % for
            // Alt.
            KeyboardHook hook = new KeyboardHook(Process.GetCurrentProcess(),
                delegate(object sender, Keys key, bool control, bool shift, bool alt) { keys.Add((control ? "^" : "") + (shift ? "+" : "") + (alt ? "%" : "") + key); },
                "", false, false, addin, global::MediaControl.MediaControl.getLogger());

            hook.RemoteButtonPressed((int)RemoteControlButton.Play);
            hook.RemoteButtonPressed((int)RemoteControlButton.ChannelDown);
            hook.RemoteButtonPressed((int)RemoteControlButton.Digit7);
            hook.RemoteButtonPressed((int)RemoteControlButton.Red);
            hook.RemoteButtonPressed((int)RemoteControlButton.Guide);
            // Five presses give four keys, because Guide produces no key press here.
            Assert.Equal(new[] { "^+P", "Subtract", "D7", "^%R" }, keys.ToArray());

            // The block and unblock buttons change the add-in's state instead of producing keys.
            hook.RemoteButtonPressed((int)RemoteControlButton.BlockHook);
            Assert.True(addin.IsBlocked);
            hook.RemoteButtonPressed((int)RemoteControlButton.UnblockHook);
            Assert.False(addin.IsBlocked);
        }

        [Fact]
        public void MediaControl_ResumesStoppedVideoUnlessOpenedFromBookmark()
        {
            // A unique title keeps this run's saved resume position apart from any earlier one.
            string title = "Resume" + Guid.NewGuid().ToString("N");
            using (FFDShowDecoder decoder = new FFDShowDecoder())
            {
                decoder.SourceFile = Path.Combine(Path.GetTempPath(), title + ".avi");
                decoder.Duration = 3600;
                // Raw state 2 reads as running, the same mapping the FFDShowAPI tests check.
                decoder.State = 2;
                global::MediaControl.MediaControl addin = new global::MediaControl.MediaControl();
                addin.Initialize(null, null);

                // Stopping at 1234 stores the resume point for the title.
                addin.Video_Stopping(title, 1234);
                // A start from a bookmark does not seek, so the position stays 0; the normal start
                // that follows seeks to 1234.
                addin.Video_Started(title, 0, true);
                Assert.Equal(0, decoder.Position);
                addin.Video_Started(title, 0, false);
                Assert.Equal(1234, decoder.Position);
            }
        }

        #region RemoteControlDevice

        private static Message AppCommand(int command)
        {
            // 0x0319 is WM_APPCOMMAND, and the command code goes in the high word of lParam.
            return Message.Create(IntPtr.Zero, 0x0319, IntPtr.Zero, new IntPtr(command << 16));
        }

        private static void Status(RemoteControlDevice device, SessionType session, MediaStatusPropertyTag tag, ValueVariant value)
        {
            // The status handler is private, so it is called through reflection with a new
            // MediaState and an event built from the given session, tag and value.
            typeof(RemoteControlDevice).GetMethod("mediaState_OnMSASEvent", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(device, new object[] { new MediaState(), new MediaStatusEventArgs(session, 1, tag, value) });
        }

        private static int Resume(string title)
        {
            // Resume positions are stored as registry values named by title, and -1 stands for
            // none stored.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\RallaTo\MediaControl\Resume"))
                return (int)key.GetValue(title, -1);
        }

        [Fact]
        public void RemoteControlDevice_ForwardsButtonsToTheAddin()
        {
            global::MediaControl.MediaControl addin = ShellFixture.Shell.AddIn;
            RemoteControlDevice device = new RemoteControlDevice(IntPtr.Zero, IntPtr.Zero);

            // SkipButton is reset before each message so each assertion sees only that message's
            // effect.
            addin.SkipButton = false;
            device.ProcessMessage(AppCommand(46));
            Assert.True(addin.SkipButton);
            addin.SkipButton = false;
            device.ProcessMessage(AppCommand(14));
            Assert.True(addin.SkipButton);
            addin.SkipButton = false;
            // 0x0100 is WM_KEYDOWN: a plain key-down is forwarded as a button too.
            device.ProcessMessage(Message.Create(IntPtr.Zero, 0x0100, new IntPtr(49), IntPtr.Zero));
            Assert.True(addin.SkipButton);

            // These two commands block and unblock the add-in, as the block buttons do through
            // KeyboardHook.
            device.ProcessMessage(AppCommand(55));
            Assert.True(addin.IsBlocked);
            device.ProcessMessage(AppCommand(56));
            Assert.False(addin.IsBlocked);
        }

        [Fact]
        public void RemoteControlDevice_ReportsStopsOnceAndBookmarkStarts()
        {
            global::MediaControl.MediaControl addin = ShellFixture.Shell.AddIn;
            RemoteControlDevice device = new RemoteControlDevice(IntPtr.Zero, IntPtr.Zero);
            // The GUID suffix keeps the titles unique, so values saved by earlier runs cannot
            // satisfy the assertions.
            string id = Guid.NewGuid().ToString("N");
            string first = "First" + id, second = "Second" + id, third = "Third" + id;

            Status(device, SessionType.MSST_MEDIAPROCESSOR, MediaStatusPropertyTag.MSPT_NOWPLAYING, new ValueVariant(first));
            Status(device, SessionType.MSST_MEDIAPROCESSOR, MediaStatusPropertyTag.MSPT_POSITION, new ValueVariant(40));
            Status(device, SessionType.MSST_MEDIAPROCESSOR, MediaStatusPropertyTag.MSPT_STATUS, new ValueVariant(MediaStatusPropertyTag.MSV_PAUSED));
            Status(device, SessionType.MSST_MEDIAPROCESSOR, MediaStatusPropertyTag.MSPT_POSITION, new ValueVariant(50));
            Status(device, SessionType.MSST_MEDIAPROCESSOR, MediaStatusPropertyTag.MSPT_NOWPLAYING, new ValueVariant(second));
            // Pausing at 40 fixes first's resume point at 40, and the later position 50 does not
            // change it when second starts.
            Assert.Equal(40, Resume(first));

            Status(device, SessionType.MSST_MEDIAPROCESSOR, MediaStatusPropertyTag.MSPT_STATUS, new ValueVariant(MediaStatusPropertyTag.MSV_STOPPED));
            // The stop after second started saves the latest position, 50.
            Assert.Equal(50, Resume(second));
            Status(device, SessionType.MSST_MEDIAPROCESSOR, MediaStatusPropertyTag.MSPT_POSITION, new ValueVariant(70));
            Status(device, SessionType.MSST_MEDIAPROCESSOR, MediaStatusPropertyTag.MSPT_NOWPLAYING, new ValueVariant(third));
            // Once the stop has been reported, a new position and title do not save second again,
            // so it stays at 50.
            Assert.Equal(50, Resume(second));

            // Started right after the bookmark command: not resumed at the saved position
            using (FFDShowDecoder decoder = new FFDShowDecoder())
            {
                // The decoder's file matches second and the decoder is running, so any resume seek
                // would show in its Position.
                decoder.SourceFile = Path.Combine(Path.GetTempPath(), second + ".avi");
                decoder.State = 2;
                device.ProcessMessage(Message.Create(IntPtr.Zero, 0x0319, IntPtr.Zero, new IntPtr(1000)));
                Status(device, SessionType.MSST_MEDIAPROCESSOR, MediaStatusPropertyTag.MSPT_NOWPLAYING, new ValueVariant(second));
                Assert.Equal(0, decoder.Position);
            }
        }

        #endregion
    }
}
