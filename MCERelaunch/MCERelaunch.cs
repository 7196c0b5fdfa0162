using System;
using System.Diagnostics;
using System.IO;

namespace MediaControl
{
    /// <summary>
    /// Relaunches Media Center: ends every running ehshell, then starts it again from its Windows place.
    /// The add-in starts it from InstallDir ("Relaunch Media Center", and after a change of the default
    /// audio device).
    /// </summary>
    public static class MCERelaunch
    {
        public static void Main()
        {
            // Under Mono a program started by the shell may carry the shell's name: this one stays
            int self = Process.GetCurrentProcess().Id;
            foreach (Process mediaCenter in Process.GetProcessesByName("ehshell"))
            {
                if (mediaCenter.Id == self)
                    continue;
                try
                {
                    mediaCenter.Kill();
                    mediaCenter.WaitForExit();
                }
                catch (Exception)
                {
                    // it has ended already
                }
            }
            Process.Start(Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "ehome", "ehshell.exe"));
        }
    }
}
