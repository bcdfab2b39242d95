using System.Windows;

namespace MagRes
{
    /// <summary>
    /// A modal message with OK that closes itself after a given time.
    /// </summary>
    public class MagPopupTimer : MagPopupBase
    {
        public enum eType
        {
            InformationUIMPushType2
        }

        public MagPopupTimer(FrameworkElement owner, eType type) : base(owner)
        {
        }

        public void ShowPopup(int seconds, string message)
        {
            AddText(message);
            AddButtons(("OK", null));
            CloseAfter(seconds);
            ShowDialog();
        }
    }
}
