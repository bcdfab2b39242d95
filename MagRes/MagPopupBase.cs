namespace MagRes
{
    /// <summary>
    /// Base of the modal popups. It has a dim event of its own, apart from MagPopupWindowBase's.
    /// </summary>
    public class MagPopupBase : MagPopupWindowBase
    {
        public static new event NeedToShowDimEvent NeedToShowDimEventHandler;

        public MagPopupBase(System.Windows.FrameworkElement owner) : base(owner)
        {
        }

        protected override void RaiseNeedToShowDim(bool show)
        {
            NeedToShowDimEventHandler?.Invoke(show);
        }
    }
}
