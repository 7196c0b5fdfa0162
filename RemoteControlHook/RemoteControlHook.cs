/*
 * Runs a hidden window that passes every window message it receives to a RemoteControlDevice bound
 * to the main window of a running ehshell process, and exits once no such process is left. Main
 * builds the form and calls run, which finds the process, starts a background polling thread and
 * creates the device. The message loop starts only if the device was created. The procs field is
 * shared by run, the polling thread and the load handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using log4net;
using log4net.Repository.Hierarchy;
using log4net.Core;
using System.Diagnostics;
using System.Threading;

namespace MediaControl
{
	public class RemoteControlHook : Form
	{
		#region Declarations
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_APPWINDOW = 0x00040000;
        private System.ComponentModel.Container components;
        private Thread keepAliveThread;

        public RemoteControlDevice _remote;
       
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr window, int index, int value);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr window, int index);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static Logger logger;

        private Process[] procs;

		#endregion



        /// <remarks>
        /// Monitors mediacenter instance - shuts down if mediacenter shuts down
        /// </remarks>
        private void keepAlive()
        {
            // Polls once a minute; the first poll that finds no ehshell process ends the
            // application and this thread.
            while (true)
            {
                procs = Process.GetProcessesByName("ehshell");
                //if process not found - kill
                if (procs.Length == 0)
                {
                    Application.Exit();
                    return;
                }
                Thread.Sleep(60000);
            }
        }

        public RemoteControlHook()
		{
			this.Name = "RemoteControlHook";

			InitializeComponent();

        }

        public void run()
        {
            procs = Process.GetProcessesByName("ehshell");

            // keep-alive thread
            keepAliveThread = new Thread(new ThreadStart(keepAlive));
            // Marked as background so this thread never keeps the process alive once the message
            // loop ends.
            keepAliveThread.IsBackground = true;
            keepAliveThread.Start();

            // initialize remote control device
            try
            {
                // If no ehshell process was found, procs[0] throws here and the catch path runs,
                // leaving _remote null.
                _remote = new RemoteControlDevice(this.Handle, procs[0].MainWindowHandle);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error during initialization of remote control hook\n" + e.StackTrace);
                // No message loop runs yet, so Main checks _remote and starts none.
                Application.Exit();
            }

            // setup logging
            try
            {
                // Any failure here, including a null logger, is swallowed so logging never stops
                // startup.
                logger = RemoteControlDevice.logger;
                logger.Log(Level.Debug, "Remote control hook application is running", null);
            }
            catch (Exception)
            {
            }
        }

        // Dispose called by creator of the form.
	    protected override void Dispose(bool disposing) 
		{
			if(disposing)
			    if(components != null)
                    components.Dispose();
			
         	base.Dispose(disposing);
		}



		/// <summary>
		/// Zero opacity and no taskbar entry keep the window unseen while it still has a handle
		/// that receives messages.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoteControlHook));
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.LightSteelBlue;
			this.ClientSize = new System.Drawing.Size(736, 266);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject(@"$this.Icon")));
			this.Name = "Form1";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
			this.Text = "Remote Control Hook";
			this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
		}

        #region Utility methods

        [STAThread]
		public static void Main()
		{
			RemoteControlHook form = new RemoteControlHook();
            form.run();
			if (form._remote != null)
				Application.Run(form);
		}

        private void Form1_Load(System.Object sender, System.EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
            ShowInTaskbar = false;
            // Hide icon in Alt-Tab
            int windowStyle = GetWindowLong(this.Handle, GWL_EXSTYLE);
            // ORs the tool-window bit into the current extended style, keeping the other style
            // bits as they were.
            SetWindowLong(this.Handle, GWL_EXSTYLE, windowStyle | WS_EX_TOOLWINDOW);            // focus mediacenter
            // The polling thread may have replaced procs since run read it.
            if(procs != null && procs.Length>0)
                SetForegroundWindow(procs[0].MainWindowHandle);
        }

        /// <summary>
        /// Each message reaches the device before base handling; messages that arrive before
        /// _remote is set are not forwarded.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message message)
        {
            //forward message to handler
            if (_remote != null)
                _remote.ProcessMessage(message);
            base.WndProc(ref message);
        }
        #endregion
    }
}
