// Stand-in for the internal types of Media Center's Microsoft.MediaCenter.UI assembly that
// MediaControl.MCEAccess.MCEGlobal looks up by name. Internal, so they never clash with System or
// Windows Forms names in the callers.
namespace Microsoft.MediaCenter.UI
{
    class Control { }

    class Gadget { }

    class UiSession { }

    class DesktopManager { }

    class Display { }

    class DisplayMode
    {
        internal DisplayMode() { }
    }

    class Environment
    {
        private static Environment current = new Environment();

        public static Environment Get()
        {
            return current;
        }
    }
}

namespace Microsoft.MediaCenter.UI.Input
{
    interface ICookedInputSite { }
}
