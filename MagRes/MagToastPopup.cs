using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MagRes
{
    public enum eToastType
    {
        Success,
        Warning,
        Error
    }

    /// <summary>
    /// A small message at the bottom of its window, not modal, with a close button. It does not
    /// dim the window.
    /// </summary>
    public class MagToastPopup : MagPopupWindowBase
    {
        public delegate void ToastCloseEvent();
        /// <summary>
        /// Raised only when the user presses the close button.
        /// </summary>
        public event ToastCloseEvent ToastCloseEventHandler;

        public MagToastPopup(FrameworkElement owner, eToastType type) : base(owner)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Body.Margin = new Thickness(16, 8, 16, 8);
            ((Border)Content).Background = type == eToastType.Success ? Brushes.Honeydew
                : type == eToastType.Warning ? Brushes.LightYellow : Brushes.MistyRose;
            Loaded += (sender, e) =>
            {
                if (Owner == null)
                    return;
                Left = Owner.Left + (Owner.ActualWidth - ActualWidth) / 2;
                Top = Owner.Top + Owner.ActualHeight - ActualHeight - 16;
            };
        }

        protected override void RaiseNeedToShowDim(bool show)
        {
        }

        /// <summary>
        /// Shows the message for the given seconds, or until closed when seconds is -1.
        /// </summary>
        public void ShowToast(int seconds, string message)
        {
            ShowToast(seconds, message, null);
        }

        public void ShowToast(int seconds, string message, string detail)
        {
            AddText(message, true);
            if (detail != null)
                AddText(detail);
            AddButtons(("Close", () => ToastCloseEventHandler?.Invoke()));

            if (seconds > 0)
                CloseAfter(seconds);
            Show();
        }
    }
}
