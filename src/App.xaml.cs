using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace CalsaLix
{
    /// <summary>
    /// The start. Closing the main window only hides it; the program ends through
    /// MainWindow.FromUIM_PrepareExit.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set by the /hidden argument, which the startup task passes: the program starts in the
        /// tray.
        /// </summary>
        public static bool IsAppStartHidden = false;

        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);
        private static Mutex singleInstanceMutex;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            bool isFirstInstance;
            singleInstanceMutex = new Mutex(true, "CalsaLix_SingleInstance", out isFirstInstance);
            if (!isFirstInstance)
            {
                // The running instance's tray brings its window forward.
                PostMessage(HWND_BROADCAST, Tray.RegisterWindowMessage("UWM_ARE_YOU_ME"), IntPtr.Zero, IntPtr.Zero);
                Shutdown();
                return;
            }

            IsAppStartHidden = e.Args.Any(arg => string.Equals(arg, "/hidden", StringComparison.OrdinalIgnoreCase));
            if (!IsAppStartHidden)
                Splash.Instance.Show();

            Tray.Instance.InitTray();

            CalsaLix.MainWindow mainWindow = CalsaLix.MainWindow.Instance;
            mainWindow.InitDeviceAndFeatures();
            mainWindow.RegisterModuleCallbacks();
            mainWindow.CreateMainView();
            mainWindow.m_initDone = true;

            Splash.Instance.End();
            // On a hidden start MainWindow_Loaded hides the window again.
            mainWindow.Show();
            Tray.Instance.EnableMenus();
        }
    }
}
