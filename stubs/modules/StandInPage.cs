// Stand-in for a feature module page of CalsaLix. The real feature modules are other parts of the
// product that can't be had here; each stand-in shows its title and the drives that support it,
// selects drives, and runs a short blocking operation through UIMPW.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CLI;
using MagRes;

namespace CalsaLix.Modules
{
    public abstract class StandInPage : MagUserControlBase, IMagCommon
    {
        private const int RUN_SECONDS = 3;

        private readonly UIMPW uimWrapper = UIMPW.Instance;
        private readonly string title;
        private readonly StackPanel layout = new StackPanel { Margin = new Thickness(24) };
        private readonly ListBox lstDrives = new ListBox { Margin = new Thickness(0, 12, 0, 12), MinHeight = 60 };
        private readonly Button btnRun = new Button { Content = "Run", HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 80 };
        private bool isSelectingFromNotice;

        protected StandInPage(uint featureId, string title)
        {
            FeatureID = featureId;
            this.title = title;
            layout.Children.Add(new TextBlock { Text = title, FontSize = 20 });
            layout.Children.Add(lstDrives);
            layout.Children.Add(btnRun);
            Content = layout;

            lstDrives.SelectionChanged += (sender, e) =>
            {
                var item = lstDrives.SelectedItem as ListBoxItem;
                if (item != null && !isSelectingFromNotice)
                    RaiseDriveSelected((int)item.Tag);
            };
            btnRun.Click += (sender, e) => Run();
        }

        /// <summary>
        /// Adds a button under the page's own ones.
        /// </summary>
        protected void AddButton(string text, Action onClick)
        {
            var button = new Button { Content = text, HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 80, Margin = new Thickness(0, 8, 0, 0) };
            button.Click += (sender, e) => onClick();
            layout.Children.Add(button);
        }

        /// <summary>
        /// Called with every drive list, before the page shows it.
        /// </summary>
        protected virtual void OnDriveListScan(UIMPW.UIMPW_DeviceAndFeatInfo drivelist)
        {
        }

        private void Run()
        {
            var drive = lstDrives.SelectedItem as ListBoxItem;
            string message = title + " finished" + (drive != null ? " on " + drive.Content : "") + ".";
            uimWrapper.NotifyBlockingOperationStarted(FeatureID, false, title + " is running.");
            Task.Delay(TimeSpan.FromSeconds(RUN_SECONDS)).ContinueWith(t =>
                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, false, message, UIMPW.eBlockingCompletionType.eSuccess));
        }

        public void RegisterCallback()
        {
        }

        public void BlockingOperationStartedNotice(uint featId)
        {
            Dispatcher.Invoke(() => btnRun.IsEnabled = false);
        }

        public void BlockingOperationCompletedNotice(uint featId)
        {
            Dispatcher.Invoke(() => btnRun.IsEnabled = true);
        }

        public void DriveSelectedNotice(int arrangedIndex)
        {
            Dispatcher.Invoke(() =>
            {
                isSelectingFromNotice = true;
                foreach (ListBoxItem item in lstDrives.Items)
                {
                    if ((int)item.Tag == arrangedIndex)
                        lstDrives.SelectedItem = item;
                }
                isSelectingFromNotice = false;
            });
        }

        /// <summary>
        /// The flags of the drives are the main window's, valid for this page only during this
        /// call, so they are read before anything else.
        /// </summary>
        public void DriveListScanNotice(UIMPW.UIMPW_DeviceAndFeatInfo drivelist)
        {
            var supported = new List<KeyValuePair<int, string>>();
            for (int i = 0; i < drivelist.m_deviceList.Count; i++)
            {
                UIMPW.UIMPW_DeviceInfo device = drivelist.m_deviceList[i];
                if (device.m_isFeatSupported)
                    supported.Add(new KeyValuePair<int, string>(i, device.m_mn + " (" + device.m_sn + ")"));
            }
            OnDriveListScan(drivelist);

            Dispatcher.Invoke(() =>
            {
                isSelectingFromNotice = true;
                lstDrives.Items.Clear();
                foreach (var drive in supported)
                    lstDrives.Items.Add(new ListBoxItem { Content = drive.Value, Tag = drive.Key });
                isSelectingFromNotice = false;
            });
        }

        public void ShowView(bool alreadyFullScanned)
        {
            ShowViewAnim(layout);
        }

        public void HideView()
        {
            HideViewAnim(layout);
        }

        public void BlockingOperationToastClosed()
        {
        }
    }
}
