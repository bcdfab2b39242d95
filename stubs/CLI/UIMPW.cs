// Stand-in for CLI.UIMPW, the wrapper of the drive manager service that drives the SSDs and asks
// the update server. Neither the service nor the drives can be had here: this stand-in keeps the
// drives, the features, the system notice and the feature usage in UIMPW.json beside the program,
// and applies updates to that file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CLI
{
    public class UIMPW
    {
        /// <summary>
        /// Ids below eBUILT_IN_FEAT_HOME are not pages. The pages run from HOME (3) to HELP (13)
        /// in the order of CalsaLix.ModuleName.
        /// </summary>
        public enum eBUILT_IN_FEAT_ID : uint
        {
            eBUILT_IN_FEAT_DISKSCAN = 0,
            eBUILT_IN_FEAT_HOME = 3,
            eBUILT_IN_FEAT_NONE = 0xFF
        }

        public enum eBlockingCompletionType
        {
            eBlockingCompletionType_Normal,
            eSuccess,
            eError
        }

        public enum eFWU_Err
        {
            eFWU_SUCCESS,
            eFWU_FAIL,
            eFWU_FATAL,
            eFWU_CANT_SCAN_ERR,
            eFWU_CANT_UPDATE_ERR,
            eFWU_UNKNOWN_ERR,
            eFWU_INVALID_STATE,
            eFWU_NEED_TO_UPDATE_SFF,
            eFWU_ERR_UPDATE_CLASS0_D91
        }

        public enum eUIMW_NOTICE
        {
            UIMW_NOTICE_SCommand
        }

        public enum eUIMW_BALLOON_ALARM_TYPE
        {
            /// <summary>New firmware for a drive.</summary>
            eUIMW_BAS_MANUAL_UPDATE,
            /// <summary>A new version of the program.</summary>
            eUIMW_BAS_SW_UPDATE
        }

        public struct UIMPW_DeviceAndFeatInfo
        {
            public List<UIMPW_DeviceInfo> m_deviceList;
            public List<UIMPW_FeatInfoAndSupportedDevices> m_featInfoList;
        }

        public struct UIMPW_DeviceInfo
        {
            public uint m_index;
            public bool m_isFeatSupported;
            public bool m_isQuavilorGenuine;
            public string m_mn;
            public string m_sn;
            public string m_fr;
            public string m_newFwName;
            public string m_newFwURL;
            public string m_fwNotice;
        }

        public struct UIMPW_FeatInfoAndSupportedDevices
        {
            public UIMPW_FeatInfo m_feat;
            public List<uint> m_supportedDevices;
        }

        public struct UIMPW_FeatInfo
        {
            public uint m_id;
            public string m_name;
            public string m_loVersion;
            public string m_seVersion;
            public string m_notice;
            public bool m_updateAvail;
            public bool m_isBLOnly;
        }

        public delegate void NotiBlockStartCallback(eBUILT_IN_FEAT_ID featID, bool loadingPopup, string blockMessage);
        public delegate void NotiBlockCompCallback(eBUILT_IN_FEAT_ID featID, bool loadingPopup, string resultMessage, eBlockingCompletionType type);
        public delegate void UpdateBalloonAlarm(eUIMW_BALLOON_ALARM_TYPE type);
        public delegate bool PrepareExitCallback();
        public delegate void GetFeatureUsageCompleted(int featureUsage);
        public delegate void NoticeMessageCallback(eUIMW_NOTICE msgType, string msgDetail);
        public delegate void MagicianUpdateCompleted(bool isSuccess);
        public delegate void FeatureUpdateCompleted(bool isSuccess, uint featId);
        public delegate void FirmwareUpdateCompleted(eFWU_Err result);

        public event NotiBlockStartCallback UIM_NotiBlockStartCallbackEvent;
        public event NotiBlockCompCallback UIM_NotiBlockCompCallbackEvent;
        public event UpdateBalloonAlarm UpdateBalloonAlarmEvent;
        public event PrepareExitCallback PrepareExitEvent;
        public event GetFeatureUsageCompleted GetFeatureUsageCompletedEvent;
        public event NoticeMessageCallback UIM_NoticeMessageCallbackEvent;
        public event MagicianUpdateCompleted MagicianUpdateCompletedEvent;
        public event FeatureUpdateCompleted FeatureUpdateCompletedEvent;
        public event FirmwareUpdateCompleted FirmwareUpdateCompletedEvent;

        private const string INSTALLER = "INSTALLER";

        /// <summary>
        /// The content of UIMPW.json.
        /// </summary>
        private class ServiceData
        {
            public List<UIMPW_DeviceInfo> m_deviceList = new List<UIMPW_DeviceInfo>();
            public List<UIMPW_FeatInfoAndSupportedDevices> m_featInfoList = new List<UIMPW_FeatInfoAndSupportedDevices>();
            public JObject m_sysNotice = new JObject();
            public int m_featureUsage;
        }

        private readonly string dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UIMPW.json");
        private readonly object dataLock = new object();
        private ServiceData data;
        private string appCrashString;

        public static UIMPW Instance { get; } = new UIMPW();

        private UIMPW()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Trace.WriteLine("UIMPW: " + appCrashString + " " + e.ExceptionObject);
        }

        public void SetAppCrashString(string crashString)
        {
            appCrashString = crashString;
        }

        /// <summary>
        /// Fills info's lists in place with the drives and features. The first call scans; after
        /// it, the service tells of the updates it found and of the stored feature usage.
        /// </summary>
        public void GetDeviceAndFeatPolicyFromUIMgr(UIMPW_DeviceAndFeatInfo info)
        {
            bool isFirstScan = data == null;
            if (isFirstScan)
                Scan();

            lock (dataLock)
            {
                info.m_deviceList.Clear();
                info.m_deviceList.AddRange(data.m_deviceList);
                info.m_featInfoList.Clear();
                info.m_featInfoList.AddRange(data.m_featInfoList);
            }

            if (isFirstScan)
            {
                if (data.m_deviceList.Exists(d => d.m_isQuavilorGenuine && !string.IsNullOrEmpty(d.m_newFwURL)))
                    UpdateBalloonAlarmEvent?.Invoke(eUIMW_BALLOON_ALARM_TYPE.eUIMW_BAS_MANUAL_UPDATE);
                if (data.m_featInfoList.Exists(f => f.m_feat.m_name == INSTALLER && f.m_feat.m_updateAvail))
                    UpdateBalloonAlarmEvent?.Invoke(eUIMW_BALLOON_ALARM_TYPE.eUIMW_BAS_SW_UPDATE);
                GetFeatureUsageCompletedEvent?.Invoke(data.m_featureUsage);
            }
        }

        /// <summary>
        /// Scans the drives again as a blocking operation.
        /// </summary>
        public void Refresh()
        {
            NotifyBlockingOperationStarted((uint)eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_DISKSCAN, true, "");
            Scan();
            NotifyBlockingOperationCompleted((uint)eBUILT_IN_FEAT_ID.eBUILT_IN_FEAT_DISKSCAN, true, "", eBlockingCompletionType.eBlockingCompletionType_Normal);
        }

        public void NotifyBlockingOperationStarted(uint featId, bool loadingPopup, string blockMessage)
        {
            UIM_NotiBlockStartCallbackEvent?.Invoke((eBUILT_IN_FEAT_ID)featId, loadingPopup, blockMessage);
        }

        public void NotifyBlockingOperationCompleted(uint featId, bool loadingPopup, string resultMessage, eBlockingCompletionType type)
        {
            UIM_NotiBlockCompCallbackEvent?.Invoke((eBUILT_IN_FEAT_ID)featId, loadingPopup, resultMessage, type);
        }

        /// <summary>
        /// Updates the program (the INSTALLER feature) on a worker thread.
        /// </summary>
        public void MagicianUpdate()
        {
            Task.Run(() => MagicianUpdateCompletedEvent?.Invoke(UpdateFeature(f => f.m_name == INSTALLER)));
        }

        public void FeatureUpdate(uint featId)
        {
            Task.Run(() => FeatureUpdateCompletedEvent?.Invoke(UpdateFeature(f => f.m_id == featId), featId));
        }

        public void FirmwareUpdate(uint diskIndex)
        {
            Task.Run(() => FirmwareUpdateCompletedEvent?.Invoke(UpdateFirmware(diskIndex)));
        }

        public void DispatchSysNotice()
        {
            string notice;
            lock (dataLock)
            {
                notice = data.m_sysNotice.ToString(Formatting.None);
            }
            UIM_NoticeMessageCallbackEvent?.Invoke(eUIMW_NOTICE.UIMW_NOTICE_SCommand, notice);
        }

        public void SetFeatureUsage(int featureUsage)
        {
            lock (dataLock)
            {
                data.m_featureUsage = featureUsage;
                Save();
            }
        }

        /// <summary>
        /// Asks the program whether it may exit; true when nobody listens.
        /// </summary>
        public bool PrepareExit(bool isUninstall)
        {
            return PrepareExitEvent == null || PrepareExitEvent();
        }

        public void SendUninstallToFIT()
        {
            Trace.WriteLine("UIMPW: no service to tell of the uninstall here.");
        }

        private void Scan()
        {
            lock (dataLock)
            {
                data = JsonConvert.DeserializeObject<ServiceData>(File.ReadAllText(dataPath));
            }
            DispatchSysNotice();
        }

        private void Save()
        {
            File.WriteAllText(dataPath, JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        /// <summary>
        /// Installs the newer version of the first matching feature that has one.
        /// </summary>
        private bool UpdateFeature(Predicate<UIMPW_FeatInfo> match)
        {
            lock (dataLock)
            {
                int i = data.m_featInfoList.FindIndex(f => match(f.m_feat) && f.m_feat.m_updateAvail);
                if (i < 0)
                    return false;

                UIMPW_FeatInfoAndSupportedDevices feat = data.m_featInfoList[i];
                feat.m_feat.m_loVersion = feat.m_feat.m_seVersion;
                feat.m_feat.m_updateAvail = false;
                data.m_featInfoList[i] = feat;
                Save();
                return true;
            }
        }

        private eFWU_Err UpdateFirmware(uint diskIndex)
        {
            lock (dataLock)
            {
                int i = data.m_deviceList.FindIndex(d => d.m_index == diskIndex);
                if (i < 0)
                    return eFWU_Err.eFWU_CANT_SCAN_ERR;

                UIMPW_DeviceInfo device = data.m_deviceList[i];
                if (string.IsNullOrEmpty(device.m_newFwURL))
                    return eFWU_Err.eFWU_CANT_UPDATE_ERR;

                device.m_fr = device.m_newFwName;
                device.m_newFwName = null;
                device.m_newFwURL = null;
                device.m_fwNotice = null;
                data.m_deviceList[i] = device;
                Save();
                return eFWU_Err.eFWU_SUCCESS;
            }
        }
    }
}
