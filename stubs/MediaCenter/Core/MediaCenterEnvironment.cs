// Stand-in for the Media Center SDK's Microsoft.MediaCenter environment API (playback, dialogs, capabilities).
using System;
using System.Collections.Generic;

namespace Microsoft.MediaCenter
{
    public enum MediaType { Audio, Video }

    [Flags]
    public enum DialogButtons { Ok = 1, Cancel = 2, Yes = 4, No = 8, Retry = 16 }

    public enum DialogResult { None, Ok, Cancel, Yes, No, Retry, Timeout }

    /// <summary>
    /// The Media Center session as an add-in sees it. The host sets MediaExperience (null while
    /// nothing plays) and is told of PlayMedia calls through MediaPlayRequested.
    /// </summary>
    public class MediaCenterEnvironment
    {
        private Dictionary<string, object> capabilities = new Dictionary<string, object>();

        public MediaCenterEnvironment()
        {
            capabilities["console"] = true;
        }

        public MediaExperience MediaExperience { get; set; }

        public Dictionary<string, object> Capabilities
        {
            get { return capabilities; }
        }

        /// <summary>
        /// Answers Dialog calls (text, caption, buttons, timeout, modal). When unset, a dialog
        /// answers with its first button (the lowest flag), or None without buttons.
        /// </summary>
        public Func<string, string, DialogButtons, int, bool, DialogResult> DialogAnswer { get; set; }

        /// <summary>
        /// Raised by PlayMedia with (media type, media, add to queue).
        /// </summary>
        public event Action<MediaType, object, bool> MediaPlayRequested;

        public DialogResult Dialog(string text, string caption, DialogButtons buttons, int timeout, bool modal)
        {
            if (DialogAnswer != null)
                return DialogAnswer(text, caption, buttons, timeout, modal);
            DialogButtons first = buttons & (DialogButtons)(-(int)buttons);
            return (DialogResult)Enum.Parse(typeof(DialogResult), first.ToString());
        }

        /// <summary>
        /// Returns false when no host listens.
        /// </summary>
        public bool PlayMedia(MediaType mediaType, object media, bool addToQueue)
        {
            Action<MediaType, object, bool> handler = MediaPlayRequested;
            if (handler == null)
                return false;
            handler(mediaType, media, addToQueue);
            return true;
        }
    }

    /// <summary>
    /// What is playing: its metadata ("Title", ...) and transport, both filled by the host.
    /// </summary>
    public class MediaExperience
    {
        private Dictionary<string, object> mediaMetadata = new Dictionary<string, object>();
        private MediaTransport transport = new MediaTransport();

        public IDictionary<string, object> MediaMetadata
        {
            get { return mediaMetadata; }
        }

        public MediaTransport Transport
        {
            get { return transport; }
        }

        public event EventHandler FullScreenRequested;

        public void GoToFullScreen()
        {
            EventHandler handler = FullScreenRequested;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class MediaTransport
    {
        private TimeSpan position;

        /// <summary>
        /// Raised on every Position assignment (a seek when the add-in sets it).
        /// </summary>
        public event EventHandler PositionChanged;

        public TimeSpan Position
        {
            get { return position; }
            set
            {
                position = value;
                EventHandler handler = PositionChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }
    }
}
