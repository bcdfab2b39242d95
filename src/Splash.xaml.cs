/*
 * Shows an animated splash window as a single lazily created instance. Construction localizes its
 * text, loads a numbered sequence of PNG frames and starts a timer that cycles them into the image
 * control. End stops the cycling and plays the closing storyboard from the layout's resources, and
 * the completion handler then closes the window. If the storyboard cannot be started, the window
 * closes at once.
 */
namespace CalsaLix
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Windows.Media.Imaging;
    using MagRes;

    /// <summary>
    /// Splash.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Splash : Window
    {
        #region Members

        /// <summary>
        /// Lazy defers construction until Instance is first read, and in its default mode only one
        /// thread ever runs the factory, so one splash window exists.
        /// </summary>
        private static readonly Lazy<Splash> instanceHolder = new Lazy<Splash>(() => new Splash());
        public static Splash Instance { get { return instanceHolder.Value; } }

        private List<BitmapImage> imgList = new List<BitmapImage>();
        /// <summary> 프로그레스바 타이머 </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Starts at -1 so the first tick advances to frame 0.
        /// </summary>
        private int imageIndex = -1;
        #endregion

        #region Initializing
        /// <summary>
        /// Constructor
        /// </summary>
        private Splash()
        {
            this.InitializeComponent();

            InitializeStrings();

            // Tries frames seq_0 through seq_239. A frame that throws is skipped, so the list can
            // hold fewer than 240 entries, with later frames shifting down past the gap.
            for (int i = 0; i < 240; i++)
            {
                try
                {
                    imgList.Add(new BitmapImage(new Uri("/Images/seq_" + i + ".png", UriKind.Relative)));
                }
                catch
                {
                }
            }

            // DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
            // frame changes can touch the image control directly.
            timer.Interval = TimeSpan.FromMilliseconds(10);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        /// <summary>
        /// Timer_Tick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Keeps the modulo below from dividing by zero when no frame loaded.
            if (imgList.Count == 0)
                return;

            // Wraps to the start: with 240 frames, index 239 becomes (239 + 1) % 240 = 0.
            imageIndex = (imageIndex + 1) % imgList.Count;
            img.Source = imgList[imageIndex];
        }

        /// <summary>
        /// End
        /// </summary>
        public void End()
        {
            // Invoke blocks the caller until the UI thread has run this at Render priority, so End
            // works from a worker thread.
            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
            {
                try
                {
                    timer.Stop();
                    Storyboard sb = layout.Resources["sbClose"] as Storyboard;
                    this.BeginStoryboard(sb);
                }
                catch
                {
                    // If stopping the timer or starting the storyboard throws, the window closes
                    // immediately instead of waiting for an animation that never runs.
                    this.Close();
                }
            }));
        }

        /// <summary>
        /// Initialize Language
        /// </summary>
        private void InitializeStrings()
        {
            eLocale locale = LocaleManager.GetLocale();

            txtScanDesc.Text = ResourceManager.GetString("IDS_DISK_SCAN_MSG").Replace('\n', ' ');

            if (locale == eLocale.Arabic)
            {
                txtScanDesc.LetterSpacing = -50;
            }

            if (locale == eLocale.Spanish || locale == eLocale.Portuguese)
            {
                string copyrightBrand = ResourceManager.GetString("IDS_COPYRIGHT_QUAVILOR_PART");

                try
                {
                    txtCopyright1.Text = copyrightBrand.Substring(0, copyrightBrand.IndexOf("Todos")).Trim();
                    txtCopyright2.Text = copyrightBrand.Substring(copyrightBrand.IndexOf("Todos"));
                }
                catch
                {
                    txtCopyright1.Text = copyrightBrand;
                }

                layoutCopyright1Line.Visibility = Visibility.Collapsed;
                layoutCopyright2Line.Visibility = Visibility.Visible;
            }
            else
            {
                txtCopyright.Text = ResourceManager.GetString("IDS_COPYRIGHT_QUAVILOR_PART");

                layoutCopyright1Line.Visibility = Visibility.Visible;
                layoutCopyright2Line.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// PreviewKeyDown 이벤트 처리기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marks every key as handled in the preview phase, so no key press reaches the
            // splash's controls.
            e.Handled = true;
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.Close();
            }));
        }
        #endregion
    }
}
