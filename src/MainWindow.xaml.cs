/*
 * Hosts the single main window, which swaps feature views supplied by a ModuleManager into
 * ContentWindow and reacts to callbacks from the CLI.UIMPW wrapper. The constructor subscribes to
 * static view and popup events and to wrapper callbacks, then loads every ModuleName module;
 * InitDeviceAndFeatures, RegisterModuleCallbacks and CreateMainView are public steps that the
 * constructor does not run. A blocking-operation start callback records the feature and drive it
 * runs on, disables the refresh button and tray menus, and may show a loading popup. The
 * completion callback undoes this, notifies every module, and shows a result popup or holds it
 * until the window is visible and Normal. Navigation goes through SetView, which refuses to switch
 * while a result popup, a loading popup or another SetView is active.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace CalsaLix
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through NotifyPropertyChanged by the ContentWindow, HasSCNotice and
        /// IsHelpUpdatable setters so bound XAML refreshes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached; the name passed must match the property name
        /// exactly or bindings will not update.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The constructor subscribes EnableBlur to this static event; FromTray_ShowNow raises it
        /// the first time a hidden-started window is shown, because MainWindow_Loaded skips the
        /// blur in that case.
        /// </summary>
        public delegate void EnableBlurEvent();
        public static event EnableBlurEvent EnableBlurEventHandler;

        /// <summary>
        /// Used only by EnableBlur to hand the window's accent policy to the system through a
        /// WindowCompositionAttributeData block.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        /// <summary>
        /// View currently shown in the content area; SetView and ShowFeatCompletionAlertPopup
        /// assign it, and the blocking checks read its FeatureID.
        /// </summary>
        private MagRes.MagUserControlBase contentWindow;
        public MagRes.MagUserControlBase ContentWindow
        {
            get
            {
                return contentWindow;
            }

            set
            {
                contentWindow = value;
                // Raising the change lets the bound content area redraw with the new view.
                NotifyPropertyChanged("ContentWindow");
            }

        }

        private bool hasSCNotice;
        public bool HasSCNotice
        {
            get
            {
                return hasSCNotice;
            }

            set
            {
                hasSCNotice = value;
                NotifyPropertyChanged("HasSCNotice");
            }
        }

        private bool isHelpUpdatable;
        public bool IsHelpUpdatable
        {
            get
            {
                return isHelpUpdatable;
            }

            set
            {
                isHelpUpdatable = value;
                // Set from the help-update indicator event raised by the views.
                NotifyPropertyChanged("IsHelpUpdatable");
            }
        }

        /// <summary>
        /// The one shared window, created on first access through instanceHolder because the
        /// constructor is private.
        /// </summary>
        public static MainWindow Instance
        {
            get
            {
                return instanceHolder.Value;
            }
        }

        /// <summary>
        /// Exposes the device list and feature-support policy that the wrapper fills in
        /// InitDeviceAndFeatures and SetFeatureIdToReload.
        /// </summary>
        public CLI.UIMPW.UIMPW_DeviceAndFeatInfo DeviceAndFeatPolicy
        {
            get
            {
                return deviceAndFeatPolicy;
            }
        }


        /// <summary>
        /// All device and feature queries and all blocking and exit callbacks come through this
        /// wrapper.
        /// </summary>
        private CLI.UIMPW uimWrapper = CLI.UIMPW.Instance;

        /// <summary>
        /// Read once at construction and handed to the wrapper by SetAppCrashString before any
        /// callback is subscribed.
        /// </summary>
        private string appCrashErrorMsg = MagRes.ResourceManager.GetString("IDS_CRASH_MSG");

        /// <summary>
        /// Drive index captured when a blocking operation starts, -1 when none is tracked; compared
        /// with curDriveIndex to tell whether the user is now on another drive.
        /// </summary>
        private int curBlockingOprDriveIndex = -1;
        /// <summary>
        /// Not created by moduleManager, so it gets blocking notices and RequestInfo calls
        /// separately from the module loop.
        /// </summary>
        private Update updateView;
        private ModuleManager moduleManager;
        private CLI.UIMPW.UIMPW_DeviceAndFeatInfo deviceAndFeatPolicy;
        private MagPopupBalloon updateNoticeBalloon;
        /// <summary>
        /// Feature of the blocking operation that is running or whose result is not yet
        /// acknowledged; set back to eBUILT_IN_FEAT_NONE once the result is handled.
        /// </summary>
        private CLI.UIMPW.eBUILT_IN_FEAT_ID curBlockingOprFeatID;
        private MagRes.MagToastPopup blockingToast;
        /// <summary>
        /// Drive index last reported by the drive-selected event.
        /// </summary>
        int curDriveIndex;
        /// <summary>
        /// Set when the user closes the warning toast, so ShowBlockingWarningToast does not reopen
        /// it; reset only when the next blocking operation starts.
        /// </summary>
        private bool isBlockingWarningToastClosed;
        /// <summary>
        /// True from the moment a result popup is due until the user confirms it with OK; SetView
        /// refuses navigation while it is set, and the visibility and state handlers only flush a
        /// pending alert while it is set.
        /// </summary>
        private bool isBlockingFeatCompletionPopupShown;
        /// <summary>
        /// True while a blocking operation shows a loading popup; SetView refuses navigation while
        /// it is set.
        /// </summary>
        private bool isBlockingLoaderPopupShowing;
        /// <summary>
        /// Holds an update state that arrived before the update button's template existed, for
        /// MainWindow_Loaded to apply.
        /// </summary>
        private bool isUpdateAvailable;

        /// <summary>
        /// When set, the next Closing is cancelled and the window hidden instead; the flag is
        /// cleared at that point, so only one close is turned into a hide.
        /// </summary>
        public static bool isSysCloseWindow = false;
        /// <summary>
        /// Title and message of a result popup held back while the window was hidden or not Normal;
        /// isPendingBlockingAlert marks them as waiting.
        /// </summary>
        string pendingBlockingCompPopupTitle;
        string pendingBlockingCompPopupMsg;
        bool isPendingBlockingAlert;
        /// <summary>
        /// Loading popup of the current blocking operation; an open one is closed before a new one
        /// is made and when the operation completes.
        /// </summary>
        private MagRes.MagPopupLoading popup;
        /// <summary>
        /// True between blocking start and completion; the dim handler then leaves the tray menus
        /// to the blocking logic.
        /// </summary>
        bool _isBlocked;
        /// <summary>
        /// Number of open popups that asked for the dim layer; the layer stays hit-testable until
        /// this returns to zero.
        /// </summary>
        int dimCount;
        /// <summary>
        /// View last shown by SetView or the result popup; its button is deselected and HideView
        /// called when another view replaces it.
        /// </summary>
        private MagRes.MagUserControlBase previousView;
        /// <summary>
        /// Guards SetView against running again while it is still switching views.
        /// </summary>
        bool _isDrawing;

        /// <summary>
        /// Sentinel for m_featIdToReload meaning that no module is waiting to be reloaded.
        /// </summary>
        public const uint INVALID_FEAT_ID = 255;
        /// <summary>
        /// Feature ID whose module is reloaded the next time it is opened; set by
        /// SetFeatureIdToReload and reset to INVALID_FEAT_ID once the reload has happened.
        /// </summary>
        private uint m_featIdToReload = INVALID_FEAT_ID;
        /// <summary>
        /// FromTray_ShowNow shows this window only when this is true, and the splash screen
        /// otherwise.
        /// </summary>
        public bool m_initDone = false;
        public bool m_startHidden = false;

        /// <summary>
        /// With PublicationOnly, threads racing on first access may each run the constructor, but
        /// every caller receives the same published instance.
        /// </summary>
        private static readonly Lazy<MainWindow> instanceHolder = new Lazy<MainWindow>(() => new MainWindow(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        private MainWindow()
        {
            // Named XAML elements such as layoutDIM and the feature buttons exist only after this
            // call.
            InitializeComponent();

            this.IsVisibleChanged += MainWindow_IsVisibleChanged;
            this.StateChanged += MainWindow_StateChanged;
            // The view and popup events below are static, so their handlers here receive notices
            // raised by any view or popup instance.
            EnableBlurEventHandler += EnableBlur;

            // Event handlers
            MagRes.MagUserControlBase.DriveSelectedEventHandler += MagUserControlBase_DriveSelectedEventHandler;
            MagRes.MagUserControlBase.ShowDriveDetailEventHandler += MagUserControlBase_ShowDriveDetailEventHandler;
            MagRes.MagUserControlBase.ShowUpdateEventHandler += MagUserControlBase_ShowUpdateEventHandler;
            MagRes.MagUserControlBase.SetFeatureUsageEventHandler += MagUserControlBase_SetFeatureUsageEventHandler;
            MagRes.MagUserControlBase.ShowHelpUpdateIndicatorEventHandler += MagUserControlBase_ShowHelpUpdateIndicator;

            // Both popup base classes share one handler, so dimCount counts popups of either kind
            // together.
            MagRes.MagPopupBase.NeedToShowDimEventHandler += MagPopup_NeedToShowDimEventHandler;
            MagRes.MagPopupWindowBase.NeedToShowDimEventHandler += MagPopup_NeedToShowDimEventHandler;

            uimWrapper.SetAppCrashString(appCrashErrorMsg);
            // These two callbacks drive the blocked state: start disables refresh and tray menus,
            // completion restores them and shows the result.
            uimWrapper.UIM_NotiBlockStartCallbackEvent += FromUIM_BlockingOperationStart;
            uimWrapper.UIM_NotiBlockCompCallbackEvent += FromUIM_BlockingOperationCompleted;
            uimWrapper.UpdateBalloonAlarmEvent += FromUIM_BalloonNoticeShow;
            uimWrapper.PrepareExitEvent += FromUIM_PrepareExit;
            uimWrapper.GetFeatureUsageCompletedEvent += FromUIM_GetFeatureUsageCompleted;

            moduleManager = new ModuleManager();

            // Every ModuleName value is loaded up front so GetModule can return it in the notice
            // broadcasts below; modules that do not implement IMagCommon are skipped by those
            // broadcasts.
            foreach (ModuleName module in Enum.GetValues(typeof(ModuleName)))
            {
                moduleManager.LoadModule(module);
            }

            // The lists must exist before the wrapper fills them and before any module is
            // notified, since NotifyDeviceAndFeatPolicyToModule iterates them.
            deviceAndFeatPolicy.m_deviceList = new System.Collections.Generic.List<CLI.UIMPW.UIMPW_DeviceInfo>();
            deviceAndFeatPolicy.m_featInfoList = new System.Collections.Generic.List<CLI.UIMPW.UIMPW_FeatInfoAndSupportedDevices>();

            updateView = new Update();

        }

        /// <summary>
        /// Shows a result popup that was held back while the window was minimized, once the window
        /// returns to Normal; the pending flag is cleared first so the visibility handler cannot
        /// show it a second time.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (isPendingBlockingAlert && isBlockingFeatCompletionPopupShown)
            {
                if (this.WindowState == WindowState.Normal)
                {
                    isPendingBlockingAlert = false;

                    // BeginInvoke queues the popup at Render priority, so it opens after the state
                    // change has finished instead of inside this handler.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                    {
                        ShowFeatCompletionAlertPopup(pendingBlockingCompPopupTitle, pendingBlockingCompPopupMsg);
                    }));
                }
            }
        }

        /// <summary>
        /// Same flush as MainWindow_StateChanged, triggered when a hidden window becomes visible.
        /// </summary>
        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (isPendingBlockingAlert && isBlockingFeatCompletionPopupShown)
            {
                if (this.IsVisible == true)
                {
                    isPendingBlockingAlert = false;

                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                    {
                        ShowFeatCompletionAlertPopup(pendingBlockingCompPopupTitle, pendingBlockingCompPopupMsg);
                    }));
                }
            }
        }

        /// <summary>
        /// The native window handle exists only from this point, so the tray's message hook is
        /// attached here.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(Tray.Instance.MainWindow_WndProc);
        }

        /// <summary>
        /// Refreshes the policy from the wrapper, recomputes per-module device support for every
        /// module, and asks the update view for fresh information.
        /// </summary>
        public void InitDeviceAndFeatures()
        {
            uimWrapper.GetDeviceAndFeatPolicyFromUIMgr(deviceAndFeatPolicy);
            NotifyDeviceAndFeatPolicy();
        }

        /// <summary>
        /// Only modules implementing IMagCommon register callbacks; others yield null from the cast
        /// and are skipped.
        /// </summary>
        public void RegisterModuleCallbacks()
        {
            foreach (ModuleName module in Enum.GetValues(typeof(ModuleName)))
                (moduleManager.GetModule(module) as MagRes.IMagCommon)?.RegisterCallback();
        }

        // Callbacks

        private void FromUIM_GetFeatureUsageCompleted(int featureUsage)
        {
            // Unsubscribing first makes this a one-shot handler: only the first reported usage
            // value is stored in the shared static.
            uimWrapper.GetFeatureUsageCompletedEvent -= FromUIM_GetFeatureUsageCompleted;

            MagRes.MagUserControlBase.FeatureUsage = featureUsage;
        }

        /// <summary>
        /// Returns false and brings the window forward when a popup has the dim layer active, so
        /// exit is refused; otherwise removes every module and shuts the application down on the UI
        /// thread, returning true.
        /// </summary>
        private bool FromUIM_PrepareExit()
        {
            if (CheckPopupWindowAndBlink() == true)
                return false;
            foreach (ModuleName module in Enum.GetValues(typeof(ModuleName)))
            {
                moduleManager.RemoveModule(module);
            }

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                Application.Current.Shutdown();
            }));

            return true;
        }

        /// <summary>
        /// Only the manual-update and software-update alarm types produce a balloon; any other type
        /// returns without showing anything.
        /// </summary>
        private void FromUIM_BalloonNoticeShow(CLI.UIMPW.eUIMW_BALLOON_ALARM_TYPE type)
        {
            string msg = "";

            if (type == CLI.UIMPW.eUIMW_BALLOON_ALARM_TYPE.eUIMW_BAS_MANUAL_UPDATE)
                msg = MagRes.ResourceManager.GetString("IDS_FW_NEW_AVAIL_TXT");
            else if (type == CLI.UIMPW.eUIMW_BALLOON_ALARM_TYPE.eUIMW_BAS_SW_UPDATE)
                msg = MagRes.ResourceManager.GetString("IDS_NEW_MAGICIAN_AVAILABLE");
            else
                return;

            // Dispatcher.Invoke creates the balloon on the UI thread whichever thread delivers the
            // callback; the field keeps it so a refresh can close it.
            this.Dispatcher.Invoke((Action)delegate
            {
                updateNoticeBalloon = new MagPopupBalloon(this, msg);
                updateNoticeBalloon.Show();
            });
        }

        /// <summary>
        /// The feature and the current drive are recorded so later checks can tell whether the user
        /// has moved away from them; the toast-closed and completion flags are reset for this new
        /// operation.
        /// </summary>
        private void FromUIM_BlockingOperationStart(CLI.UIMPW.eBUILT_IN_FEAT_ID featID, bool loadingPopup, string blockMessage)
        {
            SetMainWindowsButtons(false);
            _isBlocked = true;
            isBlockingWarningToastClosed = false;
            isBlockingFeatCompletionPopupShown = false;
            curBlockingOprFeatID = featID;
            curBlockingOprDriveIndex = curDriveIndex;

            // Turns on the progress marker in the feature's navigation button; features below
            // eBUILT_IN_FEAT_HOME have no button and are skipped.
            ShowFeatBlockingInnerProgress(featID, true);


            Tray.Instance.DisableMenus();

            if (loadingPopup == true)
            {
                // The flag is set before the popup opens, so SetView refuses navigation for the
                // whole loading period.
                isBlockingLoaderPopupShowing = true;

                // Any loading popup still open is closed first, so only one exists at a time.
                if (popup != null && popup.IsClosed == false)
                {
                    popup.ClosePopup();
                }
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                {
                    popup = new MagRes.MagPopupLoading(this);
                    // A disk scan uses its own resource text; every other feature shows the
                    // message supplied by the wrapper.
                    if (featID == CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_DISKSCAN)
                        popup.ShowPopup(MagRes.ResourceManager.GetString("IDS_DISK_SCAN_MSG"));
                    else
                        popup.ShowPopup(blockMessage);
                }));

            }

            // Every module and the update view learn the feature ID, cast to uint, so they can
            // react to the blocked operation.
            foreach (ModuleName module in Enum.GetValues(typeof(ModuleName)))
                (moduleManager.GetModule(module) as MagRes.IMagCommon)?.BlockingOperationStartedNotice((uint)featID);

            updateView.BlockingOperationStartedNotice((uint)featID);
        }

        /// <summary>
        /// Undoes the start callback, broadcasts completion, then decides whether the result needs
        /// a popup.
        /// </summary>
        private void FromUIM_BlockingOperationCompleted(CLI.UIMPW.eBUILT_IN_FEAT_ID featID, bool loadingPopup, string resultmessage, CLI.UIMPW.eBlockingCompletionType type)
        {
            ShowFeatBlockingInnerProgress(featID, false);
            _isBlocked = false;

            Tray.Instance.EnableMenus();

            if (loadingPopup == true)
            {
                // The disk-scan completion records media-scan usage, re-reads the policy, and
                // notifies every module of the new device list before the home view is considered.
                if (featID == CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_DISKSCAN)
                {
                    MagRes.MagLogger.LOG_INF("SM6", "Refresh completed.");
                    MagRes.MagUserControlBase.SetFeatureUsage(MagRes.eFeatureUsage.MEDIA_SCAN);
                    InitDeviceAndFeatures();
                    var homeControl = moduleManager.LoadModule(ModuleName.HOMEP);
                    // When the home module is the one marked for reload, the mark is cleared and
                    // the home view is put in the content area with the already-scanned flag.
                    if (m_featIdToReload == homeControl.FeatureID)
                    {
                        m_featIdToReload = INVALID_FEAT_ID;
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                        {
                            // SetView ignores navigation while the loader flag is set.
                            isBlockingLoaderPopupShowing = false;
                            SetView(homeControl, true);
                        }));
                    }
                }

                // Runs for every loading-popup operation, not only disk scans, and clears the
                // loader flag so navigation is allowed again.
                if (popup != null && popup.IsClosed == false)
                {
                    popup.ClosePopup();
                }
                isBlockingLoaderPopupShowing = false;
            }

            foreach (ModuleName module in Enum.GetValues(typeof(ModuleName)))
                (moduleManager.GetModule(module) as MagRes.IMagCommon)?.BlockingOperationCompletedNotice((uint)featID);

            updateView.BlockingOperationCompletedNotice((uint)featID);

            // The warning toast belongs to the finished operation, so it is hidden before the
            // result is handled.
            HideBlockingWarningToast();
            string resultTitle = "";
            // Completion types other than success and error keep an empty title.
            if (type == CLI.UIMPW.eBlockingCompletionType.eSuccess)
                resultTitle = MagRes.ResourceManager.GetString("IDS_SUCCESS");
            else if (type == CLI.UIMPW.eBlockingCompletionType.eError)
                resultTitle = MagRes.ResourceManager.GetString("IDS_ERROR");


            ShowFeatBlockingCompletedAlert(resultTitle, resultmessage);
        }

        /// <summary>
        /// Decides whether the user needs a result popup. IDs below eBUILT_IN_FEAT_HOME are cleared
        /// without one. A popup is needed when the user views another feature, or the same non-home
        /// feature on another drive. Example: an operation on feature F drive 1 while the user
        /// views F on drive 2 gets a popup; the same case on home gets none.
        /// </summary>
        private void ShowFeatBlockingCompletedAlert(string resulttitle, string resultmessage)
        {
            if (curBlockingOprFeatID < CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_HOME /* not feature: eBUILT_IN_FEAT_DISK, eBUILT_IN_FEAT_DATA, eBUILT_IN_FEAT_VERSION */)
            {
                curBlockingOprFeatID = CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_NONE;
                curBlockingOprDriveIndex = -1;
                SetMainWindowsButtons(true);

                return;
            }

            if ((int)curBlockingOprFeatID != (int)ContentWindow.FeatureID ||
                (curBlockingOprFeatID != CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_HOME /* home is a feature, but its drive list is not programmed */
                     && curBlockingOprDriveIndex != curDriveIndex))
            {
                // Set before dispatching, so SetView stays refused until the popup is confirmed,
                // including while it waits for the window to be shown.
                isBlockingFeatCompletionPopupShown = true;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                {
                    // A minimized or hidden window stores the result; MainWindow_StateChanged or
                    // MainWindow_IsVisibleChanged shows it later.
                    if (this.IsVisible == true && this.WindowState == WindowState.Normal)
                    {
                        ShowFeatCompletionAlertPopup(resulttitle, resultmessage);
                    }
                    else
                    {
                        pendingBlockingCompPopupTitle = resulttitle;
                        pendingBlockingCompPopupMsg = resultmessage;
                        isPendingBlockingAlert = true;
                    }
                }));

            }
            else
            {
                // The user is already looking at the result in place, so the tracked operation is
                // cleared and refresh re-enabled without a popup.
                curBlockingOprFeatID = CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_NONE;
                curBlockingOprDriveIndex = -1;

                SetMainWindowsButtons(true);
            }
        }

        /// <summary>
        /// Shows the OK-only result popup and reads Result as soon as ShowPopup returns. Only an OK
        /// result switches to the operation's feature view, clears the completion flag and the
        /// tracked operation, and re-enables the refresh button.
        /// </summary>
        private void ShowFeatCompletionAlertPopup(string resulttitle, string resultmessage)
        {
            // Module values follow feature IDs from eBUILT_IN_FEAT_HOME on: eBUILT_IN_FEAT_HOME
            // maps to ModuleName value 0, the next ID to 1, and so on.
            ModuleName moduleName = (ModuleName)(curBlockingOprFeatID - CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_HOME);

            MagRes.MagPopup magPopup = new MagRes.MagPopup(this, MagRes.MagPopup.LayoutType.OKONLY)
            {
                PopupTitle = resulttitle,
                PopupMessage = resultmessage
            };
            magPopup.ShowPopup();
            if (magPopup.Result == MagRes.MagPopup.PopupResult.OK)
            {

                // This switches views directly instead of calling SetView, whose guard would
                // refuse while isBlockingFeatCompletionPopupShown is still true.
                MagRes.MagUserControlBase magUserControlBase = moduleManager.LoadModule(moduleName);
                if (magUserControlBase != previousView)
                {
                    SetButtonState(previousView, false);
                }
                if (magUserControlBase is MagRes.IMagCommon)
                {
                    MagRes.MagUserControlBase.SelectedFeatureID = magUserControlBase.FeatureID;
                    SetButtonState(magUserControlBase, true);

                    (previousView as MagRes.IMagCommon)?.HideView();
                    (magUserControlBase as MagRes.IMagCommon).ShowView(false);

                    // Re-selects the drive the operation ran on through the shared handler, so
                    // every module is told and curDriveIndex matches before the toast check below.
                    if (curBlockingOprDriveIndex != curDriveIndex)
                        MagUserControlBase_DriveSelectedEventHandler(curBlockingOprDriveIndex);

                    ContentWindow = magUserControlBase;
                    // The tracked feature and drive now match the shown ones, so this check hides
                    // the warning toast.
                    NeedToShowFeatBlockingWarningToast();
                    previousView = magUserControlBase;
                }
                isBlockingFeatCompletionPopupShown = false;

                curBlockingOprFeatID = CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_NONE;
                curBlockingOprDriveIndex = -1;

                SetMainWindowsButtons(true);
            }


        }
        /// <summary>
        /// Returns the full name of the first module, in ModuleName order, whose DLL name contains
        /// the given text, or an empty string when none does.
        /// </summary>
        public string GetModuleFullName(string module)
        {
            foreach (ModuleName moduleName in Enum.GetValues(typeof(ModuleName)))
            {
                if (moduleManager.GetModuleDllName(moduleName).IndexOf(module) >= 0)
                {
                    return moduleManager.GetModuleFullName(moduleName);
                }
            }
            return "";
        }
        /// <summary>
        /// Resets every device's m_isFeatSupported to false, then finds the first feature whose
        /// m_name occurs in this module's DLL name and flags each device whose m_index is in its
        /// supported list. Example: supported {0, 2} over devices 0, 1, 2 gives true, false, true.
        /// The flags live in the shared policy, so they reflect only the module notified last.
        /// </summary>
        private void NotifyDeviceAndFeatPolicyToModule(ModuleName specificModule)
        {
            MagRes.MagUserControlBase magUserControlBase = moduleManager.GetModule(specificModule);
            if (magUserControlBase != null)
            {
                for (int i = 0; i < deviceAndFeatPolicy.m_deviceList.Count; i++)
                {
                    CLI.UIMPW.UIMPW_DeviceInfo temp = deviceAndFeatPolicy.m_deviceList[i];
                    temp.m_isFeatSupported = false;
                    deviceAndFeatPolicy.m_deviceList[i] = temp;
                }

                foreach (CLI.UIMPW.UIMPW_FeatInfoAndSupportedDevices featDevice in deviceAndFeatPolicy.m_featInfoList)
                {
                    if (moduleManager.GetModuleDllName(specificModule).IndexOf(featDevice.m_feat.m_name) >= 0)
                    {
                        foreach (uint devidx in featDevice.m_supportedDevices)
                        {
                            for (int i = 0; i < deviceAndFeatPolicy.m_deviceList.Count; i++)
                            {

                                if (deviceAndFeatPolicy.m_deviceList[i].m_index == devidx)
                                {
                                    CLI.UIMPW.UIMPW_DeviceInfo temp = deviceAndFeatPolicy.m_deviceList[i];
                                    temp.m_isFeatSupported = true;
                                    deviceAndFeatPolicy.m_deviceList[i] = temp;
                                    break;
                                }
                            }
                        }

                        // Only the first matching feature entry is used.
                        break;
                    }
                }

                (magUserControlBase as MagRes.IMagCommon)?.DriveListScanNotice(deviceAndFeatPolicy);
            }
        }

        /// <summary>
        /// Runs the per-module support computation for every ModuleName in turn, then asks the
        /// update view for fresh information.
        /// </summary>
        private void NotifyDeviceAndFeatPolicy()
        {
            foreach (ModuleName module in Enum.GetValues(typeof(ModuleName)))
            {
                NotifyDeviceAndFeatPolicyToModule(module);
            }

            updateView.RequestInfo();
        }

        /// <summary>
        /// The index is stored before the toast check so that check compares the newly selected
        /// drive, and only then is every module told.
        /// </summary>
        private void MagUserControlBase_DriveSelectedEventHandler(int arrangedIndex)
        {
            curDriveIndex = arrangedIndex;
            NeedToShowFeatBlockingWarningToast();
            foreach (ModuleName module in Enum.GetValues(typeof(ModuleName)))
            {
                (moduleManager.GetModule(module) as MagRes.IMagCommon)?.DriveSelectedNotice(arrangedIndex);
            }
        }

        private void MagUserControlBase_ShowDriveDetailEventHandler()
        {
            // Goes through the reload check like the navigation buttons; a null result leaves the
            // current view in place.
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.DDP);
            if (magUserControlBase != null)
            {
                SetView(magUserControlBase);
            }
        }

        /// <summary>
        /// The update view is shown as it is, without the reload check the module views get.
        /// </summary>
        public void MagUserControlBase_ShowUpdateEventHandler()
        {
            SetView(updateView);
        }

        /// <summary>
        /// Pushes the shared static usage value, which the views update, to the wrapper.
        /// </summary>
        private void MagUserControlBase_SetFeatureUsageEventHandler()
        {
            uimWrapper.SetFeatureUsage(MagRes.MagUserControlBase.FeatureUsage);
        }

        private void MagUserControlBase_ShowHelpUpdateIndicator(bool isUpdatable)
        {
            IsHelpUpdatable = isUpdatable;
        }

        /// <summary>
        /// Counts dim requests from popups. The first show makes the dim layer hit-testable and
        /// disables tray menus unless a blocking operation already did. Hides are ignored at zero,
        /// so unmatched hides cannot drive the count negative. Example: two popups bring it to 2,
        /// the first hide to 1 with the layer still on, the second to 0, which lifts the layer and
        /// re-enables menus when nothing is blocked.
        /// </summary>
        private void MagPopup_NeedToShowDimEventHandler(bool show)
        {
            if (show)
            {
                Interlocked.Increment(ref dimCount);
                if (layoutDIM.IsHitTestVisible == false)
                {
                    layoutDIM.IsHitTestVisible = true;
                    if (_isBlocked == false)
                    {
                        Tray.Instance.DisableMenus();
                    }
                }
            }
            else
            {
                if (dimCount > 0)
                {
                    Interlocked.Decrement(ref dimCount);
                    if (dimCount == 0)
                    {
                        if (layoutDIM.IsHitTestVisible == true)
                        {
                            layoutDIM.IsHitTestVisible = false;
                            if (_isBlocked == false)
                            {
                                Tray.Instance.EnableMenus();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles IsEnabled on the imgProgress image inside the matching module's navigation
        /// button template. Modules without a case in the switch leave the image null, so nothing
        /// changes for them.
        /// </summary>
        private void ShowFeatBlockingInnerProgress(CLI.UIMPW.eBUILT_IN_FEAT_ID featID, bool IsShowProgress)
        {
            if (featID < CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_HOME /* not feature: eBUILT_IN_FEAT_DISK, eBUILT_IN_FEAT_DATA, eBUILT_IN_FEAT_VERSION */)
                return;

            ModuleName moduleName = (ModuleName)(featID - CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_HOME);
            // Invoke runs the lookup on the UI thread, which owns the visual tree, and waits for
            // it to finish.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                Image imgProgress = null;

                switch (moduleName)
                {
                    case ModuleName.HOMEP:
                        imgProgress = FindVisualChildByName<Image>(btnDI, "imgProgress");
                        break;
                    case ModuleName.DDP:
                        imgProgress = FindVisualChildByName<Image>(btnDD, "imgProgress");
                        break;
                    case ModuleName.PBP:
                        imgProgress = FindVisualChildByName<Image>(btnPB, "imgProgress");
                        break;
                    case ModuleName.DISP:
                        imgProgress = FindVisualChildByName<Image>(btnDIS, "imgProgress");
                        break;
                    case ModuleName.OVGP:
                        imgProgress = FindVisualChildByName<Image>(btnOVG, "imgProgress");
                        break;
                    case ModuleName.POP:
                        imgProgress = FindVisualChildByName<Image>(btnPO, "imgProgress");
                        break;
                    case ModuleName.SEP:
                        imgProgress = FindVisualChildByName<Image>(btnSE, "imgProgress");
                        break;
                    case ModuleName.PRP:
                        imgProgress = FindVisualChildByName<Image>(btnPRP, "imgProgress");
                        break;
                    case ModuleName.DSP:
                        imgProgress = FindVisualChildByName<Image>(btnDS, "imgProgress");
                        break;
                }
                if (imgProgress != null)
                    imgProgress.IsEnabled = IsShowProgress;
            }));
        }

        /// <summary>
        /// Depth-first search that checks each child, then descends into it before moving to the
        /// next sibling, and returns the first element of type T with that Name, or null. Before a
        /// template is applied the visual tree has no children, so it returns null.
        /// </summary>
        private T FindVisualChildByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            T child = null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var c = VisualTreeHelper.GetChild(parent, i);
                child = c as T;
                if (child != null && child.Name == name)
                    break;

                child = FindVisualChildByName<T>(c, name);
                if (child != null)
                    break;
            }

            return child;
        }

        /// <summary>
        /// Puts the home module in the content area with the already-scanned flag, wrapped in a
        /// disk-scan start and completion notice pair sent to that module only.
        /// </summary>
        public void CreateMainView()
        {
            var magUserControlBase = moduleManager.LoadModule(ModuleName.HOMEP);
            (magUserControlBase as MagRes.IMagCommon)?.BlockingOperationStartedNotice((uint)(CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_DISKSCAN));

            SetView(magUserControlBase, true);

            (magUserControlBase as MagRes.IMagCommon)?.BlockingOperationCompletedNotice((uint)(CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_DISKSCAN));
        }

        /// <summary>
        /// Switches the content area to a view. It returns at once while a result popup, a loading
        /// popup or another SetView is active. A view that is not IMagCommon only deselects the
        /// previous button, and re-showing the current view changes nothing.
        /// </summary>
        private void SetView(MagRes.MagUserControlBase view, bool alreadyFullScanned = false)
        {
            if (isBlockingFeatCompletionPopupShown || isBlockingLoaderPopupShowing || _isDrawing)
                return;

            _isDrawing = true;

            if (previousView is MagRes.IMagCommon && view != previousView)
            {
                SetButtonState(previousView, false);
            }

            if (view is MagRes.IMagCommon && view as MagRes.IMagCommon != previousView)
            {
                MagRes.MagUserControlBase.SelectedFeatureID = view.FeatureID;
                SetButtonState(view, true);

                (previousView as MagRes.IMagCommon)?.HideView();
                (view as MagRes.IMagCommon).ShowView(alreadyFullScanned);

                ContentWindow = view;
                NeedToShowFeatBlockingWarningToast();
                previousView = view;
            }

            _isDrawing = false;
        }

        /// <summary>
        /// Maps a view's type name to its navigation button and uses IsManipulationEnabled as the
        /// selected marker; type names not listed leave the button null, and nothing changes.
        /// </summary>
        private void SetButtonState(MagRes.MagUserControlBase view, bool selected)
        {
            var viewName = view.GetType().Name;
            Button btn = null;
            if (viewName == "Home")
                btn = btnDI;
            else if (viewName == "DriveDetails")
                btn = btnDD;
            else if (viewName == "PerformanceBenchmark")
                btn = btnPB;
            else if (viewName == "DiagnosticScan")
                btn = btnDIS;
            else if (viewName == "OverProvisioning")
                btn = btnOVG;
            else if (viewName == "PerformanceOptimization")
                btn = btnPO;
            else if (viewName == "SecureErase")
                btn = btnSE;
            else if (viewName == "PSIDRevert")
                btn = btnPRP;
            else if (viewName == "DataSecurity")
                btn = btnDS;
            else if (viewName == "Update")
                btn = btnUpdate;
            else if (viewName == "SystemInformation")
                btn = btnInfo;
            else if (viewName == "Help")
                btn = btnHelp;

            if (btn != null)
                btn.IsManipulationEnabled = selected;
        }

        /// <summary>
        /// The warning toast is shown while a tracked operation at or above eBUILT_IN_FEAT_HOME
        /// exists and the user views another feature, or the same non-home feature on another
        /// drive; in every other case it is hidden. Example: an operation on drive 1 while the same
        /// non-home feature is viewed on drive 2 shows the toast.
        /// </summary>
        private void NeedToShowFeatBlockingWarningToast()
        {
            if (curBlockingOprFeatID != CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_NONE &&
                curBlockingOprFeatID >= CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_HOME /* not feature: eBUILT_IN_FEAT_DISK, eBUILT_IN_FEAT_DATA, eBUILT_IN_FEAT_VERSION */)
            {
                if ((int)curBlockingOprFeatID != (int)ContentWindow.FeatureID)
                {
                    ShowBlockingWarningToast();
                }
                else if (curBlockingOprFeatID != CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_HOME /* home is a feature, but its drive list is not programmed */
                    && curBlockingOprDriveIndex != curDriveIndex)
                {
                    ShowBlockingWarningToast();
                }
                else
                {
                    HideBlockingWarningToast();
                }
            }
            else
            {
                HideBlockingWarningToast();
            }

        }

        /// <summary>
        /// Does nothing when a toast is already visible or the user closed one during this
        /// operation; otherwise creates a new warning toast and subscribes its close handler.
        /// </summary>
        private void ShowBlockingWarningToast()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
            {
                if ((blockingToast != null && blockingToast.IsVisible == true) || isBlockingWarningToastClosed == true)
                {
                    return;
                }

                blockingToast = new MagRes.MagToastPopup(this, MagRes.eToastType.Warning);
                blockingToast.ToastCloseEventHandler += BlockingToast_ToastCloseEventHandler;
                blockingToast.ShowToast(-1, MagRes.ResourceManager.GetString("IDS_LIMITED_WARNING"));
            }));

        }

        /// <summary>
        /// The close flag stops the toast from reappearing for the rest of this operation, and the
        /// help module is told that it was closed.
        /// </summary>
        private void BlockingToast_ToastCloseEventHandler()
        {
            isBlockingWarningToastClosed = true;
            (moduleManager.LoadModule(ModuleName.HELPP) as MagRes.IMagCommon)?.BlockingOperationToastClosed();
        }

        /// <summary>
        /// Closes the toast only when it is still open, then drops the reference so the next show
        /// creates a fresh one; isBlockingWarningToastClosed is left unchanged.
        /// </summary>
        private void HideBlockingWarningToast()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                if (blockingToast != null && blockingToast.IsClosed == false)
                {
                    blockingToast.Close();
                    blockingToast = null;
                }
            }));
        }

        /// <summary>
        /// Each feature button fetches its module through the reload check and then calls SetView,
        /// so its guards also apply to button clicks.
        /// </summary>
        private void btnHOME_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.HOMEP);
            SetView(magUserControlBase);
        }

        private void btnDD_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.DDP);
            SetView(magUserControlBase);
        }

        private void btnPB_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.PBP);
            SetView(magUserControlBase);
        }

        private void btnPO_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.POP);
            SetView(magUserControlBase);
        }

        private void btnDIS_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.DISP);
            SetView(magUserControlBase);
        }

        private void btnOVG_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.OVGP);
            SetView(magUserControlBase);
        }

        private void btnSE_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.SEP);
            SetView(magUserControlBase);

        }

        private void btnDS_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.DSP);
            SetView(magUserControlBase);
        }

        private void btnSC_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.SCP);
            SetView(magUserControlBase);
        }

        /// <summary>
        /// The update view is not a module, so it skips the reload check.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            SetView(updateView);
        }

        /// <summary>
        /// Closing from the title bar only hides the window; the tray can show it again.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnPRP_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.PRP);
            SetView(magUserControlBase);
        }

        /// <summary>
        /// Shows the home view with the disk-scan notice pair, reloads the home module if it is
        /// marked, closes any update balloon, then runs the wrapper refresh on a new thread so the
        /// UI thread is not held. The reload mark stays set here, so the disk-scan completion
        /// callback can show the reloaded home view.
        /// </summary>
        private void btn_REFRESH_Click(object sender, RoutedEventArgs e)
        {
            MagRes.MagLogger.LOG_INF("SM6", "Refresh started.");

            var homeView = moduleManager.LoadModule(ModuleName.HOMEP);
            (homeView as MagRes.IMagCommon)?.BlockingOperationStartedNotice((uint)(CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_DISKSCAN));

            SetView(homeView, true);

            (homeView as MagRes.IMagCommon)?.BlockingOperationCompletedNotice((uint)(CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_DISKSCAN));

            if (m_featIdToReload == homeView.FeatureID)
            {
                homeView = moduleManager.ReloadModule(ModuleName.HOMEP);
                (homeView as MagRes.IMagCommon)?.RegisterCallback();
            }

            if (updateNoticeBalloon != null)
            {
                updateNoticeBalloon.Close();
                updateNoticeBalloon = null;
            }

            Thread thread = new Thread(new ThreadStart(RefreshUI));
            thread.Start();
        }

        /// <summary>
        /// Runs on the worker thread; the static lock makes overlapping refreshes wait for one
        /// another instead of running together.
        /// </summary>
        void RefreshUI()
        {
            lock (lockObj)
            {
                uimWrapper.Refresh();
            }
        }
        static object lockObj = new object();

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            var magUserControlBase = GetFeatureAndReloadIfRequired(ModuleName.HELPP);
            SetView(magUserControlBase);
        }

        /// <summary>
        /// Hides the layout while minimized and shows it again on Normal; Maximized leaves it as it
        /// is.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            switch (Instance.WindowState)
            {
                case WindowState.Normal:
                    layout.Visibility = Visibility.Visible;
                    break;
                case WindowState.Minimized:
                    layout.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// A hit-testable dim layer means a popup is open, so the window is brought forward and
        /// true is returned; any exception is swallowed, and the result is then false.
        /// </summary>
        public bool CheckPopupWindowAndBlink()
        {
            try
            {
                if (layoutDIM.IsHitTestVisible == true)
                {
                    FromTray_ShowNow();
                    return true;
                }
            }
            catch (Exception)
            { }


            return false;
        }

        /// <summary>
        /// Before m_initDone, the splash screen is shown instead. After it, the window is restored,
        /// shown and focused, and a window that started hidden gets its blur through the static
        /// event once, since IsAppStartHidden is cleared afterwards.
        /// </summary>
        public void FromTray_ShowNow()
        {
            if (m_initDone)
            {
                this.WindowState = WindowState.Normal;
                this.Show();
                this.Activate();
                this.Focus();
                if (App.IsAppStartHidden)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                    {
                        EnableBlurEventHandler?.Invoke();
                        App.IsAppStartHidden = false;
                    }));
                }
            }
            else
            {
                Splash.Instance.Show();
                Splash.Instance.Activate();
                App.IsAppStartHidden = false;
            }
        }

        /// <summary>
        /// Re-reads the policy and update information without notifying modules, then marks the
        /// feature; its module is reloaded the next time it is opened through
        /// GetFeatureAndReloadIfRequired.
        /// </summary>
        public void SetFeatureIdToReload(uint featId)
        {
            uimWrapper.GetDeviceAndFeatPolicyFromUIMgr(deviceAndFeatPolicy);
            updateView.RequestInfo();
            m_featIdToReload = featId;
        }

        /// <summary>
        /// Reloads the module only when no blocking operation is tracked and its FeatureID matches
        /// the reload mark. It then dispatches system notices, registers callbacks, pushes the
        /// device policy and the current drive, and clears the mark so the reload happens once.
        /// </summary>
        private MagRes.MagUserControlBase GetFeatureAndReloadIfRequired(ModuleName module)
        {
            var magUserControlBase = moduleManager.LoadModule(module);
            if (curBlockingOprFeatID == CLI.UIMPW.eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_NONE && m_featIdToReload == magUserControlBase.FeatureID)
            {
                magUserControlBase = moduleManager.ReloadModule(module);
                uimWrapper.DispatchSysNotice();
                (magUserControlBase as MagRes.IMagCommon)?.RegisterCallback();
                NotifyDeviceAndFeatPolicyToModule(module);
                (magUserControlBase as MagRes.IMagCommon)?.DriveSelectedNotice(curDriveIndex);
                m_featIdToReload = INVALID_FEAT_ID;
            }
            return magUserControlBase;
        }

        /// <summary>
        /// Only the refresh button is affected; it is set through the dispatcher because blocking
        /// callbacks call this too.
        /// </summary>
        private void SetMainWindowsButtons(bool enable)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                btnRefresh.IsEnabled = enable;
            }));

        }

        /// <summary>
        /// Swallows Alt+F4, Alt+Space, Space, Return, the arrow keys, Tab, PageUp and PageDown at
        /// window level. When the selected feature ID equals the local constant, the arrow keys,
        /// Space and Return pass through instead.
        /// </summary>
        private void _this_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.System && e.SystemKey == Key.F4) || // Alt + F4
                (e.Key == Key.System && e.SystemKey == Key.Space) || (e.Key == Key.Space) || /* Alt + Space & space */
                (e.Key == Key.Return) || (e.Key == Key.Down) || (e.Key == Key.Up) || (e.Key == Key.Right) || (e.Key == Key.Left)
                || (e.Key == Key.Tab) || (e.Key == Key.PageUp) || (e.Key == Key.PageDown))
            {
                uint MAXIMIZED_SELF_TEST_ID = 13;
                if (MagRes.MagUserControlBase.SelectedFeatureID == MAXIMIZED_SELF_TEST_ID)
                {
                    if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up ||
                        e.Key == Key.Down || e.Key == Key.Space || e.Key == Key.Return || e.Key == Key.Escape)
                    {
                        return;
                    }

                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// The update button's template exists now, so a stored update state is applied. A hidden
        /// start hides the window and leaves blur to FromTray_ShowNow.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SetUpdateState(isUpdateAvailable);

            if (App.IsAppStartHidden)
                Hide();
            else
                EnableBlur();
        }

        /// <summary>
        /// Blurs what lies behind the window, through its translucent background.
        /// </summary>
        private void EnableBlur()
        {
            var accent = new AccentPolicy { AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND };
            // The accent policy is copied into unmanaged memory because the call takes a pointer
            // to it; the buffer is freed once the call has returned.
            int accentSize = Marshal.SizeOf(accent);
            IntPtr accentPtr = Marshal.AllocHGlobal(accentSize);
            Marshal.StructureToPtr(accent, accentPtr, false);

            var data = new WindowCompositionAttributeData
            {
                Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
                SizeOfData = accentSize,
                Data = accentPtr
            };
            SetWindowCompositionAttribute(new WindowInteropHelper(this).Handle, ref data);

            Marshal.FreeHGlobal(accentPtr);
        }

        /// <summary>
        /// Turns a flagged close into a hide; an unflagged close proceeds normally.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isSysCloseWindow)
            {
                isSysCloseWindow = false;
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Before the button template is applied the image is not found, so the state is stored for
        /// MainWindow_Loaded; afterwards the image visibility is set directly and the stored flag
        /// is not touched.
        /// </summary>
        public void SetUpdateState(bool updatable)
        {
            var btnImgNew = this.FindVisualChildByName<Image>(btnUpdate, "imgNew");
            if (btnImgNew == null)
            {
                isUpdateAvailable = updatable;
                return;
            }
            btnImgNew.Visibility = updatable ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
