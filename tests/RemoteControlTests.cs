using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using FFDShowStandIn;
using MediaControl;
using Xunit;

namespace MediaControlTests
{
    /// <summary>
    /// The background add-in's own rules: remote buttons mapped to Media Center keys, resume positions.
    /// </summary>
    public class RemoteControlTests
    {
        [Fact]
        public void KeyboardHook_MapsRemoteButtonsToMediaCenterKeysAndBlocks()
        {
            List<string> keys = new List<string>();
            global::MediaControl.MediaControl addin = new global::MediaControl.MediaControl();
            KeyboardHook hook = new KeyboardHook(Process.GetCurrentProcess(),
                delegate(object sender, Keys key, bool control, bool shift, bool alt) { keys.Add((control ? "^" : "") + (shift ? "+" : "") + (alt ? "%" : "") + key); },
                "", false, false, addin, global::MediaControl.MediaControl.getLogger());

            hook.RemoteButtonPressed((int)RemoteControlButton.Play);
            hook.RemoteButtonPressed((int)RemoteControlButton.ChannelDown);
            hook.RemoteButtonPressed((int)RemoteControlButton.Digit7);
            hook.RemoteButtonPressed((int)RemoteControlButton.Red);
            hook.RemoteButtonPressed((int)RemoteControlButton.Guide);
            Assert.Equal(new[] { "^+P", "Subtract", "D7", "^%R" }, keys.ToArray());

            hook.RemoteButtonPressed((int)RemoteControlButton.BlockHook);
            Assert.True(addin.IsBlocked);
            hook.RemoteButtonPressed((int)RemoteControlButton.UnblockHook);
            Assert.False(addin.IsBlocked);
        }

        [Fact]
        public void MediaControl_ResumesStoppedVideoUnlessOpenedFromBookmark()
        {
            string title = "Resume" + Guid.NewGuid().ToString("N");
            using (FFDShowDecoder decoder = new FFDShowDecoder())
            {
                decoder.SourceFile = Path.Combine(Path.GetTempPath(), title + ".avi");
                decoder.Duration = 3600;
                decoder.State = 2;
                global::MediaControl.MediaControl addin = new global::MediaControl.MediaControl();
                addin.Initialize(null, null);

                addin.Video_Stopping(title, 1234);
                addin.Video_Started(title, 0, true);
                Assert.Equal(0, decoder.Position);
                addin.Video_Started(title, 0, false);
                Assert.Equal(1234, decoder.Position);
            }
        }
    }
}
