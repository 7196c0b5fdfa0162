// Stand-in for the Media Center SDK's Microsoft.MediaCenter.UI model types (ModelItem, Image, Application).
using System;

namespace Microsoft.MediaCenter.UI
{
    public delegate void DeferredHandler(object args);

    /// <summary>
    /// Base of the objects MCML pages bind to; PropertyChanged tells the page (here: the host)
    /// which property to read again.
    /// </summary>
    public class ModelItem
    {
        public event Action<ModelItem, string> PropertyChanged;

        protected void FirePropertyChanged(string property)
        {
            Action<ModelItem, string> handler = PropertyChanged;
            if (handler != null)
                handler(this, property);
        }
    }

    /// <summary>
    /// An image shown by a page, known by its uri ("file://...").
    /// </summary>
    public class Image
    {
        public Image(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }
    }

    /// <summary>
    /// The UI application. DeferredInvoke runs the handler at once, on the calling thread.
    /// </summary>
    public class Application
    {
        public void DeferredInvoke(DeferredHandler handler, object args)
        {
            handler(args);
        }
    }
}
