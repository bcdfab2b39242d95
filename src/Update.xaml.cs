/*
 * Builds a page that lists software, firmware and feature updates and starts the one the user
 * picks. RequestInfo turns the device and feature policy held by the main window into UpdateInfo
 * rows, or gets rows from DummyMock when dummy data is in use. RequestDone sorts the rows by their
 * UpdateType label into three bound lists on the UI thread and reports whether any update is
 * available. A click starts one update at a time, guarded by isUpdateProcessing, and announces a
 * blocking operation through the UIMPW singleton. The matching completion handler ends that
 * operation, shows the result and clears the flag. System notices that arrive as JSON are cached
 * and mark firmware rows for a compatibility warning the next time the rows are built.
 */
using MagRes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CLI;

namespace CalsaLix
{
    public partial class Update : MagUserControlBase, IMagCommon
    {
        /// <summary>
        /// These three labels are also stored as UpdateType on each row, and RequestDone and
        /// btnUpdate_Click route rows by comparing against them, so the three resource texts must
        /// differ from one another.
        /// </summary>
        private readonly string STR_SOFTWARE_UPDATE = ResourceManager.GetString("IDS_UPDATE_SW");
        private readonly string STR_FIRMWARE_UPDATE = ResourceManager.GetString("IDS_UPDATE_FW");
        private readonly string STR_FEATURE_UPDATE = ResourceManager.GetString("IDS_UPDATE_FEAT");
        private readonly string STR_UPDATE_NOTICE = ResourceManager.GetString("IDS_UPDATE_NOTE");
        /// <summary>
        /// The version labels are prefixes joined directly to version text, e.g.
        /// STR_CURRENT_VERSION + m_fr.
        /// </summary>
        private readonly string STR_CURRENT_VERSION = ResourceManager.GetString("IDS_UPDATE_CURRENT_VER");
        private readonly string STR_NEW_VERSION = ResourceManager.GetString("IDS_UPDATE_NEW_VER");
        private readonly string STR_LATEST_VERSION = ResourceManager.GetString("IDS_UPDATE_LATEST_VER");
        /// <summary>
        /// A format string whose first argument is the label of the kind of update being run.
        /// </summary>
        private readonly string STR_UPDATE_IN_PROGRESS = ResourceManager.GetString("IDS_UPDATE_IN_PROGRESS");
        /// <summary>
        /// Feature name compared exactly against m_feat.m_name to find the entry for this
        /// application's own installer.
        /// </summary>
        private readonly string STR_INSTALLER = "INSTALLER";
        private readonly UIMPW uimWrapper = UIMPW.Instance;
        /// <summary>
        /// Set when a click starts an update, and cleared by each completion handler or by a
        /// cancelled firmware confirmation; while it is set, every update click is ignored.
        /// </summary>
        private bool isUpdateProcessing = false;
        /// <summary>
        /// Kept because FeatureUpdateCompleted receives only an id, yet its failure toast needs the
        /// feature's display title.
        /// </summary>
        private string updatedFeatName = "";
        /// <summary>
        /// The most recent toast; a new click and HideView close it if it is still open.
        /// </summary>
        private MagToastPopup toast;
        /// <summary>
        /// Cache of system notices, replaced by NoticeFromUIM and read by RequestInfo when it flags
        /// firmware rows.
        /// </summary>
        private NotiMsg_SysNotice noticeSys = new NotiMsg_SysNotice();
        /// <summary>
        /// Maps firmware completion codes to failure toast text; several codes share the generic
        /// failure text, and the unknown-error text is formatted with the firmware label.
        /// </summary>
        private readonly Dictionary<UIMPW.eFWU_Err, string> firmwareUpdateMessages = new Dictionary<UIMPW.eFWU_Err, string> {
            {UIMPW.eFWU_Err.eFWU_FAIL, ResourceManager.GetString("IDS_FWU_FAIL")},
            {UIMPW.eFWU_Err.eFWU_SUCCESS, ResourceManager.GetString("IDS_FWU_SUCCESS")},
            {UIMPW.eFWU_Err.eFWU_FATAL, ResourceManager.GetString("IDS_FWU_FAIL")},
            {UIMPW.eFWU_Err.eFWU_CANT_SCAN_ERR, ResourceManager.GetString("IDS_FWU_SCAN_FAIL")},
            {UIMPW.eFWU_Err.eFWU_CANT_UPDATE_ERR, ResourceManager.GetString("IDS_FWU_UPDATE_FAIL")},
            {UIMPW.eFWU_Err.eFWU_UNKNOWN_ERR, string.Format(ResourceManager.GetString("IDS_FUNC_STOPPED_UNKNOWN_ERR"), ResourceManager.GetString("IDS_UPDATE_FW"))},
            {UIMPW.eFWU_Err.eFWU_INVALID_STATE, ResourceManager.GetString("IDS_FWU_FAIL")},
            {UIMPW.eFWU_Err.eFWU_NEED_TO_UPDATE_SFF, ResourceManager.GetString("IDS_FWU_FAIL")},
            {UIMPW.eFWU_Err.eFWU_ERR_UPDATE_CLASS0_D91, ResourceManager.GetString("IDS_FWU_FAIL_CLASS0")},
        };
        /// <summary>
        /// Keeps the compatibility popup to one showing per instance of this control, however many
        /// firmware updates are clicked.
        /// </summary>
        private bool bShowedFWUSystemNoticePopup = false;

        /// <summary>
        /// Subscribes to the UIMPW notice and completion events once, so rows and results can be
        /// handled before any update is started.
        /// </summary>
        public Update()
        {
            InitializeComponent();
            InitializeStrings();

            uimWrapper.UIM_NoticeMessageCallbackEvent += NoticeFromUIM;
            uimWrapper.MagicianUpdateCompletedEvent += MagicianUpdateCompleted;
            uimWrapper.FeatureUpdateCompletedEvent += FeatureUpdateCompleted;
            uimWrapper.FirmwareUpdateCompletedEvent += FirmwareUpdateCompleted;
            // This id is passed to NotifyBlockingOperationStarted and
            // NotifyBlockingOperationCompleted, and the BlockingOperation notice handlers compare
            // against it so the page ignores its own blocking operations.
            FeatureID = 0xff;
        }

        private void InitializeStrings()
        {
            txtTitle.Text = ResourceManager.GetString("IDS_UPDATE");
            txtDesc.Text = ResourceManager.GetString("IDS_UPDATE_DESC");
            txtCopyright.Text = ResourceManager.GetString("IDS_COPYRIGHT_QUAVILOR_PART");
            txtSoftwareUpdateTitle.Text = STR_SOFTWARE_UPDATE;
            txtFirmwareUpdateTitle.Text = STR_FIRMWARE_UPDATE;
            txtFeatureUpdateTitle.Text = STR_FEATURE_UPDATE;

            // Only the IRQ_IND locale gets the tighter description spacing; other locales keep the
            // default.
            if (LocaleManager.GetLocale() == eLocale.IRQ_IND)
            {
                txtDesc.LetterSpacing = -50;
            }
        }

        /// <summary>
        /// Subscriptions are made in the constructor, so nothing is registered here.
        /// </summary>
        public void RegisterCallback()
        {
        }

        /// <summary>
        /// With real data the rows are built synchronously and handed to RequestDone; in dummy mode
        /// DummyMock hands its list to RequestDone through UpdateRequestDoneCallbackEvent.
        /// </summary>
        public void RequestInfo()
        {
            var updateInfoList = new List<UpdateInfo>();

            if (!ResourceManager.UseDummy())
            {
                UIMPW.UIMPW_DeviceAndFeatInfo deviceAndFeatPolicy = MainWindow.Instance.DeviceAndFeatPolicy;
                foreach (UIMPW.UIMPW_DeviceInfo device in deviceAndFeatPolicy.m_deviceList)
                {
                    // Only devices whose genuine flag is set get a firmware row; other devices are
                    // skipped entirely.
                    if (device.m_isQuavilorGenuine)
                    {
                        UpdateInfo updateInfo = new UpdateInfo();
                        updateInfo.DiskIndex = device.m_index;
                        updateInfo.UpdateType = STR_FIRMWARE_UPDATE;
                        updateInfo.UpdateTitle = device.m_mn;
                        updateInfo.SerialNumber = device.m_sn;
                        // An update counts as available only when the new firmware URL is neither
                        // null nor empty; an empty URL gives a latest-version row with no new
                        // version text.
                        if (device.m_newFwURL == null || device.m_newFwURL == "")
                        {
                            updateInfo.IsUpdateAvailable = false;
                        }
                        else
                        {
                            updateInfo.IsUpdateAvailable = true;
                        }

                        if (updateInfo.IsUpdateAvailable)
                        {
                            updateInfo.CurrentVersion = STR_CURRENT_VERSION + device.m_fr;
                            updateInfo.UpdateVersion = STR_NEW_VERSION + device.m_newFwName;
                            updateInfo.UpdateNoteTitle = STR_UPDATE_NOTICE;
                            if (device.m_fwNotice != null)
                            {
                                // The notice becomes one note per line; a trailing newline leaves
                                // an empty last note, e.g. "a\nb\n" gives "a", "b", "".
                                foreach (var item in device.m_fwNotice.Split('\n'))
                                {
                                    updateInfo.UpdateNoteList.Add(item);
                                }
                            }
                        }
                        else
                        {
                            updateInfo.CurrentVersion = STR_LATEST_VERSION + device.m_fr;
                            updateInfo.UpdateNoteTitle = ResourceManager.GetString("IDS_UPDATE_FW_LATEST");
                        }

                        // A row is flagged if any cached notice is COMMON or matches both model
                        // and serial; e.g. a notice for model X with serial 1 flags only that one
                        // device. Later matches just set the flag again.
                        foreach (var item in noticeSys.SYS_NOTICE)
                        {
                            if (item.COMMON
                                || (device.m_mn == item.MODEL
                                && device.m_sn == item.SERIAL))
                            {
                                updateInfo.HasSystemNoticeWarning = true;
                            }
                        }

                        updateInfoList.Add(updateInfo);
                    }
                }

                // The installer entry always gets a software row, whether or not an update exists;
                // any other feature gets a row only when an update is available and m_isBLOnly is
                // false.
                foreach (UIMPW.UIMPW_FeatInfoAndSupportedDevices feat in deviceAndFeatPolicy.m_featInfoList)
                {
                    if (feat.m_feat.m_name == STR_INSTALLER)
                    {
                        UpdateInfo updateInfo = new UpdateInfo();
                        updateInfo.UpdateType = STR_SOFTWARE_UPDATE;
                        updateInfo.UpdateTitle = ResourceManager.GetString("IDS_CALSALIX");
                        updateInfo.IsUpdateAvailable = feat.m_feat.m_updateAvail;
                        if (updateInfo.IsUpdateAvailable)
                        {
                            updateInfo.CurrentVersion = STR_CURRENT_VERSION + feat.m_feat.m_loVersion;
                            updateInfo.UpdateVersion = STR_NEW_VERSION + feat.m_feat.m_seVersion;
                            updateInfo.UpdateNoteTitle = STR_UPDATE_NOTICE;
                            if (feat.m_feat.m_notice != null)
                            {
                                foreach (var item in feat.m_feat.m_notice.Split('\n'))
                                {
                                    updateInfo.UpdateNoteList.Add(item);
                                }
                            }
                        }
                        else
                        {
                            updateInfo.CurrentVersion = STR_LATEST_VERSION + feat.m_feat.m_loVersion;
                            updateInfo.UpdateNoteTitle = ResourceManager.GetString("IDS_UPDATE_SW_LATEST");
                        }
                        updateInfoList.Add(updateInfo);
                    }
                    else if(feat.m_feat.m_updateAvail && !feat.m_feat.m_isBLOnly)
                    {
                        UpdateInfo updateInfo = new UpdateInfo();
                        updateInfo.FeatId = feat.m_feat.m_id;
                        updateInfo.UpdateType = STR_FEATURE_UPDATE;
                        // This display title is what btnUpdate_Click later stores in
                        // updatedFeatName.
                        updateInfo.UpdateTitle = MainWindow.Instance.GetModuleFullName(feat.m_feat.m_name);
                        updateInfo.CurrentVersion = STR_CURRENT_VERSION + feat.m_feat.m_loVersion;
                        updateInfo.UpdateVersion = STR_NEW_VERSION + feat.m_feat.m_seVersion;
                        updateInfo.IsUpdateAvailable = feat.m_feat.m_updateAvail;
                        updateInfo.UpdateNoteTitle = STR_UPDATE_NOTICE;
                        if (feat.m_feat.m_notice != null)
                        {
                            foreach (var item in feat.m_feat.m_notice.Split('\n'))
                            {
                                updateInfo.UpdateNoteList.Add(item);
                            }
                        }
                        updateInfoList.Add(updateInfo);
                    }
                }
                RequestDone(updateInfoList);
            }
            else
            {
                // RequestDone moves its own UI work onto the dispatcher, so it works whichever way
                // the list reaches it.
                DummyMock dummyMock = new DummyMock();
                dummyMock.UpdateRequestDoneCallbackEvent += RequestDone;
                dummyMock.GetUpdateInfo();
            }
        }

        /// <summary>
        /// Rows are split by UpdateType string equality; a row whose type matches none of the three
        /// labels is dropped. New collections are built first and then swapped in as ItemsSource.
        /// </summary>
        private void RequestDone(List<UpdateInfo> infoList)
        {
            var swObservableList = new ObservableCollection<UpdateInfo>();
            var fwObservableList = new ObservableCollection<UpdateInfo>();
            var featObservableList = new ObservableCollection<UpdateInfo>();
            foreach (var item in infoList)
            {
                if (item.UpdateType == STR_SOFTWARE_UPDATE)
                {
                    swObservableList.Add(item);
                }
                else if (item.UpdateType == STR_FIRMWARE_UPDATE)
                {
                    fwObservableList.Add(item);
                }
                else if (item.UpdateType == STR_FEATURE_UPDATE)
                {
                    featObservableList.Add(item);
                }
            }
            // Dispatcher.Invoke runs the delegate on the UI thread and makes the caller wait until
            // it has finished.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                icSoftwareUpdate.ItemsSource = swObservableList;
                icFirmwareUpdate.ItemsSource = fwObservableList;
                icFeatureUpdate.ItemsSource = featObservableList;
                // Firmware and feature sections collapse when they are empty; this method leaves
                // the software section's visibility unchanged.
                if (fwObservableList.Count == 0)
                {
                    layoutFirmwareUpdate.Visibility = Visibility.Collapsed;
                }
                else
                {
                    layoutFirmwareUpdate.Visibility = Visibility.Visible;
                }
                if (featObservableList.Count == 0)
                {
                    layoutFeatureUpdate.Visibility = Visibility.Collapsed;
                }
                else
                {
                    layoutFeatureUpdate.Visibility = Visibility.Visible;
                }

                // IsUpdateAvail reads the items just assigned above, so the reported state matches
                // the new lists.
                MainWindow.Instance.SetUpdateState(IsUpdateAvail());
            }));
        }

        /// <summary>
        /// Returns true at the first row with an update. Feature rows are only built when an update
        /// exists, so any feature row makes this true.
        /// </summary>
        private bool IsUpdateAvail()
        {
            foreach (UpdateInfo item in icSoftwareUpdate.Items)
            {
                if (item.IsUpdateAvailable)
                {
                    return true;
                }
            }
            foreach (UpdateInfo item in icFirmwareUpdate.Items)
            {
                if (item.IsUpdateAvailable)
                {
                    return true;
                }
            }
            foreach (UpdateInfo item in icFeatureUpdate.Items)
            {
                if (item.IsUpdateAvailable)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The flag is set as soon as a warning is due, so the popup is shown at most once per
        /// instance, even if later rows are flagged too.
        /// </summary>
        private void ShowSystemCompGuideIfNeeded(bool hasSystemNoticeWarning)
        {
            if (hasSystemNoticeWarning && !bShowedFWUSystemNoticePopup)
            {
                bShowedFWUSystemNoticePopup = true;
                MagPopup popup = new MagPopup(this, MagPopup.LayoutType.Type1)
                {
                    PopupTitle = ResourceManager.GetString("IDS_CALSALIX"),
                    PopupMessage = ResourceManager.GetString("IDS_CHECK_SYSTEM_COMPATIBILITY")
                };
                popup.ShowPopup();
            }
        }

        /// <summary>
        /// Each row's button routes here; the row's UpdateInfo comes from the button's DataContext.
        /// Every branch refuses to start while another update is in progress.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Closes an earlier result toast so it is not left showing while a new update runs.
            if (toast != null && !toast.IsClosed)
                toast.Close();

            if (e.OriginalSource is System.Windows.Controls.Button)
            {
                UpdateInfo updateInfo = (e.OriginalSource as System.Windows.Controls.Button).DataContext as UpdateInfo;
                if (updateInfo.UpdateType == STR_SOFTWARE_UPDATE)
                {
                    if (!isUpdateProcessing)
                    {
                        SetFeatureUsage(eFeatureUsage.SOFTWARE_UPDATE);
                        MagLogger.LOG_INF(TAG, "Magician Update is started.");
                        isUpdateProcessing = true;
                        // Announced under this page's FeatureID; BlockingOperationStartedNotice
                        // skips its own id, so this page's buttons stay enabled.
                        uimWrapper.NotifyBlockingOperationStarted(FeatureID, true, string.Format(STR_UPDATE_IN_PROGRESS, STR_SOFTWARE_UPDATE));
                        uimWrapper.MagicianUpdate();
                    }
                }
                else if (updateInfo.UpdateType == STR_FIRMWARE_UPDATE)
                {
                    if (!isUpdateProcessing)
                    {
                        SetFeatureUsage(eFeatureUsage.FIRMWARE_UPDATE);
                        // Set before the popups are shown, so the cancel branch below has to clear
                        // it again.
                        isUpdateProcessing = true;

                        // The compatibility guide is shown ahead of the shutdown confirmation, and
                        // at most once.
                        ShowSystemCompGuideIfNeeded(updateInfo.HasSystemNoticeWarning);

                        MagPopup popup = new MagPopup(this, MagPopup.LayoutType.Type0)
                        {
                            PopupTitle = STR_FIRMWARE_UPDATE,
                            PopupMessage = ResourceManager.GetString("IDS_FW_UPDATE_SHUTDOWN")
                        };
                        popup.ShowPopup();

                        // Only OK goes on; any other result just clears the flag, because no
                        // blocking operation was announced and none needs completing.
                        if (popup.Result == MagPopup.PopupResult.OK)
                        {
                            MagLogger.LOG_INF(TAG, "Firmware Update is started.");
                            uimWrapper.NotifyBlockingOperationStarted(FeatureID, true, string.Format(STR_UPDATE_IN_PROGRESS, STR_FIRMWARE_UPDATE));
                            // DiskIndex is the device's m_index from RequestInfo; the 0xff default
                            // stays only on rows that are not firmware rows.
                            uimWrapper.FirmwareUpdate(updateInfo.DiskIndex);
                        }
                        else
                        {
                            isUpdateProcessing = false;
                        }
                    }
                }
                else if (updateInfo.UpdateType == STR_FEATURE_UPDATE)
                {
                    if (!isUpdateProcessing)
                    {
                        SetFeatureUsage(eFeatureUsage.FEATURE_UPDATE);
                        MagLogger.LOG_INF(TAG, "Feature Update is started.");
                        // Stored because the completion event carries only the feature id.
                        updatedFeatName = updateInfo.UpdateTitle;
                        isUpdateProcessing = true;
                        uimWrapper.NotifyBlockingOperationStarted(FeatureID, true, string.Format(STR_UPDATE_IN_PROGRESS, STR_FEATURE_UPDATE));
                        uimWrapper.FeatureUpdate(updateInfo.FeatId);
                    }
                }
            }
        }

        /// <summary>
        /// Only SCommand notices are handled. The cache is cleared before the new list is copied
        /// in, so older notices are dropped even when the message carries none. Rows already on
        /// screen are not re-flagged until RequestInfo runs again.
        /// </summary>
        private void NoticeFromUIM(UIMPW.eUIMW_NOTICE msgType, string msgDetail)
        {
            if (msgType == UIMPW.eUIMW_NOTICE.UIMW_NOTICE_SCommand)
            {
                noticeSys.SYS_NOTICE.Clear();
                NotiMsg_SysNotice msgNotice;
                msgNotice = JsonConvert.DeserializeObject<NotiMsg_SysNotice>(msgDetail);
                // A missing SYS_NOTICE list is treated as empty, which sets HasSCNotice to false.
                if (msgNotice.SYS_NOTICE != null)
                {
                    foreach (var item in msgNotice.SYS_NOTICE)
                    {
                        noticeSys.SYS_NOTICE.Add(item);
                    }
                }

                if (noticeSys.SYS_NOTICE.Count == 0)
                {
                    MainWindow.Instance.HasSCNotice = false;
                }
                else
                {
                    MainWindow.Instance.HasSCNotice = true;
                }
            }
        }

        /// <summary>
        /// The blocking operation is ended first, whatever the outcome, and the flag is cleared
        /// last, so a failed update can be retried.
        /// </summary>
        public void MagicianUpdateCompleted(bool isSuccess)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, true, "", UIMPW.eBlockingCompletionType.eBlockingCompletionType_Normal);

                if (isSuccess)
                {
                    MagLogger.LOG_INF(TAG, "Magician update completed.");
                    // On success, PrepareExit(true) runs on a separate task after 500 ms, so this
                    // dispatcher call returns without waiting for it.
                    new System.Threading.Tasks.Task(() =>
                    {
                        System.Threading.Thread.Sleep(500);
                        uimWrapper.PrepareExit(true);
                    }).Start();
                }
                else
                {
                    MagLogger.LOG_INF(TAG, "Magician update failed.");
                    ShowToastMessage(MagRes.eToastType.Error, string.Format(ResourceManager.GetString("IDS_UPDATE_FAILED"), ResourceManager.GetString("IDS_MAGICIAN")));
                }

                isUpdateProcessing = false;
            }));
        }

        /// <summary>
        /// On success only, featId is passed to SetFeatureIdToReload. The log lines print this
        /// page's FeatureID, not featId.
        /// </summary>
        public void FeatureUpdateCompleted(bool isSuccess, uint featId)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                if (isSuccess)
                {
                    MainWindow.Instance.SetFeatureIdToReload(featId);
                    MagLogger.LOG_INF(TAG, "Feature update completed. " + this.FeatureID);

                    uimWrapper.NotifyBlockingOperationCompleted(FeatureID, true, "", UIMPW.eBlockingCompletionType.eBlockingCompletionType_Normal);

                    ShowToastMessage(MagRes.eToastType.Success, ResourceManager.GetString("IDS_UPDATE_FEATURE_COMPLETED"));
                }
                else
                {
                    MagLogger.LOG_INF(TAG, "Feature update failed. " + this.FeatureID);

                    uimWrapper.NotifyBlockingOperationCompleted(FeatureID, true, "", UIMPW.eBlockingCompletionType.eBlockingCompletionType_Normal);
                    // The failure toast names the feature by the title saved when its update was
                    // clicked.
                    ShowToastMessage(MagRes.eToastType.Error, string.Format(ResourceManager.GetString("IDS_UPDATE_FAILED"), this.updatedFeatName));
                }

                isUpdateProcessing = false;
            }));
        }

        /// <summary>
        /// A success code shows a timed popup; any other code looks up its failure text in
        /// firmwareUpdateMessages.
        /// </summary>
        public void FirmwareUpdateCompleted(UIMPW.eFWU_Err result)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, true, "", UIMPW.eBlockingCompletionType.eBlockingCompletionType_Normal);
                if (result == UIMPW.eFWU_Err.eFWU_SUCCESS)
                {
                    MagLogger.LOG_INF(TAG, "Firmware update completed.");
                    MagPopupTimer timerPopup = new MagPopupTimer(this, MagPopupTimer.eType.InformationUIMPushType2);
                    timerPopup.ShowPopup(20, ResourceManager.GetString("IDS_FW_UPDATE_COMPLETE"));
                }
                else
                {
                    MagLogger.LOG_INF(TAG, "Firmware update failed.");
                    string failMsg;
                    firmwareUpdateMessages.TryGetValue(result, out failMsg);
                    ShowToastMessage(MagRes.eToastType.Error, failMsg);
                }
                isUpdateProcessing = false;
            }));
        }

        /// <summary>
        /// The message is split on '\n'. One line shows a single-text toast; otherwise only the
        /// first two lines are shown, e.g. "A\nB\nC" shows "A" and "B".
        /// </summary>
        private void ShowToastMessage(eToastType layoutType, string msg)
        {
            // Replaces the stored toast so that a later click or HideView closes the newest one.
            toast = new MagToastPopup(this, layoutType);
            var contents = new List<string>(msg.Split('\n'));
            if (contents.Count == 1)
            {
                toast.ShowToast(-1, contents[0]);
            }
            else
            {
                toast.ShowToast(-1, contents[0], contents[1]);
            }
        }
        
        /// <summary>
        /// Sets IsUpdateEnabled on every row, then assigns new collections holding the same
        /// objects. UpdateInfo raises no property-change notifications, so rebinding is what makes
        /// the buttons pick up the new value.
        /// </summary>
        private void SetUpdateBtnStatus(bool isEnable)
        {
            var swObservableList = new ObservableCollection<UpdateInfo>();
            foreach (UpdateInfo item in icSoftwareUpdate.Items)
            {
                item.IsUpdateEnabled = isEnable;
                swObservableList.Add(item);
            }
            icSoftwareUpdate.ItemsSource = swObservableList;

            var fwObservableList = new ObservableCollection<UpdateInfo>();
            foreach (UpdateInfo item in icFirmwareUpdate.Items)
            {
                item.IsUpdateEnabled = isEnable;
                fwObservableList.Add(item);
            }
            icFirmwareUpdate.ItemsSource = fwObservableList;

            var featObservableList = new ObservableCollection<UpdateInfo>();
            foreach (UpdateInfo item in icFeatureUpdate.Items)
            {
                item.IsUpdateEnabled = isEnable;
                featObservableList.Add(item);
            }
            icFeatureUpdate.ItemsSource = featObservableList;
        }

        /// <summary>
        /// Marks every previewed key as handled, so key input does not reach this page's controls.
        /// </summary>
        private void MagUserControlBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A blocking operation from any other feature disables every update button; the page's own
        /// operations are skipped by the id check.
        /// </summary>
        public void BlockingOperationStartedNotice(uint featId)
        {
            if (featId != this.FeatureID)
            {
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
                {
                    SetUpdateBtnStatus(false);
                }));
            }
        }

        /// <summary>
        /// When another feature's blocking operation ends, every button is enabled again, whatever
        /// its state before.
        /// </summary>
        public void BlockingOperationCompletedNotice(uint featId)
        {
            if (featId != this.FeatureID)
            {
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
                {
                    SetUpdateBtnStatus(true);
                }));
            }
        }

        public void DriveSelectedNotice(int arrangedIndex)
        {
            // do nothing
        }

        public void DriveListScanNotice(UIMPW.UIMPW_DeviceAndFeatInfo drivelist)
        {
            // do nothing
        }

        /// <summary>
        /// Only in dummy mode are the lists rebuilt here; with real data this method does not
        /// refresh them.
        /// </summary>
        public void ShowView(bool alreadyFullScanned)
        {
            ShowViewAnim(layout);
            if (ResourceManager.UseDummy())
            {
                RequestInfo();
            }
        }

        /// <summary>
        /// Closes an open toast so it does not stay on screen after the page is hidden.
        /// </summary>
        public void HideView()
        {
            HideViewAnim(layout);
            if (toast != null && !toast.IsClosed)
                toast.Close();
        }

        public void BlockingOperationToastClosed()
        {

        }
    }

    /// <summary>
    /// One bound row. Rows start enabled, with no update and no warning. FeatId and DiskIndex
    /// default to 0xff until RequestInfo fills in the one that applies to the row's kind.
    /// </summary>
    public class UpdateInfo
    {
        public UpdateInfo()
        {
            UpdateNoteList = new List<string>();
            IsUpdateAvailable = false;
            IsUpdateEnabled = true;
            HasSystemNoticeWarning = false;
            FeatId = 0xff;
            DiskIndex = 0xff;
        }

        /// <summary>
        /// BtnUpdateContent and BtnUpdateTag both return the same localized button text.
        /// </summary>
        public string BtnUpdateContent
        {
            get { return ResourceManager.GetString("IDS_UPDATE_BTN_TXT"); }
        }

        public string BtnUpdateTag
        {
            get { return ResourceManager.GetString("IDS_UPDATE_BTN_TXT"); }
        }

        /// <summary>
        /// Holds one of the three section labels, which btnUpdate_Click and RequestDone use as the
        /// routing key.
        /// </summary>
        public string UpdateType { get; set; }
        public string UpdateTitle { get; set; }
        public string CurrentVersion { get; set; }
        public string UpdateVersion { get; set; }
        public string UpdateNoteTitle { get; set; }
        public string SerialNumber { get; set; }
        public List<string> UpdateNoteList { get; set; }
        /// <summary>
        /// IsUpdateAvailable drives IsUpdateAvail; IsUpdateEnabled is switched by
        /// SetUpdateBtnStatus while another feature is blocking.
        /// </summary>
        public bool IsUpdateAvailable { get; set; }
        public bool IsUpdateEnabled { get; set; }
        public bool HasSystemNoticeWarning { get; set; }

        public uint FeatId { get; set; }
        public uint DiskIndex { get; set; }
    }
}
