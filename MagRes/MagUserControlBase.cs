using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MagRes
{
    /// <summary>
    /// What the user has done with the program, reported to the drive service as one set of flags.
    /// </summary>
    [Flags]
    public enum eFeatureUsage
    {
        MEDIA_SCAN = 1,
        SOFTWARE_UPDATE = 2,
        FIRMWARE_UPDATE = 4,
        FEATURE_UPDATE = 8
    }

    /// <summary>
    /// Base of every page: the Update page and the feature modules. The static events reach the
    /// main window, whichever page raises them.
    /// </summary>
    public class MagUserControlBase : UserControl
    {
        public delegate void DriveSelectedEvent(int arrangedIndex);
        public static event DriveSelectedEvent DriveSelectedEventHandler;

        public delegate void ShowDriveDetailEvent();
        public static event ShowDriveDetailEvent ShowDriveDetailEventHandler;

        public delegate void ShowUpdateEvent();
        public static event ShowUpdateEvent ShowUpdateEventHandler;

        public delegate void SetFeatureUsageEvent();
        public static event SetFeatureUsageEvent SetFeatureUsageEventHandler;

        public delegate void ShowHelpUpdateIndicatorEvent(bool isUpdatable);
        public static event ShowHelpUpdateIndicatorEvent ShowHelpUpdateIndicatorEventHandler;

        private static readonly Duration ANIM_DURATION = new Duration(TimeSpan.FromMilliseconds(200));

        /// <summary>
        /// A plain property, not a dependency property, so worker threads may read it.
        /// </summary>
        public uint FeatureID { get; set; }

        public static uint SelectedFeatureID { get; set; }

        public static int FeatureUsage { get; set; }

        /// <summary>
        /// The page's type name, used as the log tag.
        /// </summary>
        protected string TAG
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Adds the flag to FeatureUsage and tells the main window, which stores the new value.
        /// </summary>
        public static void SetFeatureUsage(eFeatureUsage usage)
        {
            FeatureUsage |= (int)usage;
            SetFeatureUsageEventHandler?.Invoke();
        }

        protected void RaiseDriveSelected(int arrangedIndex)
        {
            DriveSelectedEventHandler?.Invoke(arrangedIndex);
        }

        protected void RaiseShowDriveDetail()
        {
            ShowDriveDetailEventHandler?.Invoke();
        }

        protected void RaiseShowUpdate()
        {
            ShowUpdateEventHandler?.Invoke();
        }

        protected void RaiseShowHelpUpdateIndicator(bool isUpdatable)
        {
            ShowHelpUpdateIndicatorEventHandler?.Invoke(isUpdatable);
        }

        /// <summary>
        /// Fades the element in.
        /// </summary>
        public void ShowViewAnim(FrameworkElement element)
        {
            element.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, ANIM_DURATION));
        }

        /// <summary>
        /// Fades the element out.
        /// </summary>
        public void HideViewAnim(FrameworkElement element)
        {
            element.BeginAnimation(OpacityProperty, new DoubleAnimation(0, ANIM_DURATION));
        }
    }
}
