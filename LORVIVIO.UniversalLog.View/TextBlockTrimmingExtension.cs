using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.UniversalLog.View
{
    /// <summary>
    /// Attached property that reports whether a log message text block's text is trimmed.
    /// </summary>
    public class TextBlockTrimmingExtension
    {
        #region Fields
        /// <summary>
        /// Using a DependencyProperty as the backing store for IsTextTrimmed.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty IsTextTrimmedProperty =
            DependencyProperty.RegisterAttached("IsTextTrimmed",
            typeof(bool), typeof(TextBlockTrimmingExtension), new PropertyMetadata(false));
        #endregion

        #region Constructors
        /// <summary>
        /// A static constructor runs before the first use of the class. The size handler is
        /// therefore active only once the attached property has been touched, and from then on for
        /// every LogMessageTextBlock.
        /// </summary>
        static TextBlockTrimmingExtension()
        {
            // Passing true lets the handler run even when SizeChanged was already marked handled.
            EventManager.RegisterClassHandler(
                                    typeof(LogMessageTextBlock),
                                    FrameworkElement.SizeChangedEvent,
                                    new SizeChangedEventHandler(OnTextBlockSizeChanged), true);
        }
        #endregion

        #region Methods
        [AttachedPropertyBrowsableForType(typeof(LogMessageTextBlock))]
        public static bool GetIsTextTrimmed(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(IsTextTrimmedProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(LogMessageTextBlock))]
        public static void SetIsTextTrimmed(FrameworkElement frameworkElement, bool value)
        {
            frameworkElement.SetValue(IsTextTrimmedProperty, value);
        }

        public static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            LogMessageTextBlock textBlock = sender as LogMessageTextBlock;
            if (textBlock == null)
            {
                return;
            }

            // Without trimming, the text can never be cut off.
            if (textBlock.TextTrimming == TextTrimming.None)
            {
                SetIsTextTrimmed(textBlock, false);
                return;
            }

            var isTextTrimmed = CalculateIsTextTrimmed(textBlock);
            SetIsTextTrimmed(textBlock, isTextTrimmed);
        }

        private static bool CalculateIsTextTrimmed(LogMessageTextBlock textBlock)
        {
            // Before arrange completes, ActualWidth and ActualHeight can be stale, so the previous
            // value is kept.
            if (!textBlock.IsArrangeValid)
            {
                return GetIsTextTrimmed(textBlock);
            }

            // Only the plain Text is measured; the highlight and link inlines are not.
            if (textBlock.Text == null)
            {
                return false;
            }

            // Create typeface from textblock. We'll need this in the formatted text object as well
            // as when we measure it
            var typeface = new Typeface(
                textBlock.FontFamily,
                textBlock.FontStyle,
                textBlock.FontWeight,
                textBlock.FontStretch);

            // Create formatted text from our textblock. This object actually holds different information
            // than the textblock itself (i.e. different defaults).
            var formattedText = new FormattedText(
                    textBlock.Text,
                    System.Threading.Thread.CurrentThread.CurrentCulture,
                    textBlock.FlowDirection,
                    typeface,
                    textBlock.FontSize,
                    textBlock.Foreground,
                    new NumberSubstitution(),
                    // The following parameter doesn't seem to exist in Silverlight's FormattedText
                    (TextFormattingMode)textBlock.GetValue(TextOptions.TextFormattingModeProperty))
            {
                // Defaults to infinity, meaning we'll get very wide text.. and we want to wrap it
                MaxTextWidth = textBlock.ActualWidth
            };

            // If the formatted text is taller than the actual textblock, it's being trimmed
            var isTextTrimmed = formattedText.Height > textBlock.ActualHeight;
            // With MaxTextWidth set, text that is too wide wraps into extra lines. For example, a
            // box one line high (about 16) whose text wraps to two lines measures about 32, so it
            // counts as trimmed.
            return isTextTrimmed;
        }
        #endregion
    } // LORVIVIO.UniversalLog.View.TextBlockTrimmingExtension {Class}
} // LORVIVIO.UniversalLog.View {Namespace}
