/*
 * Runs the application's notification-area icon as a lazily created singleton. It routes open,
 * startup and exit requests between the icon, the main window, the scheduled startup task and a
 * native wrapper. Construction registers two window messages and reads whether the startup task is
 * enabled. InitTray must then run to build the icon and its three-item menu, whose Startup and
 * Exit items stay disabled until EnableMenus. Exit, whether chosen from the menu or requested
 * through a registered message, runs on a new thread and is serialized by a lock, so preparation
 * succeeds at most once.
 */
using System.Windows.Interop;

namespace CalsaLix
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Threading;
    using System.Windows.Forms;
    using MagRes;
    using System.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// UI Main
    /// </summary>
    public sealed class Tray
    {
        #region Members
        private static readonly Lazy<Tray> instanceHolder = new Lazy<Tray>(() => new Tray());
        public static Tray Instance { get { return instanceHolder.Value; } }

        /// <summary>
        /// Positions of the menu items. They must match the order in which InitTray adds the items,
        /// because later code looks items up by these indexes.
        /// </summary>
        private const int TRAY_INDEX_OPEN = 0;
        private const int TRAY_INDEX_STARTUP = 1;
        private const int TRAY_INDEX_EXIT = 2;

        /// <summary>타스크 트레이 아이콘 </summary>
        private NotifyIcon m_tray;
        /// <summary>Startup 에 등록되어 있는지 확인용 </summary>
        private bool m_haveStartUp = false;

        private uint UWM_ARE_YOU_ME;

        private uint TRY_GRACEFUL_EXIT;
        /// <summary>
        /// Lock object that serializes ExitThread runs; readyToExit is read and written only under
        /// it.
        /// </summary>
        private object m_gracefulExitMsgMut = new object();
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_CLOSE = 0xF060;
        /// <summary>
        /// Becomes true only after PrepareExit succeeds, which makes later exit requests return at
        /// once. A failed preparation leaves it false, so exit can be tried again.
        /// </summary>
        private bool readyToExit = false;

        #endregion

        #region Property
        TaskSchedulerMgr taskMgr = new TaskSchedulerMgr();
        private CLI.UIMPW uimWrapper = CLI.UIMPW.Instance;
        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string lpString);
        #endregion

        #region Methods - Initializing

        /// <summary>
        /// Constructor
        /// </summary>
        private Tray()
        {
            // RegisterWindowMessage returns the same ID for the same string in every process, so
            // senders registering these names produce values this hook recognizes.
            TRY_GRACEFUL_EXIT = RegisterWindowMessage("GracefulExit");
            UWM_ARE_YOU_ME = RegisterWindowMessage("UWM_ARE_YOU_ME");
            // Reading the status can also import and register the startup task from the XML beside
            // the executable when it does not exist yet.
            CheckTaskScheduleStatus();
        }
        /// <summary>
        /// Check status of task schedule.
        /// If startup is already added, "Remove from Startup" menu should be shown.
        /// If startup is not added, "Run at Startup" menu should be shown.
        /// </summary>
        private void CheckTaskScheduleStatus()
        {
            eTaskSche taskStatus = taskMgr.GetTaskSchedulerStatus();
            if (eTaskSche.eTaskSche_ENABLED == taskStatus)
            {
                m_haveStartUp = true;
            }
            else if (eTaskSche.eTaskSche_DISABLED == taskStatus)
            {
                m_haveStartUp = false;
            }
            else
            {
                // On error m_haveStartUp keeps its previous value, which is false on first use, so
                // the menu then offers to add startup.
                MagLogger.LOG_INF("Status of task scheduler is unknown");
            }
        }

        /// <summary>
        /// Init Tray Instance
        /// </summary>
        /// <returns></returns>
        public bool InitTray()
        {
            string startupMenuText;
            EventHandler itemHandler;

            // The startup item offers the opposite of the current state: an enabled task offers
            // removal, and a disabled one offers adding.
            if (m_haveStartUp)
            {
                startupMenuText = ResourceManager.GetString("IDS_REMOVE_FROM_STARTUP");
                itemHandler = OnTrayMenuRemoveStartup;
            }
            else
            {
                startupMenuText = ResourceManager.GetString("IDS_RUN_AT_STARTUP");
                itemHandler = OnTrayMenuAddStartup;
            }

            try
            {

                ContextMenu trayMenu = new ContextMenu();

                MenuItem itemOpen = new MenuItem();
                trayMenu.MenuItems.Add(itemOpen);
                itemOpen.Index = TRAY_INDEX_OPEN;
                itemOpen.Text = ResourceManager.GetString("IDS_OPEN");
                itemOpen.Click += OnTrayMenuOpen;

                MenuItem itemStartUp = new MenuItem();
                trayMenu.MenuItems.Add(itemStartUp);
                // Startup and Exit are usable only after EnableMenus. The graceful-exit message is
                // also ignored while Exit is disabled.
                itemStartUp.Enabled = false;
                itemStartUp.Index = TRAY_INDEX_STARTUP;
                itemStartUp.Text = startupMenuText;
                itemStartUp.Click += itemHandler;

                MenuItem itemQuit = new MenuItem();
                trayMenu.MenuItems.Add(itemQuit);
                itemQuit.Enabled = false;
                itemQuit.Index = TRAY_INDEX_EXIT;
                itemQuit.Text = ResourceManager.GetString("IDS_EXIT");
                itemQuit.Click += OnTrayMenuExit;

                m_tray = new NotifyIcon();
                m_tray.Icon = CalsaLix.Properties.Resources.CalsaLix;
                m_tray.Visible = true;
                m_tray.DoubleClick += OnTrayMenuOpen;
                m_tray.ContextMenu = trayMenu;
                m_tray.Text = ResourceManager.GetString("IDS_CALSALIX");
            }
            catch (Exception)
            {
                // Any failure while building the menu or icon returns false. The other methods
                // that use m_tray depend on a successful InitTray.
                return false;
            }

            return true;
        }
        #endregion

        #region Methods - Public
        public IntPtr MainWindow_WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Registered messages are acted on only when hwnd is the main window's handle.
            if (msg == TRY_GRACEFUL_EXIT)
            {
                if ((new WindowInteropHelper(MainWindow.Instance)).Handle == hwnd)
                {
                    MagLogger.LOG_INF("Uninstall exit");

                    // Uninstall exit proceeds only when Exit is enabled and
                    // CheckPopupWindowAndBlink returns false; otherwise the request is dropped.
                    if (m_tray.ContextMenu.MenuItems[TRAY_INDEX_EXIT].Enabled
                        && MainWindow.Instance.CheckPopupWindowAndBlink() == false)
                    {
                        // Runs on a new thread because ExitThread sleeps for two seconds and calls
                        // PrepareExit, which would otherwise hold up this message hook.
                        Thread th = new Thread(() => ExitThread(true));
                        th.Start();
                    }
                }
            }
            else if (msg == UWM_ARE_YOU_ME)
            {
                if ((new WindowInteropHelper(MainWindow.Instance)).Handle == hwnd)
                {
                    MainWindow.Instance.FromTray_ShowNow();
                }
            }
            else if (msg == WM_SYSCOMMAND)
            {
                // Only a wParam exactly equal to SC_CLOSE sets the main window's system-close
                // flag.
                int sc = wParam.ToInt32();

                if (sc == SC_CLOSE)
                {
                    MainWindow.isSysCloseWindow = true;
                }
            }

            // Returns zero for every message and leaves handled as it was.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Rebuilds the startup item from m_haveStartUp, so call it after CheckTaskScheduleStatus
        /// has refreshed that flag.
        /// </summary>
        public void UpdateTray()
        {
            string startupMenuText;
            EventHandler itemHandler = null, replaceHandler;

            if (m_haveStartUp)
            {
                startupMenuText = ResourceManager.GetString("IDS_REMOVE_FROM_STARTUP");
                replaceHandler = OnTrayMenuAddStartup;
                itemHandler = OnTrayMenuRemoveStartup;
            }
            else
            {
                startupMenuText = ResourceManager.GetString("IDS_RUN_AT_STARTUP");
                replaceHandler = OnTrayMenuRemoveStartup;
                itemHandler = OnTrayMenuAddStartup;
            }
            this.m_tray.ContextMenu.MenuItems[TRAY_INDEX_STARTUP].Text = startupMenuText;
            // Removes the handler that belongs to the other state, so one click never runs both
            // add and remove, and this state's own, so an unchanged state never attaches it twice.
            this.m_tray.ContextMenu.MenuItems[TRAY_INDEX_STARTUP].Click -= replaceHandler;
            this.m_tray.ContextMenu.MenuItems[TRAY_INDEX_STARTUP].Click -= itemHandler;
            this.m_tray.ContextMenu.MenuItems[TRAY_INDEX_STARTUP].Click += itemHandler;
        }

        public void EnableMenus()
        {
            this.m_tray.ContextMenu.MenuItems[TRAY_INDEX_STARTUP].Enabled = true;
            this.m_tray.ContextMenu.MenuItems[TRAY_INDEX_EXIT].Enabled = true;
        }
        public void DisableMenus()
        {
            this.m_tray.ContextMenu.MenuItems[TRAY_INDEX_STARTUP].Enabled = false;
            this.m_tray.ContextMenu.MenuItems[TRAY_INDEX_EXIT].Enabled = false;
        }
        #endregion

        #region Methods - Tray Event

        private void OnTrayMenuOpen(Object sender, EventArgs e)
        {
            MainWindow.Instance.FromTray_ShowNow();
        }

        private void OnTrayMenuExit(Object sender, EventArgs e)
        {
            // Does nothing while a popup is reported; otherwise the user confirms in a two-button
            // popup.
            if (MainWindow.Instance.CheckPopupWindowAndBlink())
                return;

            MagPopup myPopup = new MagPopup(MainWindow.Instance, MagPopup.LayoutType.LayoutTwoButton);
            myPopup.PopupTitle = ResourceManager.GetString("IDS_CALSALIX");
            myPopup.PopupMessage = ResourceManager.GetString("IDS_EXIT_QUESTION_MESSAGE");
            myPopup.ShowPopup();
            // Yes starts a normal, non-uninstall exit on a worker thread, and Back_To_Previous
            // closes the popup. Any other result does nothing.
            if (myPopup.Result == MagPopup.PopupResult.Yes)
            {
                Thread th = new Thread(() => ExitThread(false));
                th.Start();
            }
            else if (myPopup.Result == MagPopup.PopupResult.Back_To_Previous)
            {
                myPopup.ClosePopup();
            }
        }

        /// <summary>
        /// Graceful Exit or TryClose operation
        /// </summary>
        private void ExitThread(bool isUninstall)
        {
            // Menu and message requests can overlap, so a second request waits here and then
            // returns if the first succeeded.
            lock (m_gracefulExitMsgMut)
            {
                if (readyToExit)
                {
                    return;
                }

                MagLogger.LOG_INF("Exit started");

                // A normal exit hides and closes the main window on its own dispatcher, blocking
                // until that is done. An uninstall exit leaves the window as it is.
                if (!isUninstall && MainWindow.Instance != null)
                {
                    MainWindow.Instance.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        MainWindow.Instance.Hide();
                        MainWindow.Instance.Close();
                    }));
                }

                // wait for completion of all of remained requests
                Thread.Sleep(2000);

                // send WM_USER_GOODBYE(uninstall) to FIT for updating CalsaLix Status
                if (isUninstall)
                {
                    // The uninstall notice is sent before PrepareExit runs.
                    uimWrapper.SendUninstallToFIT();
                }

                // exit Device Manager, LDB
                readyToExit = uimWrapper.PrepareExit(isUninstall);

                // Only after a successful preparation are help closed and the icon hidden and
                // disposed. Otherwise the icon remains, so a later request can retry.
                if (readyToExit) // PrepareExit is Done
                {
                    Win32APIPinInvoke.CloseHelp();
                    m_tray.Visible = false;
                    m_tray.Dispose();

                }
                return;
            }
        }

        private void OnTrayMenuRemoveStartup(Object sender, EventArgs e)
        {
            // Queries the task again instead of trusting m_haveStartUp, so a state that no longer
            // matches the menu is only logged.
            eTaskSche taskStatus = taskMgr.GetTaskSchedulerStatus();
            if (eTaskSche.eTaskSche_ENABLED == taskStatus)
            {
                MagPopup myPopup = new MagPopup(MainWindow.Instance, MagPopup.LayoutType.LayoutTwoButton)
                {
                    PopupTitle = ResourceManager.GetString("IDS_CALSALIX"),
                    PopupMessage = ResourceManager.GetString("IDS_DISABLE_TRAY_WARNING"),
                };
                myPopup.ShowPopup();
                // Only Yes disables the task. The flag is then reread from the task and the item
                // switched to the add handler.
                if (myPopup.Result == MagPopup.PopupResult.Yes)
                {
                    taskMgr.EnableTaskScheduler(false);
                    CheckTaskScheduleStatus();
                    UpdateTray();
                    return;
                }
            }
            else if (eTaskSche.eTaskSche_DISABLED == taskStatus)
            {
                MagLogger.LOG_ERR("Status of task scheduler is already disabled");
                return;
            }
            else if (eTaskSche.eTaskSche_ERROR == taskStatus)
            {
                MagLogger.LOG_ERR("Status of task scheduler is unknown");
                return;
            }
        }
        private void OnTrayMenuAddStartup(Object sender, EventArgs e)
        {
            // Adding needs no confirmation: a disabled task is enabled at once, and then the flag
            // and menu are refreshed as in removal.
            eTaskSche taskStatus = taskMgr.GetTaskSchedulerStatus();
            if (eTaskSche.eTaskSche_DISABLED == taskStatus)
            {
                taskMgr.EnableTaskScheduler(true);
                CheckTaskScheduleStatus();
                UpdateTray();
                return;
            }
            else if (eTaskSche.eTaskSche_ENABLED == taskStatus)
            {
                MagLogger.LOG_ERR("Status of task scheduler is already enabled");
                return;
            }
            else if (eTaskSche.eTaskSche_ERROR == taskStatus)
            {
                MagLogger.LOG_ERR("Status of task scheduler is unknown");
                return;
            }
        }

        #endregion
    }
}
