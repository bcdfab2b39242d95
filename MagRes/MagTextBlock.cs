using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MagRes
{
    /// <summary>
    /// A TextBlock whose text can be set tighter or looser for languages that run long.
    /// </summary>
    public class MagTextBlock : TextBlock
    {
        public static readonly DependencyProperty LetterSpacingProperty = DependencyProperty.Register(
            "LetterSpacing", typeof(int), typeof(MagTextBlock), new PropertyMetadata(0, OnLetterSpacingChanged));

        /// <summary>
        /// In thousandths of an em: -50 narrows the text by 5 %.
        /// </summary>
        public int LetterSpacing
        {
            get { return (int)GetValue(LetterSpacingProperty); }
            set { SetValue(LetterSpacingProperty, value); }
        }

        private static void OnLetterSpacingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MagTextBlock)d).LayoutTransform = new ScaleTransform(1 + (int)e.NewValue / 1000.0, 1);
        }
    }
}
