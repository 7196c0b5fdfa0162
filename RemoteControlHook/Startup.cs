/*
 * Shows the hook form as a modal dialog without calling its run method.
 */
using System.Windows.Forms;

namespace MediaControl
{
    public class Startup
    {
        public static void Main()
        {
            RemoteControlHook hook = new RemoteControlHook();
            hook.Visible = false;

            hook.ShowDialog();
        }
    }
}
