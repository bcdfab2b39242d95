/*
 * Checks that DummyMock.GetUpdateInfo hands its update items to UpdateRequestDoneCallbackEvent on
 * a thread other than the caller's. It also checks that the items cover all three update sections
 * and that every item with an update available carries notes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MagRes;
using Xunit;

namespace CalsaLix.Tests
{
    public class DummyMockTests
    {
        [Fact]
        public void GetUpdateInfo_BringsItemsForEverySectionFromAWorkerThread()
        {
            List<UpdateInfo> items = null;
            int callbackThread = 0;
            // The handler sets this event, so the test waits up to five seconds for the callback
            // rather than expecting results when GetUpdateInfo returns.
            var done = new ManualResetEventSlim();
            var dummyMock = new DummyMock();
            dummyMock.UpdateRequestDoneCallbackEvent += infoList =>
            {
                items = infoList;
                callbackThread = Thread.CurrentThread.ManagedThreadId;
                done.Set();
            };

            dummyMock.GetUpdateInfo();

            Assert.True(done.Wait(5000));
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, callbackThread);
            // Update.RequestDone sorts the items into its sections by these strings.
            foreach (string section in new[] { "IDS_UPDATE_SW", "IDS_UPDATE_FW", "IDS_UPDATE_FEAT" })
                Assert.Contains(items, item => item.UpdateType == ResourceManager.GetString(section));
            Assert.Contains(items, item => item.IsUpdateAvailable);
            Assert.All(items.Where(item => item.IsUpdateAvailable), item => Assert.NotEmpty(item.UpdateNoteList));
        }
    }
}
