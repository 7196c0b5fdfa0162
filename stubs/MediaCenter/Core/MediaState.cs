// Stand-in for the Media Center SDK sample Microsoft.MediaCenter.Samples.MediaState (the playback status
// feed) and for the status service Media Center runs behind it, here reached over .Net remoting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

namespace Microsoft.MediaCenter.Samples.MediaState
{
    public enum ValueDataType { Boolean, Int32, String, Tag }

    /// <summary>
    /// Property tags (MSPT_) and the tag values (MSV_) they can carry. 0 is no tag.
    /// </summary>
    public enum MediaStatusPropertyTag
    {
        MSPT_VISUALSTATE = 1, MSPT_STATUS, MSPT_POSITION, MSPT_NOWPLAYING,
        MSV_STOPPED, MSV_PAUSED, MSV_PLAYING
    }

    public enum SessionType { MSST_SESSION, MSST_MEDIAPROCESSOR, MSST_DVD, MSST_TV, MSST_DVR_MS_PLAYBACK }

    /// <summary>
    /// One value of the type given by Type; the other fields keep their defaults.
    /// </summary>
    [Serializable]
    public class ValueVariant
    {
        public ValueDataType Type;
        public bool Bool;
        public int Int;
        public string Str;
        public MediaStatusPropertyTag Tag;

        public ValueVariant(bool value) { Type = ValueDataType.Boolean; Bool = value; }
        public ValueVariant(int value) { Type = ValueDataType.Int32; Int = value; }
        public ValueVariant(string value) { Type = ValueDataType.String; Str = value; }
        public ValueVariant(MediaStatusPropertyTag value) { Type = ValueDataType.Tag; Tag = value; }

        public override string ToString()
        {
            switch (Type)
            {
                case ValueDataType.Boolean: return Bool.ToString();
                case ValueDataType.Int32: return Int.ToString();
                case ValueDataType.String: return Str;
                default: return Tag.ToString();
            }
        }
    }

    [Serializable]
    public class MediaStatusEventArgs : EventArgs
    {
        public MediaStatusEventArgs(SessionType session, int sessionID, MediaStatusPropertyTag tag, ValueVariant value)
        {
            Session = session;
            SessionID = sessionID;
            Tag = tag;
            Value = value;
        }

        public SessionType Session { get; private set; }
        public int SessionID { get; private set; }
        public MediaStatusPropertyTag Tag { get; private set; }
        public ValueVariant Value { get; private set; }
    }

    /// <summary>
    /// Client of the status feed: Connect subscribes this object to the MediaStatusService, which
    /// then calls Notify for every status, raising OnMSASEvent.
    /// </summary>
    public class MediaState : MarshalByRefObject
    {
        public delegate void MSASEventHandler(object sender, MediaStatusEventArgs e);

        public event MSASEventHandler OnMSASEvent;

        /// <summary>
        /// Throws when no MediaStatusService runs. Registers a tcp channel (any port) for the
        /// call-backs when the process has none.
        /// </summary>
        public void Connect()
        {
            bool hasTcpChannel = false;
            foreach (IChannel registered in ChannelServices.RegisteredChannels)
                hasTcpChannel |= registered is TcpChannel;
            if (!hasTcpChannel)
            {
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
                IDictionary props = new Hashtable();
                props["port"] = 0;
                props["name"] = Guid.NewGuid().ToString();
                ChannelServices.RegisterChannel(new TcpChannel(props, new BinaryClientFormatterSinkProvider(), serverProvider), false);
            }
            MediaStatusService service = (MediaStatusService)Activator.GetObject(typeof(MediaStatusService),
                "tcp://127.0.0.1:" + MediaStatusService.Port + "/" + MediaStatusService.ObjectUri);
            service.Subscribe(this);
        }

        public void Notify(MediaStatusEventArgs e)
        {
            MSASEventHandler handler = OnMSASEvent;
            if (handler != null)
                handler(this, e);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// The status service Media Center runs: the shell calls Start once, then Publish for every
    /// playback status; each subscribed MediaState gets it (a subscriber that fails is dropped).
    /// </summary>
    public class MediaStatusService : MarshalByRefObject
    {
        public const int Port = 1082;
        public const string ObjectUri = "MediaStatus";

        private List<MediaState> subscribers = new List<MediaState>();

        /// <summary>
        /// Registers the tcp channel on 127.0.0.1:Port and publishes a new service as ObjectUri.
        /// </summary>
        public static MediaStatusService Start()
        {
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
            IDictionary props = new Hashtable();
            props["port"] = Port;
            props["bindTo"] = "127.0.0.1";
            props["name"] = ObjectUri;
            ChannelServices.RegisterChannel(new TcpChannel(props, new BinaryClientFormatterSinkProvider(), serverProvider), false);
            MediaStatusService service = new MediaStatusService();
            RemotingServices.Marshal(service, ObjectUri);
            return service;
        }

        public void Subscribe(MediaState sink)
        {
            lock (subscribers)
                subscribers.Add(sink);
        }

        public void Publish(MediaStatusEventArgs e)
        {
            MediaState[] sinks;
            lock (subscribers)
                sinks = subscribers.ToArray();
            foreach (MediaState sink in sinks)
            {
                try
                {
                    sink.Notify(e);
                }
                catch (Exception)
                {
                    lock (subscribers)
                        subscribers.RemoveAll(s => ReferenceEquals(s, sink));
                }
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
