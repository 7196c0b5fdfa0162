/*
 * Shows a message dialog inside the Media Center shell by reaching its internal dialog type
 * through reflection. The constructor resolves, once per instance, the dialog type, its
 * three-argument constructor, its five-argument Show method and a notification icon value from
 * assemblies held in MCEGlobal. ShowDialog packs the title and description into an object array
 * and hands ShowDialogThreaded to DeferredInvoke instead of calling it inline. ShowDialogThreaded
 * unpacks that array, builds the dialog and calls Show, logging progress and failures through the
 * shared logger.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Permissions;
using log4net;

namespace MediaControl.MCEAccess
{
    /// <summary>
    /// 
    /// Permet d'afficher une boite de dialogue dans 
    /// le gabarit MediaCenter
    /// 
    /// </summary>
    class Dialog
    {

        private System.Reflection.ConstructorInfo dialogConstructor;
        private System.Reflection.MethodInfo dialogShowMethod;
        private System.Type notificationIconType;
        private Type dialogType;
        private Object notificationIconEnum;
        private log4net.Repository.Hierarchy.Logger logger;


        public Dialog()
        {
            logger = MCEGlobal.logger;
            dialogType = MCEGlobal.ehshell.GetType("ServiceBus.UIFramework.Dialog");
            // Matches the constructor taking the page-based UCP service, a bool and an int;
            // ShowDialogThreaded later passes DefaultUCP, true and -1.
            dialogConstructor = dialogType.GetConstructor(new Type[] {MCEGlobal.pageBasedUCPServiceType, typeof(bool), typeof(int)});
            // Method Show(String, String, DialogMenuItem, NotificationIcon, Int
            dialogShowMethod = dialogType.GetMethod("Show"
                                , new Type[] { typeof(string), typeof(string)
                                    , MCEGlobal.MediaCenterShell.GetType("Microsoft.MediaCenter.Shell.DialogMenuItem"),
                                    MCEGlobal.ehshell.GetType("ServiceBus.UIFramework.NotificationIcon"), typeof(int)});
            // Enums
            notificationIconType = MCEGlobal.ehshell.GetType("ServiceBus.UIFramework.NotificationIcon");
            // Reads the value of the first public field of the notification icon type from a
            // default instance; that one value is reused for every dialog this instance shows.
            Object notificationIconEnums = Activator.CreateInstance(notificationIconType);
            System.Reflection.FieldInfo[] fields = notificationIconType.GetFields();
            notificationIconEnum = fields[0].GetValue(notificationIconEnums);

        }

        public void ShowDialog(String title, String description)
        {
            Microsoft.MediaCenter.UI.Application app = new Microsoft.MediaCenter.UI.Application();
            app.DeferredInvoke(new Microsoft.MediaCenter.UI.DeferredHandler(ShowDialogThreaded), new object[] { title, description });
        }

        private void ShowDialogThreaded(Object args)
        {
            Object dialog;

            // Expects the two-element array built by ShowDialog, with the title at index 0 and the
            // description at index 1.
            Object[] argsIn = (Object[])args;

            String title = (String)argsIn[0];
            String description = (String)argsIn[1];

            MCEGlobal.logger.Log(log4net.Core.Level.Debug, "In delegate : " + (this.dialogConstructor == null ? "null" : "non null"), null);
            dialog = dialogConstructor.Invoke(new Object[] { MCEGlobal.DefaultUCP, true, -1});
            logger.Log(log4net.Core.Level.Debug, "Invoke Constructor ok", null);
            if (dialog == null)
            {
                logger.Log(log4net.Core.Level.Error, "dialog null", null);
            }
            try
            {
                // OK is read as a static property of the dialog type; exceptions thrown by Show
                // are logged rather than rethrown.
                dialogShowMethod.Invoke(dialog //obj
                        , new object[] {title, description, 
                            this.dialogType.GetProperty("OK").GetValue(null,null) //dialog Menu Item
                            , notificationIconEnum // notification icon
                            , -1 }); //int
            }
            catch (Exception e)
            {
                logger.Log(log4net.Core.Level.Error, "Dialog error", e);
            }

        }
    }
}
