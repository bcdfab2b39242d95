using System.Windows;

namespace MagRes
{
    /// <summary>
    /// A message shown while a blocking operation runs. It is not modal, and any thread may
    /// close it.
    /// </summary>
    public class MagPopupLoading : MagPopupWindowBase
    {
        public MagPopupLoading(FrameworkElement owner) : base(owner)
        {
        }

        public void ShowPopup(string message)
        {
            AddText(message);
            Show();
        }
    }
}
