using System.Windows;

namespace MagRes
{
    /// <summary>
    /// A modal message with a title and one or two buttons.
    /// </summary>
    public class MagPopup : MagPopupBase
    {
        public enum LayoutType
        {
            /// <summary>OK and Cancel.</summary>
            Type0,
            /// <summary>OK.</summary>
            Type1,
            /// <summary>OK.</summary>
            OKONLY,
            /// <summary>Yes and No.</summary>
            LayoutTwoButton
        }

        public enum PopupResult
        {
            OK,
            Yes,
            /// <summary>Cancel, No, or the popup closed otherwise.</summary>
            Back_To_Previous
        }

        private readonly LayoutType layoutType;

        public MagPopup(FrameworkElement owner, LayoutType layoutType) : base(owner)
        {
            this.layoutType = layoutType;
        }

        public string PopupTitle { get; set; }
        public string PopupMessage { get; set; }
        public PopupResult Result { get; private set; } = PopupResult.Back_To_Previous;

        /// <summary>
        /// Shows the popup and returns when it closes, with Result set.
        /// </summary>
        public void ShowPopup()
        {
            AddText(PopupTitle, true);
            AddText(PopupMessage);
            switch (layoutType)
            {
                case LayoutType.Type0:
                    AddButtons(("OK", () => Result = PopupResult.OK), ("Cancel", null));
                    break;
                case LayoutType.LayoutTwoButton:
                    AddButtons(("Yes", () => Result = PopupResult.Yes), ("No", null));
                    break;
                default:
                    AddButtons(("OK", () => Result = PopupResult.OK));
                    break;
            }
            ShowDialog();
        }
    }
}
