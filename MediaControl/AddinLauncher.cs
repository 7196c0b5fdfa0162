/*
 * Media Center add-in entry point whose Launch creates a new MCMLAddin and starts it on the given
 * host with "Default"; Initialize and Uninitialize do nothing. loadPreferences reads a log level
 * and log file name from the add-in's registry key under the current user, keeping the field
 * defaults when the key is missing.
 */
using System;
using System.Collections.Generic;
using log4net;
using log4net.Config;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

namespace MediaControl
{
    public class AddinLauncher : ModelItem, IAddInModule, IAddInEntryPoint
    {
        private String logFileName = "";
        private int logLevel = 0;

        #region IAddInModule

        public void Initialize(Dictionary<String, Object> appInfo, Dictionary<String, Object> entryPointInfo)
        {
            return;
        }

        public void Uninitialize()
        {
            return;
        }

        public void Launch(AddInHost host)
        {
            MCMLAddin instance = new MCMLAddin();
            instance.Launch(host, "Default");
        }

        public void loadPreferences()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\RallaTo\MediaControl"))
                {
                    if (rk != null)
                    {
                        // A LogLevel value that is not an integer makes this cast throw, so
                        // LogFile is never read and both fields keep their prior values.
                        this.logLevel = (int)rk.GetValue("LogLevel", 0);
                        logFileName = (string)rk.GetValue("LogFile", logFileName);
                    }
                }
            }
            catch (Exception e)
            {
                // Do nothing for the moment
            }
        }
        #endregion
    }
}
