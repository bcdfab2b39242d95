using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MagRes
{
    /// <summary>
    /// A borderless popup that belongs to the window of the element it is opened from. It raises
    /// NeedToShowDimEventHandler with true when it opens and with false when it closes, so that
    /// the main window dims itself meanwhile.
    /// </summary>
    public class MagPopupWindowBase : Window
    {
        public delegate void NeedToShowDimEvent(bool show);
        public static event NeedToShowDimEvent NeedToShowDimEventHandler;

        private volatile bool isClosed;
        private bool isDimShown;

        /// <summary>
        /// The text and the buttons of the popup, top to bottom.
        /// </summary>
        protected StackPanel Body { get; } = new StackPanel { Margin = new Thickness(24), MinWidth = 320, MaxWidth = 480 };

        public MagPopupWindowBase(FrameworkElement owner)
        {
            Owner = owner as Window ?? GetWindow(owner);
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            Content = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = Body };

            Loaded += (sender, e) =>
            {
                isDimShown = true;
                RaiseNeedToShowDim(true);
            };
            Closed += (sender, e) =>
            {
                isClosed = true;
                if (isDimShown)
                    RaiseNeedToShowDim(false);
            };
        }

        public bool IsClosed
        {
            get { return isClosed; }
        }

        /// <summary>
        /// Raises this class's dim event; a derived class that declares its own raises that one.
        /// </summary>
        protected virtual void RaiseNeedToShowDim(bool show)
        {
            NeedToShowDimEventHandler?.Invoke(show);
        }

        protected void AddText(string text, bool isTitle = false)
        {
            var textBlock = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) };
            if (isTitle)
            {
                textBlock.FontSize = 16;
                textBlock.FontWeight = FontWeights.Bold;
            }
            Body.Children.Add(textBlock);
        }

        /// <summary>
        /// Adds a row of buttons, each closing the popup after its own action.
        /// </summary>
        protected void AddButtons(params (string text, Action onClick)[] buttons)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var button in buttons)
            {
                var onClick = button.onClick;
                var btn = new Button { Content = button.text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
                btn.Click += (sender, e) =>
                {
                    onClick?.Invoke();
                    Close();
                };
                row.Children.Add(btn);
            }
            Body.Children.Add(row);
        }

        /// <summary>
        /// Closes the popup unless it is closed already; any thread may call it.
        /// </summary>
        public void ClosePopup()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                if (!IsClosed)
                    Close();
            }));
        }

        /// <summary>
        /// Closes the popup after the given seconds unless it is closed before.
        /// </summary>
        protected void CloseAfter(int seconds)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                ClosePopup();
            };
            timer.Start();
        }
    }
}
