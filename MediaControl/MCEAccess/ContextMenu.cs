namespace MediaControl.MCEAccess
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Reflection.Emit;
    using log4net;
    using log4net.Config;
    using LinFu.Reflection;
    using log4net.Core;
    using log4net.Repository.Hierarchy;

    /// <summary>
    /// Context menu handler
    /// </summary>
    class ContextMenu
    {
        /// <summary>
        /// Page the cached siteTarget belongs to; buildMenu runs init again whenever the host's
        /// current page differs from it.
        /// </summary>
        private object currentPage;

        // Site target information
        private Object siteTarget;

        // Reflected method PreShowContextMenu
        private MethodInfo preShowContextMenuMethod;
        // Reflected method OnContextMenuShown
        private MethodInfo onContextMenuShownMethod;
        // Reflected method PostShowContextMenu
        private MethodInfo postShowContextMenuMethod;
        // Reflected method MenuArgsResult:get_Selected
        private MethodInfo MenuResultArgsGetSelectedMethod;
        // Reflected method MenuItem:get_Description
        private MethodInfo MenuItemGetDescriptionMethod;
        // Reflected field Page._contextDescription
        private FieldInfo contextualDescriptionField;

        // Method delegate storage
        private static Dictionary<string, MenuHandler> methodDelegates;

        // menuItemHandler handler delegate
        private System.Delegate menuItemHandlerDelegate;
        // closeMenu handler delegate
        private System.Delegate closeMenuHandlerDelegate;

        /// <summary>
        /// Static and reassigned by every constructor, so all instances log through the most
        /// recently read MCEGlobal.logger.
        /// </summary>
        private static Logger logger;


        /// <summary>
        /// New instance
        /// </summary>
        public ContextMenu()
        {
            
            // Any failure here is logged, and the instance keeps whatever members were resolved
            // before the throw.
            try
            {
                logger = MCEGlobal.logger;
                
                // Delegates collection instance
                if (methodDelegates == null)
                {
                    // Shared by all ContextMenu instances, and buildMenu clears it, so only the
                    // titles of the last menu built can be resolved.
                    methodDelegates = new Dictionary<string, MenuHandler>();
                }

                // Get methods to call
                preShowContextMenuMethod = MCEGlobal.PageType.GetMethod("PreShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                onContextMenuShownMethod = MCEGlobal.PageType.GetMethod("OnContextMenuShown", BindingFlags.Instance | BindingFlags.NonPublic);
                postShowContextMenuMethod = MCEGlobal.PageType.GetMethod("PostShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                MenuResultArgsGetSelectedMethod = MCEGlobal.MenuResultArgType.GetMethod("get_Selected", BindingFlags.Instance | BindingFlags.Public);
                MenuItemGetDescriptionMethod = MCEGlobal.MenuItemType.GetMethod("get_Description", BindingFlags.Instance | BindingFlags.Public);

                // Menu handler delegates
                menuItemHandlerDelegate = getMenuResultHandler(this.GetType().GetMethod("menuItemHandler"));
                // Both handlers are looked up by name with the default public lookup, so
                // menuItemHandler and closeMenuHandler must stay public and keep these names.
                closeMenuHandlerDelegate = getCloseMenuHandler(this.GetType().GetMethod("closeMenuHandler"));

                // Field info
                contextualDescriptionField = MCEGlobal.PageType.GetField("_contextDescription", BindingFlags.Instance | BindingFlags.NonPublic);

            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while creating context menu instance", e);
                return;
            }
            
        }

        /// <summary>
        /// Initialize 
        /// </summary>
        private void init()
        {
            // Get sitetarget here
            object session = MCEGlobal.DefaultUCPObject.Properties["Session"];
            DynamicObject dynSession = new DynamicObject(session);
            // The element holding key focus when the page changed; the menu is anchored to it
            // until the page changes again.
            siteTarget = dynSession.Properties["RawKeyFocus"];
            currentPage = MCEGlobal.CurrentPage;
            
        }

        /// <summary>
        /// Close context menu
        /// </summary>
        /// <param name="args"></param>
        public void closeMenu(Object args)
        {
        }

        public void hideMenu(Object args)
        {
            try
            {
                // Returns a bool in buildMenu; here the result is ignored.
                MCEGlobal.DefaultUCPObject.Methods["CancelContextMenuIfActive"]();
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while hiding menu", e);
            }
        }

        /// <summary>
        /// Reached through the emitted delegate on every item, because all items share one handler.
        /// The selected item's Description is the key into methodDelegates, so titles double as
        /// handler keys.
        /// </summary>
        public void menuItemHandler(Object arg)
        {
            // menu item received
            try {
                logger.Log(Level.Debug, "menuItemHandler");
                DynamicObject dynComObject = new DynamicObject(arg);


                DynamicObject dynSelected = new DynamicObject(dynComObject.Properties["Selected"]);
                String description = (String)dynSelected.Properties["Description"];
                logger.Log(Level.Debug, "menuItemHandler : " + description);
                // Search for the delegate
                MenuHandler callback = null;
                // An unknown title is only logged; nothing is raised to the host.
                if (methodDelegates == null || !methodDelegates.TryGetValue(description, out callback))
                {
                    logger.Log(Level.Warn, "No existing method for menu item " + description);
                    return;
                }

                callback(description);
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while processing menu item", e);
            }
        }

        public void closeMenuHandler()
        {
            // Called on OnClose
        }


        /// <summary>
        /// Create and show context menu
        /// called by :
        /// Page.OnShowContextMenu
        /// </summary>
        /// <param name="args"></param>
        public void buildMenu(Object args)
        {

            if (this.currentPage != MCEGlobal.CurrentPage)
            {
                init();
            }
            // args must be an object[] whose first element is a List<MenuItem>. These casts sit
            // outside the try, so a wrong shape throws to the caller.
            Object[] argsArray = (Object[])args;
            List<MenuItem> menuItems = (List<MenuItem>)argsArray[0];
            try
            {
                // When the host reports true, this call builds nothing. Checking before the Clear
                // below keeps the previous menu's handlers usable.
                if ((bool)MCEGlobal.DefaultUCPObject.Methods["CancelContextMenuIfActive"]())
                {
                    logger.Log(Level.Debug, "Can't raise context menu right now");
                    return;
                }

                // Clearing drops titles from the previous menu so they no longer resolve.
                methodDelegates.Clear();

                // Create a MenuItem collection
                ArrayList menuItemsList = new ArrayList();

                // For each menu item
                for (int i = 0; i < menuItems.Count; i++)
                {
                    // Items are shown in list order. For duplicate titles the indexer assignment
                    // below keeps the last handler.
                    object menuItem = AddMenuItem(menuItems[i].title, menuItems[i].keepOpened, menuItems[i].menuHandler);
                    menuItemsList.Add(menuItem);

                    // Add the method
                    methodDelegates[menuItems[i].title] = menuItems[i].menuHandler;
                }

                preShowContextMenuMethod.Invoke(currentPage, new object[] { siteTarget, true });
                
                onContextMenuShownMethod.Invoke(currentPage, new object[] { siteTarget });
                
                // Read after the pre-show hooks have run on the page and passed straight on to
                // ShowContextMenu.
                object dynContextualDescription = contextualDescriptionField.GetValue(currentPage);
                
                // Toolbars.ShowContextMenu()
                logger.Log(Level.Debug, "ShowContextMenu");
                // The command list is always empty. Closing is reported through
                // closeMenuHandlerDelegate.
                MCEGlobal.ToolbarsObject.Methods["ShowContextMenu"](menuItemsList /* itemsProperty */,  new ArrayList() /* commandsProperty */, closeMenuHandlerDelegate, siteTarget, dynContextualDescription);
                
                postShowContextMenuMethod.Invoke(currentPage, new object[] { siteTarget });
               
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while building menu", e);
            }


        }


        /// <summary>
        /// Create a custom handler delegate for a MenuHandler
        /// </summary>
        /// <param name="methodInfo">Method to call</param>
        /// <returns>Method reference</returns>
        private Delegate getMenuResultHandler(MethodInfo methodInfo)
        {
            Type[] parameterTypes = new Type[] { typeof(ContextMenu), typeof(object), MCEGlobal.MenuResultArgType };

            // Tying the dynamic method to MediaControlBootstrap gives its IL that type's member
            // access.
            DynamicMethod handler = new DynamicMethod("", null, parameterTypes, typeof(MediaControlBootstrap));
            ILGenerator il = handler.GetILGenerator();

            // XXX: Notes
            // All method calls from instance methods must be made through the 
            // 'this' parameter. ALL METHODS RECEIVE 'THIS' AS THE FIRST ARGUMENT!
            // Calling any instance method increments the argument list by 1
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Call, methodInfo);
            il.Emit(OpCodes.Nop);
            il.Emit(OpCodes.Ret);

            // The delegate's signature must match MenuResultHandlerType, which takes (object,
            // MenuResultArg).
            return handler.CreateDelegate(MCEGlobal.MenuResultHandlerType, this);
        }

        /// <summary>
        /// Create a custom handler delegate for a CloseHandler
        /// </summary>
        /// <param name="methodInfo">Method to call</param>
        ///<returns>Method reference</returns>
        private Delegate getCloseMenuHandler(MethodInfo methodInfo)
        {
            // Same parameter list and delegate type as the item handler, so both can be passed
            // where the host expects a menu result handler.
            Type[] parameterTypes = new Type[] { typeof(Object), MCEGlobal.MenuResultArgType };

            DynamicMethod handler = new DynamicMethod("", null, parameterTypes, typeof(MediaControlBootstrap));
            ILGenerator il = handler.GetILGenerator();
            // No parameters required: just call the method
            il.Emit(OpCodes.Nop);

            // XXX: Notes
            // All method calls from instance methods must be made through the 
            // 'this' parameter. ALL METHODS RECEIVE 'THIS' AS THE FIRST ARGUMENT!
            // Calling any instance method increments the argument list by 1
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, methodInfo);
            il.Emit(OpCodes.Nop);
            il.Emit(OpCodes.Ret);

            return handler.CreateDelegate(MCEGlobal.MenuResultHandlerType);

        }

        /// <summary>
        /// Create nenu item 
        /// </summary>
        /// <param name="title">Title of item</param>
        /// <param name="keepOpened">Keep menu opened on click ?</param>
        /// <param name="menuHandler">handler delegate function</param>
        /// <returns>MediaMenuItem instance</returns>
        private Object AddMenuItem(string title, bool keepOpened, MenuHandler menuHandler)
        {
            ConstructorInfo mediaMenuItemConstructor = MCEGlobal.videoMediaMenuItemConstructor;
            // Every item gets the shared menuItemHandlerDelegate; its own handler is found later
            // by title through methodDelegates.
            Object menuItem = mediaMenuItemConstructor.Invoke(new object[] { title, menuItemHandlerDelegate, MCEGlobal.MoreInfoEnum, null });
            //MediaMenuItem 
            DynamicObject itemObj = new DynamicObject(menuItem);
            // keepOpened is the inverse of the host's CloseMenuOnSelect.
            itemObj.Properties["CloseMenuOnSelect"] = (!keepOpened);
            return menuItem;
        }
    }
}
