// Stand-in for the Media Center SDK's Microsoft.MediaCenter.Hosting API (add-in hosting and page sessions).
//
// Usage for the host (stubs/ehshell):
// - new AddInHost(environment, parameters) then addIn.Launch(host); MediaCenterEnvironment (see
//   MediaCenterEnvironment.cs) keeps what is playing (MediaExperience, set by the host) and reports the
//   add-in's PlayMedia / GoToFullScreen / Transport.Position calls through events; Dialog asks DialogAnswer.
// - HistoryOrientedPageSession.CurrentPage / CurrentProperties: the page last opened by GoToPage and
//   the properties it was given (MCML pages get the add-in as properties["MCMLAddin"]).
// - MediaStatusService.Start() publishes playback status to MediaState clients (see MediaState.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace Microsoft.MediaCenter.Hosting
{
    /// <summary>
    /// What Media Center hands to an add-in: its environment and the entry point's parameters.
    /// </summary>
    public class AddInHost
    {
        public AddInHost(MediaCenterEnvironment mediaCenterEnvironment, IList entryPointParameters)
        {
            MediaCenterEnvironment = mediaCenterEnvironment;
            EntryPointParameters = entryPointParameters;
        }

        public MediaCenterEnvironment MediaCenterEnvironment { get; private set; }

        public IList EntryPointParameters { get; private set; }
    }

    public interface IAddInModule
    {
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    /// <summary>
    /// Opens MCML pages kept as resources: "resx://&lt;assembly&gt;/&lt;resource base name&gt;/&lt;page&gt;".
    /// The last page opened and its properties stay readable for the host.
    /// </summary>
    public class HistoryOrientedPageSession
    {
        public static string CurrentPage { get; private set; }

        public static IDictionary<string, object> CurrentProperties { get; private set; }

        /// <summary>
        /// Throws when the assembly, the resource set or the page (a byte[] resource) is missing.
        /// </summary>
        public void GoToPage(string uri, IDictionary<string, object> properties)
        {
            string[] parts = uri.Substring("resx://".Length).Split('/');
            ResourceManager resources = new ResourceManager(parts[1], Assembly.Load(parts[0]));
            if (!(resources.GetObject(parts[2]) is byte[]))
                throw new ArgumentException("Page resource not found: " + uri);
            CurrentPage = parts[2];
            CurrentProperties = properties;
        }
    }
}
