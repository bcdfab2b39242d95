/*
 * Builds four sample update entries and delivers them to subscribers of
 * UpdateRequestDoneCallbackEvent on a thread-pool thread. GetUpdateInfo starts the task, and
 * CreateSampleItems builds a new list on each call, so calls share no list. Handlers must be
 * attached before the task runs, because the event is read at that moment.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MagRes;

namespace CalsaLix
{
    /// <summary>
    /// Sample update items for the Update page, used when App.config sets UseDummy.
    /// </summary>
    public class DummyMock
    {
        public delegate void UpdateRequestDoneCallback(List<UpdateInfo> infoList);
        public event UpdateRequestDoneCallback UpdateRequestDoneCallbackEvent;

        /// <summary>
        /// Raises UpdateRequestDoneCallbackEvent from a worker thread, as the service would.
        /// </summary>
        public void GetUpdateInfo()
        {
            // The null-conditional call skips the argument too, so the list is not built when no
            // handler is attached. Handlers run off the UI thread and must go through a Dispatcher
            // to touch WPF controls.
            Task.Run(() => UpdateRequestDoneCallbackEvent?.Invoke(CreateSampleItems()));
        }

        private static List<UpdateInfo> CreateSampleItems()
        {
            // GetString gives null for a missing id, and C# concatenation treats null as empty.
            // For example, without IDS_UPDATE_CURRENT_VER the software entry's CurrentVersion is
            // just "8.0.0".
            string currentVersion = ResourceManager.GetString("IDS_UPDATE_CURRENT_VER");
            string newVersion = ResourceManager.GetString("IDS_UPDATE_NEW_VER");
            string updateNote = ResourceManager.GetString("IDS_UPDATE_NOTE");

            var software = new UpdateInfo
            {
                UpdateType = ResourceManager.GetString("IDS_UPDATE_SW"),
                UpdateTitle = ResourceManager.GetString("IDS_CALSALIX"),
                IsUpdateAvailable = true,
                CurrentVersion = currentVersion + "8.0.0",
                UpdateVersion = newVersion + "8.1.0",
                UpdateNoteTitle = updateNote
            };
            software.UpdateNoteList.Add("Adds support for newer drives.");

            // SerialNumber and DiskIndex tie this entry to a drive, which the software and feature
            // entries lack.
            var firmware = new UpdateInfo
            {
                UpdateType = ResourceManager.GetString("IDS_UPDATE_FW"),
                UpdateTitle = "Quavilor QX870 1TB",
                SerialNumber = "S5QX870A01234",
                DiskIndex = 0,
                IsUpdateAvailable = true,
                CurrentVersion = currentVersion + "1B6Q",
                UpdateVersion = newVersion + "2B6Q",
                UpdateNoteTitle = updateNote
            };
            firmware.UpdateNoteList.Add("Improves write speed after long idle periods.");

            // An entry with nothing to install: IsUpdateAvailable and UpdateVersion keep their
            // defaults. The latest-version label replaces the current/new pair.
            var latestFirmware = new UpdateInfo
            {
                UpdateType = ResourceManager.GetString("IDS_UPDATE_FW"),
                UpdateTitle = "Quavilor QX980 PRO 2TB",
                SerialNumber = "S6QX980B05678",
                DiskIndex = 1,
                CurrentVersion = ResourceManager.GetString("IDS_UPDATE_LATEST_VER") + "5B2Q",
                UpdateNoteTitle = ResourceManager.GetString("IDS_UPDATE_FW_LATEST")
            };

            // This entry names its module by FeatId instead of by a disk index.
            var feature = new UpdateInfo
            {
                UpdateType = ResourceManager.GetString("IDS_UPDATE_FEAT"),
                UpdateTitle = "DiagnosticScan",
                FeatId = 6,
                IsUpdateAvailable = true,
                CurrentVersion = currentVersion + "1.0.0",
                UpdateVersion = newVersion + "1.1.0",
                UpdateNoteTitle = updateNote
            };
            feature.UpdateNoteList.Add("Scans faster.");

            return new List<UpdateInfo> { software, firmware, latestFirmware, feature };
        }
    }
}
