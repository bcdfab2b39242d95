using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalsaLix
{
    /// <summary>
    /// A notice at the bottom right of the work area, above other windows. It is not owned, since
    /// the main window may not have been shown yet; a click closes it and brings the main window up.
    /// </summary>
    public class MagPopupBalloon : Window
    {
        public MagPopupBalloon(MainWindow mainWindow, string message)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Content = new Border
            {
                Background = Brushes.White,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(16),
                Child = new TextBlock { Text = message, MaxWidth = 320, TextWrapping = TextWrapping.Wrap }
            };

            Loaded += (sender, e) =>
            {
                Left = SystemParameters.WorkArea.Right - ActualWidth - 16;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight - 16;
            };
            MouseLeftButtonUp += (sender, e) =>
            {
                Close();
                mainWindow.FromTray_ShowNow();
            };
        }
    }
}
