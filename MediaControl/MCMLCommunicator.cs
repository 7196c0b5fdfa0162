/*
 * Lets a Windows Media Center add-in exchange instant messages through the Messenger COM API and a
 * .NET Remoting relay on the local machine. The constructor logs, opens a TCP callback channel,
 * registers the add-in's address with the remote RemoteOperation object and snapshots the online
 * contacts. Incoming messages arrive as remoting events and are appended as RTF paragraphs to the
 * add-in's received text. Outgoing messages open a conversation window, locate its input box and
 * send button through Active Accessibility, type and click, then return focus to the "ehshell"
 * window. Unload undoes the registration and channel setup.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Collections;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;

using log4net;
using System.Collections.Generic;
using MSNMessengerAPI;
using MediaAPI;
using System.Diagnostics;
using Accessibility;
using System.Windows.Forms;


namespace MediaControl
{
  /// <summary>
  /// Derives from MarshalByRefObject so the remote RemoteOperation can raise its MessageReceived
  /// event back into this instance over the callback channel.
  /// </summary>
  public class MCMLCommunicator : MarshalByRefObject
  {
    /// <summary>
    /// These are compared with the values returned by get_accRole when walking the conversation
    /// window's accessibility tree.
    /// </summary>
    private const int ROLE_CLIENT = 0x0A;
    private const int ROLE_TEXT = 0x2A;

    private MCMLAddin mcmlAddin;
    private RemoteOperation remoteOperation;
    private TcpChannel channel;
    private EventMessageReceivedHandler eventMessageReceivedHandler;
    /// <summary>
    /// Keyed by sign-in name and filled only once, in the constructor, with contacts that were not
    /// offline at that moment.
    /// </summary>
    private Dictionary<string, IMSNMessengerContact> contactsList = new Dictionary<string, IMSNMessengerContact>();
    private Messenger msn;
    private IMSNMessengerContacts contacts;
    /// <summary>
    /// Captured once at construction; sendMessage brings the main window of the first match to the
    /// foreground.
    /// </summary>
    private Process[] procs;

    /// <summary>
    /// Returns an array sized to accChildCount; entries AccessibleChildren does not fill stay null.
    /// </summary>
    private object[] GetAccessibleChildren(IAccessible paccContainer)
    {
      // Create the array to contain those children.
      object[] rgvarChildren = new object[paccContainer.accChildCount];

      // Get the child Accessible objects or their identifiers.
      int pcObtained;
      Win32.AccessibleChildren(paccContainer, 0, paccContainer.accChildCount, rgvarChildren, out pcObtained);

      return rgvarChildren;

    }

    /// <summary>
    /// Both outputs start as null and stay null if no matching element is found, in which case
    /// sendMessage throws on its first use and its catch logs it.
    /// </summary>
    private void GetAccessibleObjects(IntPtr imWindowHwnd, out IAccessible inputBox, out IAccessible submitButton)
    {
      // Only the first child window of class "DirectUIHWND" is searched.
      IntPtr AreaHwnd = Win32.FindWindowEx(imWindowHwnd, IntPtr.Zero, "DirectUIHWND", null);
      Guid IAccIDAccessiblePtr = new Guid("{618736E0-3C3D-11CF-810C-00AA00389B71}");          // the GUID for the accessibility interface IAccessible
      IAccessible tempAcc = null;

      Win32.AccessibleObjectFromWindow(AreaHwnd, (int)Win32.AccessibleObject.OBJID_CLIENT, ref IAccIDAccessiblePtr, ref tempAcc);


      // The client object of that window is replaced by its parent, whose children are scanned
      // next.
      tempAcc = tempAcc.accParent as IAccessible;

      // Determine the number of child objects.
      int cChildren = tempAcc.accChildCount;

      // Create the array to contain those children.
      object[] rgvarChildren = new object[cChildren];

      // Get the child Accessible objects or their identifiers.
      int pcObtained;
      Win32.AccessibleChildren(tempAcc, 0, cChildren, rgvarChildren, out pcObtained);

      inputBox = null;
      submitButton = null;
      // Each child is cast to IAccessible, so an entry that is not one makes the cast throw.
      foreach (IAccessible acc in rgvarChildren)
      {
        int role = (int) acc.get_accRole(0);
        string name = acc.get_accName(0);
        // Only the first client-role child is searched, two levels down through its first child.
        if (role == ROLE_CLIENT)
        {
          object[] rgvarChildren2 = GetAccessibleChildren(acc);
          IAccessible tempAcc2 = (IAccessible) rgvarChildren2[0];
          rgvarChildren2 = GetAccessibleChildren(tempAcc2);

          foreach (IAccessible acc2 in rgvarChildren2)
          {
            role = (int)acc2.get_accRole(0);
            if (role == ROLE_TEXT)
            {
              inputBox = acc2;
            }
            if (role == (int)Win32.ObjectRole.ROLE_SYSTEM_PUSHBUTTON)
            {
              string keyBoardShortCut = acc2.get_accKeyboardShortcut(0);
              // The send button is told apart from other push buttons by its keyboard shortcut.
              if (keyBoardShortCut != null && keyBoardShortCut.Equals("Alt+N"))
              {
                submitButton = acc2;
              }
            }
            // Stops once both elements are found; if the text element comes later, the last
            // text-role element before that point wins.
            if (inputBox != null && submitButton != null)
              return;
          }
          // Returns after the first client-role child even when nothing was found, leaving the
          // outputs as they are.
          return;
        }
      }            
    }

    public static log4net.Repository.Hierarchy.Logger logger;


    public MessengerData MyContact
    {
      get {
        // Fetched from the relay only while the cache is null, so a null reply makes the next call
        // ask again.
        if (myContact == null)
        {
          myContact = remoteOperation.MyMessengerData;
        }
        return myContact;
      }
    }

    public Dictionary<string, IMSNMessengerContact> ContactsList
    {
      get { return contactsList; }
    }

    public MCMLCommunicator(MCMLAddin mcmlAddin)
    {
      // logger is assigned before initChannel because initChannel logs; its false result on
      // failure is not checked here.
      procs = Process.GetProcessesByName("ehshell");
      this.mcmlAddin = mcmlAddin;
      logger = MCMLAddin.logger;
      initChannel(mcmlAddin.eMail);
      msn = new Messenger();

      contacts = (IMSNMessengerContacts)msn.MyContacts;
      for (int i = 0; i < contacts.Count; i++) 
      {
        IMSNMessengerContact cnt = (IMSNMessengerContact)contacts.Item(i);
        // Only keep contacts that are online
        if (cnt.Status != MISTATUS.MISTATUS_OFFLINE) 
        {
          contactsList[cnt.SigninName] = cnt;   
        }
      }
    }

    /// <summary>
    /// All cleanup runs only when the proxy and the add-in's address exist; every exception is
    /// swallowed.
    /// </summary>
    public void Unload()
    {
      try
      {
        if (remoteOperation != null && mcmlAddin.eMail != null)
        {
          try
          {
            remoteOperation.RemoveUser(mcmlAddin.eMail);
          }
          catch (Exception ex)
          {
            logger.Log(log4net.Core.Level.Error, "Error while removing messenger user " + mcmlAddin.eMail, ex);
          }
          if (channel != null)
          {
            ChannelServices.UnregisterChannel(channel);
          }
          if (eventMessageReceivedHandler != null)
          {
            remoteOperation.MessageReceived -= eventMessageReceivedHandler;
          }
        }
      }
      catch (Exception)
      {
      }
    }

    private MessengerData myContact;

    /// <summary>
    /// Returns true once the text has been typed and the button clicked; false when the proxy or
    /// address is missing, the address is not among the cached online contacts, or any step throws.
    /// </summary>
    public bool sendMessage(String message)
    {
      if (remoteOperation != null && mcmlAddin.eMail != null)
      {
        try
        {
          if (!contactsList.ContainsKey(mcmlAddin.eMail))
          {
            logger.Log(log4net.Core.Level.Error, "Error while Media Control sending message \"" + message + "\". Contact " + mcmlAddin.eMail + " not found", null);
            return false;
          }

          // The message is logged here only when the level equals Debug exactly.
          if (logger.Level == log4net.Core.Level.Debug)
          {
            logger.Log(log4net.Core.Level.Debug, "Media Control sending message \"" + message + "\" to " + contactsList[mcmlAddin.eMail].FriendlyName, null);
          }

          IMSNMessengerConversationWnd w = (IMSNMessengerConversationWnd)msn.InstantMessage(contactsList[mcmlAddin.eMail].SigninName);
          logger.Log(log4net.Core.Level.Debug, "Messenger Window :" + w.HWND, null);
          IAccessible inputBox = null;
          IAccessible submitButton = null;

          // After the message is set and the default action clicks send, the first "ehshell"
          // process's main window gets the foreground back.
          GetAccessibleObjects( new IntPtr(w.HWND), out inputBox, out submitButton);
          
          // write MSG into Live messenger input text box
          inputBox.set_accValue(0, message);

          // Click the send button
          submitButton.accDoDefaultAction(0);

          // Set focus to MCE 2006 Windows
          Win32.SetForegroundWindow(procs[0].MainWindowHandle.ToInt32());

          return true;
        }
        catch (Exception ex)
        {
          logger.Log(log4net.Core.Level.Error, "Media Control sending message \"" + message + "\" to " + contactsList[mcmlAddin.eMail].FriendlyName, ex);
        }
      }
      return false;
    }

    /// <summary>
    /// Returns false and logs on any failure, leaving later steps undone, so the event handler may
    /// not be attached.
    /// </summary>
    private bool initChannel(string eMail)
    {
      try
      {
        logger.Log(log4net.Core.Level.Debug, "MCML addin : Registering .Net remoting channel", null);
        BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
        BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
        // Full filtering lets the server side of this channel deserialize the event callbacks the
        // relay sends.
        serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
        IDictionary props = new Hashtable();
        // Port 0 lets the system pick a free port for the callback listener.
        props["port"] = 0;
        props["name"] = System.Guid.NewGuid().ToString();   // Anonymous call-back channel, to be sure there is no conflict between MCML addin and RemoteOperation singleton
        props["typeFilterLevel"] = TypeFilterLevel.Full;
        props["rejectRemoteRequests"] = true;   // Call-backs only come from the local relay service

        channel = new TcpChannel(props, clientProvider, serverProvider);
        ChannelServices.RegisterChannel(channel, false);
        // Creates a proxy to the relay expected on local port 1080; AddUser is the first actual
        // remote call.
        remoteOperation = (RemoteOperation)Activator.GetObject(typeof(RemoteOperation), "tcp://127.0.0.1:1080/RemoteOperation");
        remoteOperation.AddUser(eMail);
        mcmlAddin.UserFrom = remoteOperation.MessengerData.User.FriendlyName;

        // Starts an RTF document with font and colour tables and a first entry made of the
        // sender's name and last message, leaving the closing brace off so more entries can be
        // appended.
        mcmlAddin.receivedTextUnclosed = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial;}{\f1\fswiss\fprq2\fcharset0 Verdana;}{\f2\fswiss\fcharset0 Arial;}}{\colortbl ;\red0\green128\blue128;\red0\green0\blue128;\red128\green0\blue128;}{\*\generator Msftedit 5.41.21.2500;}\viewkind4\uc1\pard\pard\cf1\b\i\f0\fs60 " + rtfText(mcmlAddin.UserFrom) + @"\par\pard\cf2\b0\i0\f1 " + rtfText(remoteOperation.MessengerData.TextMessage) + @"\par";
        // ReceivedText is always the open text plus one closing brace, giving a complete document.
        mcmlAddin.ReceivedText = mcmlAddin.receivedTextUnclosed + "}";
        eventMessageReceivedHandler = new EventMessageReceivedHandler(remoteOperation_MessageReceived);
        remoteOperation.MessageReceived += eventMessageReceivedHandler;
      }
      catch (Exception ex)
      {
        logger.Log(log4net.Core.Level.Error, "Error while initializing MCMLAddin .Net Remoting communication channel", ex);
        return false;
      }
      return true;
    }

    public void remoteOperation_MessageReceived(object sender, EventArgsMessageReceived e)
    {
      if (logger.Level == log4net.Core.Level.Debug)
      {
        logger.Log(log4net.Core.Level.Debug, "Message received from " + e.MessengerData.User.FriendlyName + " : " + e.MessengerData.TextMessage, null);
      }
      // Appends one entry per message in the same layout as the first: the sender's name, then the
      // text, both escaped.
      mcmlAddin.receivedTextUnclosed += "\\pard\\cf1\\b\\i\\f0\\fs60 " + rtfText(e.MessengerData.User.FriendlyName) + "\\par\\pard\\cf2\\b0\\i0\\f1 " + rtfText(e.MessengerData.TextMessage) + @"\par";
      mcmlAddin.ReceivedText = mcmlAddin.receivedTextUnclosed + "}";
    }

    /// <summary>
    /// Text as rich-text content: backslashes and braces escaped.
    /// </summary>
    private static string rtfText(string text)
    {
      // Backslashes are escaped first so the ones added before braces are not doubled; for example
      // a{b}\c becomes a\{b\}\\c.
      return text == null ? null : text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
    }

  }
}
