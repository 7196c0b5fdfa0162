/*
 * Loads the Media Center assemblies by name, resolves the types, constructors and a static method
 * it needs into public static fields, and wraps live UI objects in LinFu DynamicObject so their
 * properties can be read by name. Load has to run first: it fills the type fields and the logger
 * that the other methods use. initObjects, or the DefaultUCP setter, then builds the default UCP
 * and toolbar wrappers, and CurrentPage reads from those. getChildren follows a path of indexes
 * and names down a UI tree, displayGraph logs a dump of such a tree, and getInfoBarModel follows a
 * fixed chain of properties from a page.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using LinFu.Reflection;
using log4net.Repository.Hierarchy;
using log4net.Core;

namespace MediaControl.MCEAccess
{
	static class MCEGlobal
	{
		// application
		public static System.Reflection.Assembly ehshell = null;
		public static System.Reflection.Assembly MediaCenterUI = null;
		public static System.Reflection.Assembly MediaCenterShell = null;

		// types needed
		public static System.Type pageBasedUCPServiceType = null;
		public static System.Type uiFrameWorkType = null;
		public static System.Type DeferredHandler = null;

		// media item
		public static System.Type videoMediaMenuItemType = null;
		public static System.Type MenuResultHandlerType = null;
		public static ConstructorInfo videoMediaMenuItemConstructor = null;
		public static System.Type ContextMenuIDType = null;
		/// <summary>
		/// Holds the value of the first public field of ContextMenuIDType, read from a default
		/// instance in getTypes.
		/// </summary>
		public static object MoreInfoEnum = null;
		public static System.Type IMediaItemType = null;
		public static System.Type MenuResultArgType = null;

		// menu
		public static System.Type ControlType = null;
		public static System.Type IContextualItemType = null;
		public static System.Type ContextualUIDescriptionType = null;
		public static System.Type GadgetType = null;
		public static System.Type CommonBackgroundPageType = null;
		public static System.Type ICookedInputSiteType = null;
		public static System.Type PageType = null;

		// Other stuff
		public static System.Type applicationType = null;
		public static System.Type MediacenterUIEnvironmentType = null;
		public static System.Type UISessionType = null;
		public static System.Type MenuItemType = null;
		public static System.Type AnimationHelperType = null;
		public static ConstructorInfo animationHelperConstructor = null;
		public static System.Reflection.MethodInfo EnvironmentGetMethod = null;
		public static System.Type InfoBarModelType = null;
		public static System.Type NewUiPageType = null;

		// readed object
		public static ContextMenu menu = null;

		// internal state of the dlls
		private static bool isLoaded = false;
		/// <summary>
		/// Stays null until Load finishes, and the lookup and dump methods below log through it.
		/// </summary>
		public static Logger logger = null;

		// object used
		private static object defaultUCP = null;
		private static DynamicObject defaultUCPObject = null;
		private static DynamicObject toolbarsObject = null;

		/// <summary>
		/// Cached page; a null value makes the next CurrentPage get read it again from
		/// defaultUCPObject.
		/// </summary>
		private static object currentPage = null;
		// graph debug
		public struct childGraph
		{
			/// <summary>
			/// Position of the next child of data to visit; hierarchy is the depth, and name is the
			/// ToString text of the parent.
			/// </summary>
			public int index;
			public int hierarchy;
			public IList data;
			public string name;
			public childGraph(int index, int hierarchy, IList data, string name)
			{
				this.index = index;
				this.data = data;
				this.name = name;
				this.hierarchy = hierarchy;
			}
		}

		public static System.Type DesktopManagerType = null;
		public static System.Type DisplayType = null;
		public static System.Type DisplayModeType = null;
		public static ConstructorInfo DisplayModeConstructor = null;

		public static void Load()
		{
			// Later calls after a successful load do nothing; if a step throws, isLoaded stays
			// false and the next call repeats every step.
			if (isLoaded)
			{
				return;
			}

			getAssemblies();
			getTypes();
			getMethods();

			logger = MediaControlBootstrap.logger;
			isLoaded = true;
		}

		public static void initObjects()
		{
			object[] obj = new object[] { };
			// Reads the public static DefaultUCP property declared on the service type, so there
			// is no target object and no arguments; pageBasedUCPServiceType must already be set by
			// Load.
			defaultUCP = pageBasedUCPServiceType.InvokeMember("DefaultUCP", System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty, null, null, obj);

			defaultUCPObject = new DynamicObject(defaultUCP);
			defaultUCPObject.Target = defaultUCP;
			object toolbars = defaultUCPObject.Properties["Toolbars"];
			toolbarsObject = new DynamicObject(toolbars);
		}

		public static object DefaultUCP
		{
			get { return defaultUCP; }
			// Rebuilds both wrappers so DefaultUCPObject and ToolbarsObject follow the new value;
			// the cached currentPage is not reset here.
			set {
				defaultUCP = value;
				defaultUCPObject = new DynamicObject(defaultUCP);

				object toolbars = defaultUCPObject.Properties["Toolbars"];
				toolbarsObject = new DynamicObject(toolbars);
			}
		}

		public static DynamicObject DefaultUCPObject
		{
			get { return defaultUCPObject; }
		}

		public static DynamicObject ToolbarsObject
		{
			get { return toolbarsObject; }
		}
		
		private static object pageLock = new object();
		public static object CurrentPage
		{
			get {
				// Lazy fill through the setter, so the first read also takes pageLock;
				// defaultUCPObject must be set by initObjects or DefaultUCP beforehand.
				if (currentPage == null)
				{
					CurrentPage = defaultUCPObject.Properties["CurrentPage"];
				}
				return currentPage;
			}
			set
			{
				lock (pageLock)
				{
					// Assigning null does not clear the cache; it re-reads CurrentPage from the
					// default UCP, which refreshes the cached page.
					if (value != null)
					{
						currentPage = value;
					}
					else
					{
						currentPage = defaultUCPObject.Properties["CurrentPage"];
					}
				}
			}
		}

		/// <summary>
		/// Returns three slots: [0] is null, [1] the page's InfoBarHelper, and [2] the RootItem of
		/// its View. Both are reached through HostGadget.RootControl.FirstChild.FirstChild. It
		/// returns null, with a log entry, when HostGadget is null or any step throws.
		/// </summary>
		public static object[] getInfoBarModel(object page)
		{
			try
			{
				DynamicObject pageObject = new DynamicObject(page);
				object[] data = new object[3];

				object hostGadget = pageObject.Properties["HostGadget"];
				if (hostGadget == null)
				{
					logger.Log(Level.Warn, "InfoBarModel is Null", null);
					return null;
				}

				DynamicObject hostGadgetObject = new DynamicObject(hostGadget);
				object rootControl = hostGadgetObject.Properties["RootControl"];

				DynamicObject control = new DynamicObject(rootControl);
				DynamicObject firstChild = new DynamicObject(control.Properties["FirstChild"]);
				object newPage = firstChild.Properties["FirstChild"];

				DynamicObject pageChild = new DynamicObject(newPage);

				object infobar = pageChild.Properties["InfoBarHelper"];
				data[0] = null; //not needed
				data[1] = infobar;

				DynamicObject viewObject = new DynamicObject(pageChild.Properties["View"]);
				data[2] = viewObject.Properties["RootItem"];

				return data;
				
			}
			catch (Exception ex)
			{
				logger.Log(Level.Error, "Error while retrieving infobar model and seekbar", ex);
				return null;
			}

		}

		/// <summary>
		/// Depth-first walk with an explicit stack. A frame is pushed back with its index advanced
		/// before its child's frame goes on top, so a node's subtree is printed before its next
		/// sibling. Example: root children A (with child X) and B print as A at depth 1, X at depth
		/// 2, then B at depth 1.
		/// </summary>
		public static void displayGraph(DynamicObject source)
		{
			Stack<childGraph> stack = new Stack<childGraph>();

			string indent = source.Target.ToString();
			childGraph cg = new childGraph(0, 1, (IList)source.Properties["Children"], indent);
			stack.Push(cg);
			string msg = indent + "\n";
			try
			{
				while (true)
				{
					if (stack.Count == 0)
					{
						break;
					}
					
					childGraph item = stack.Pop();
					// A frame with no list, or with every child visited, is dropped, and the walk
					// goes back to the parent level.
					if ((item.data == null) || (item.index >= item.data.Count))
					{
						continue;
					}
					DynamicObject obj = new DynamicObject(item.data[item.index]);
					item.index++;
					stack.Push(item);
					indent = obj.Target.ToString();
					// Indents by two spaces per depth level, and shows index-1 because the index
					// was already advanced for the pushed-back frame.
					msg = msg + (new String(' ', item.hierarchy*2)) + "  |_" + indent + "{" + item.name + "[" + (item.index-1) + "] : " + item.hierarchy + "}" + "\n";

					IList children;
					try
					{
						// A node whose Children cannot be read, or are null, is shown as a leaf.
						children = (System.Collections.IList)obj.Properties["Children"];
						stack.Push(new childGraph(0, item.hierarchy+1, children, indent));
					}
					catch (Exception ex)
					{

					}
				}
			}
			catch (Exception ex)
			{
				// Even after a failure the text gathered so far is still logged below.
				logger.Log(Level.Debug, "Graph browse done", ex);
			}
			logger.Log(Level.Debug, "Graph data :\n" + msg, null);
		}

		/// <summary>
		/// Takes one path step from the queue and consumes it: an Int32 picks Children[index], and
		/// anything else is cast to string and matched against each child's Name. The rest of the
		/// queue is handled recursively. Example: queue [2, "Menu"] takes Children[2], then the
		/// child named "Menu" under it. An empty queue on entry makes Dequeue throw.
		/// </summary>
		public static object getChildren(DynamicObject source, Queue list)
		{
			// access to children collection
			// and browse recursively
			object target = list.Dequeue();
			object searchedChild = null;

			if (typeof(Int32).Equals( target.GetType() ))
			{
				try
				{
					// pathExtractor is the index of children
					Int32 index = (Int32)target;
					// An index out of range or unreadable Children is caught here, logged as a
					// warning, and gives null.
					searchedChild = ((IList)source.Properties["Children"])[index];
					logger.Log(Level.Debug, "Object found by index " + index + " : " + searchedChild.ToString(), null);
				}
				catch (Exception ex)
				{
					logger.Log(Level.Warn, "Cannot read child : " + source.GetType() + " (" + source.ToString() + ")", ex);
					return null;
				}
				
			}
			else 
			{
				// pathExtractor is a string
				string searchedName = (string)target;
				// get Children
				try
				{
					IList childrens = (IList)source.Properties["Children"];
					for (int i = 0; i < childrens.Count; i++)
					{
						try
						{
							// Children whose Name cannot be read are skipped quietly, and the
							// first child whose Name matches wins.
							DynamicObject child = new DynamicObject(childrens[i]);
							logger.Log(Level.Debug, "Browse object [" + i + "] : " + child.Target.ToString(), null);
							// check name
							string val = (string)child.Properties["Name"];
							if (val != null && val.Equals(searchedName))
							{
								logger.Log(Level.Debug, "Object found : " + child.Target.ToString(), null);
								searchedChild = child.Target;
								break;
							}
						}
						catch (Exception ex)
						{

						}
					}
					// A name found in no child ends the whole path with null.
					if (searchedChild == null)
					{
						logger.Log(Level.Warn, "Cannot find child (" + searchedName + ") :" + source.GetType() + " (" + source.ToString() + ")", null);
						return null;
					}
				}
				catch (Exception ex)
				{
					logger.Log(Level.Warn, "Cannot read child to find name (" + searchedName + ") :" + source.GetType() + " (" + source.ToString() + ")", ex);
					return null;
				}
				
			}
			// The step found is the result once the queue is empty; otherwise it becomes the
			// source for the next step.
			if (list.Count == 0)
			{
				return searchedChild;
			}
			else
			{
				return getChildren(new DynamicObject(searchedChild), list);
			}
		}

		/// <summary>
		/// Assembly.Load resolves these display names through normal binding and throws if one
		/// cannot be found, which leaves Load unfinished.
		/// </summary>
		private static void getAssemblies()
		{
			// load all assembly we need
			ehshell = System.Reflection.Assembly.Load("ehshell");
			MediaCenterUI = System.Reflection.Assembly.Load("Microsoft.MediaCenter.UI");
			MediaCenterShell = System.Reflection.Assembly.Load("Microsoft.MediaCenter.Shell");
		}

		private static void getTypes()
		{
			// basic object
			pageBasedUCPServiceType = ehshell.GetType("ServiceBus.UIFramework.PageBasedUCPService");
			uiFrameWorkType = ehshell.GetType("ServiceBus.UIFramework");

			// Delegate object
			DeferredHandler = MediaCenterUI.GetType("Microsoft.MediaCenter.UI.DeferredHandler");

			// media message type
			videoMediaMenuItemType = ehshell.GetType("MediaCenter.Video.MediaMenuItem");
			MenuResultHandlerType = MediaCenterShell.GetType("Microsoft.MediaCenter.Shell.MenuResultHandler");
			ContextMenuIDType = ehshell.GetType("Microsoft.MediaCenter.Playback.ContextMenuID");
			IMediaItemType = ehshell.GetType("Microsoft.MediaCenter.Playback.IMediaItem");
			MenuResultArgType = MediaCenterShell.GetType("Microsoft.MediaCenter.Shell.MenuResultArgs");

			// get an object of contextmenuid to get more infos enum
			object contextobj = System.Activator.CreateInstance(ContextMenuIDType);
			System.Reflection.FieldInfo[] contextmemberobj = ContextMenuIDType.GetFields();
			// Takes the value of the first public field reported by GetFields.
			MoreInfoEnum = contextmemberobj[0].GetValue(contextobj); 

			// sidemenu
			ControlType = MediaCenterUI.GetType("Microsoft.MediaCenter.UI.Control");
			IContextualItemType = MediaCenterShell.GetType("Microsoft.MediaCenter.Shell.IContextualItem");
			ContextualUIDescriptionType = MediaCenterShell.GetType("Microsoft.MediaCenter.Shell.ContextualUIDescription");
			GadgetType = MediaCenterUI.GetType("Microsoft.MediaCenter.UI.Gadget");

			//Page overlayer
			CommonBackgroundPageType = ehshell.GetType("ServiceBus.UIFramework.CommonBackgroundPage"); // background overlayer
			ICookedInputSiteType = MediaCenterUI.GetType("Microsoft.MediaCenter.UI.Input.ICookedInputSite"); // overlayer create
			PageType = ehshell.GetType("ServiceBus.UIFramework.Page");

			// Uses the first public constructor that reflection returns.
			videoMediaMenuItemConstructor = videoMediaMenuItemType.GetConstructors()[0];

			// get application class
			applicationType = MediaCenterUI.GetType("Microsoft.MediaCenter.UI.Application");
			MediacenterUIEnvironmentType = MediaCenterUI.GetType("Microsoft.MediaCenter.UI.Environment");
			UISessionType = MediaCenterUI.GetType("Microsoft.MediaCenter.UI.UiSession");
			MenuItemType = MediaCenterShell.GetType("Microsoft.MediaCenter.Shell.MenuItem");
			AnimationHelperType = ehshell.GetType("ServiceBus.UIFramework.AnimationHelper");
			animationHelperConstructor = AnimationHelperType.GetConstructors()[0];

			InfoBarModelType = ehshell.GetType("MediaCenter.Video.InfoBarModel");
			NewUiPageType = ehshell.GetType("ServiceBus.UIFramework.NewUiPage");
		    
            // to update classic desktop item (appbar):
            DesktopManagerType = MediaCenterUI.GetType("Microsoft.MediaCenter.UI.DesktopManager");
            DisplayType = MediaCenterUI.GetType("Microsoft.MediaCenter.UI.Display");
            DisplayModeType = MediaCenterUI.GetType("Microsoft.MediaCenter.UI.DisplayMode");
            // The non-public instance constructors build display modes.
            DisplayModeConstructor = DisplayModeType.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0]; // take the first one ...
		}

		private static void getMethods()
		{
			// get Environment Get method
			EnvironmentGetMethod = MediacenterUIEnvironmentType.GetMethod("Get", BindingFlags.Public | BindingFlags.Static);
		}
	}
}
