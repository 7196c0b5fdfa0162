/*
 * Shows a text message in the media center info bar by driving its UI objects through
 * DynamicObject wrappers. ShowMessage lazily calls init, which fetches the info bar model for the
 * current page and wraps its helper and root item, rebuilding them whenever the page changes. It
 * then finds the text element under the root by a fixed child path, retrying once, caches it, sets
 * its content and sets Show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net.Core;
using LinFu.Reflection;

namespace MediaControl.MCEAccess
{
    internal class InfoBar
    {
        // MCE Objects
        private DynamicObject infobarHelperObject = null;
        private static MethodInfo ActivateMethod = null;
        private DynamicObject rootItemObject = null;
        private DynamicObject textUIObject = null;

        /// <summary>
        /// Page the wrappers were built for. ShowMessage compares it with MCEGlobal.CurrentPage to
        /// decide when init must run again.
        /// </summary>
        private object currentPage = null;

        //logger
        private static log4net.Repository.Hierarchy.Logger logger = null;



        #region Constructor

        public InfoBar()
        {
            if (logger == null)
                logger = MCEGlobal.logger;
        }

        #endregion

        #region Init Methods

        private bool init()
        {
            try
            {
                currentPage = MCEGlobal.CurrentPage;

				// Cleared so the text element is looked up again under the new root.
				textUIObject = null;
				object[] mediaInfoModel = MCEGlobal.getInfoBarModel(this.currentPage);
				// Element 1 of the model becomes the helper whose Show property controls
				// visibility. Element 2 is the root item searched for the text element.
				if (mediaInfoModel == null || mediaInfoModel[1] == null)
				{
					logger.Log(Level.Warn, "Infobar is null", null);
					return false;
				}
				infobarHelperObject = new DynamicObject(mediaInfoModel[1]);
				rootItemObject = new DynamicObject(mediaInfoModel[2]);

				return true;
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while initializing infobar", e);
                return false;
            }
        }

        #endregion

        #region Controlling Methods

        public void ShowMessage(object args)
        {
            try
            {
                if (
                    infobarHelperObject == null ||
                    currentPage != MCEGlobal.CurrentPage
                )
                {
                    if (!init())
                    {
                        return;
                    }
                }

                // args must be an object array holding the message string at index 0 and a bool at
                // index 1. Any other shape throws and is logged by the catch below.
                object[] param = (object[])args;
                string message = (string)param[0];
                bool LogToUIConsole = (bool)param[1];
               
                infobarHelperObject.Properties["Show"] = true;

                if (textUIObject == null)
                {
                    object UiObject = null;
                    // Up to two lookups with a 200 ms pause after each miss, giving the UI time to
                    // create the text element after Show is set.
                    for (int i = 0; i < 2; i++)
                    {

                        UiObject = MCEGlobal.getChildren(rootItemObject, 
                        new Queue(
                            new object[]{
                                "PriorityOverlaysPanel", 0,
                                            "InfoBar", 0, "MainPanel",
                                            "HintingSlide", "MediaInfoPanel",  0
                            }));

                        if (UiObject != null)
                            break;

                        logger.Log(Level.Debug, "Message UI not available...", null);
                        System.Threading.Thread.Sleep(200);
                    }
                     if (UiObject != null)
                     {
                        textUIObject = new DynamicObject(UiObject);
                     }
                    

                }

                // Only at debug level does a missing text element lead to displayGraph being
                // called on the root item.
                if (textUIObject == null && logger.Level == Level.Debug)
                {

                    MCEGlobal.displayGraph(rootItemObject);
                }

                // Without a text element the info bar is still shown, just without the new
                // message.
                if (textUIObject != null)
                    textUIObject.Properties["Content"] = message;
                 
                infobarHelperObject.Properties["Show"] = true;
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while displaying infobar", e);
            }

            return;
        }


       

        #endregion


    }
}
