// Stand-in for the maker's editor controls (LORVIVIO.Editor.Controls, .Helpers): the base window and
// user control, the highlighting text block, and the visual tree helpers.
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls
{
    public class RsMainWindow : Window
    {
    }

    public class RsUserControl : UserControl
    {
        /// <summary>
        /// True when the control's layout is saved and restored.
        /// </summary>
        protected virtual bool MakeLayoutPersistent
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Shows Text in the template's PART_TextBlock; derived classes highlight HighlightExpression's matches.
    /// </summary>
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class RsHighlightTextBlock : Control
    {
        public static readonly DependencyProperty TextProperty = Register("Text", typeof(string), null);
        public static readonly DependencyProperty HighlightExpressionProperty = Register("HighlightExpression", typeof(Regex), null);
        public static readonly DependencyProperty HighlightBackgroundProperty = Register("HighlightBackground", typeof(Brush), Brushes.Yellow);
        public static readonly DependencyProperty HighlightForegroundProperty = Register("HighlightForeground", typeof(Brush), null);
        public static readonly DependencyProperty TextTrimmingProperty = Register("TextTrimming", typeof(TextTrimming), TextTrimming.CharacterEllipsis);

        public RsHighlightTextBlock()
        {
            FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock), "PART_TextBlock");
            textBlock.SetBinding(TextBlock.TextTrimmingProperty, new Binding("TextTrimming") { Source = this });
            Template = new ControlTemplate(typeof(RsHighlightTextBlock)) { VisualTree = textBlock };
        }

        private static DependencyProperty Register(string name, System.Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(RsHighlightTextBlock),
                new FrameworkPropertyMetadata(defaultValue, (d, e) => ((RsHighlightTextBlock)d).OnTextChanged()));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Regex HighlightExpression
        {
            get { return (Regex)GetValue(HighlightExpressionProperty); }
            set { SetValue(HighlightExpressionProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        /// <summary>
        /// The template's PART_TextBlock.
        /// </summary>
        protected TextBlock TextBlock { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBlock = GetTemplateChild("PART_TextBlock") as TextBlock;
            OnTextChanged();
        }

        /// <summary>
        /// Called when the text or the highlight expression changes: shows the text with the matches highlighted.
        /// </summary>
        protected virtual void OnTextChanged()
        {
            if (TextBlock == null)
            {
                return;
            }
            TextBlock.Inlines.Clear();
            if (Text == null || HighlightExpression == null)
            {
                TextBlock.Text = Text;
                return;
            }
            GenerateInlines(HighlightExpression.Matches(Text));
        }

        /// <summary>
        /// Fills the text block with the text, the matches in highlight colours.
        /// </summary>
        protected void GenerateInlines(MatchCollection matches)
        {
            int last = 0;
            foreach (Match match in matches)
            {
                TextBlock.Inlines.Add(new Run(Text.Substring(last, match.Index - last)));
                Run highlight = new Run(match.Value);
                highlight.SetBinding(TextElement.BackgroundProperty, new Binding("HighlightBackground") { Source = this });
                highlight.SetBinding(TextElement.ForegroundProperty, new Binding("HighlightForeground") { Source = this, TargetNullValue = Foreground });
                TextBlock.Inlines.Add(highlight);
                last = match.Index + match.Length;
            }
            TextBlock.Inlines.Add(new Run(Text.Substring(last)));
        }
    }
}

namespace LORVIVIO.Editor.Controls.Helpers
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first descendant of type T, breadth first; null when none.
        /// </summary>
        public static T GetVisualDescendent<T>(this DependencyObject element) where T : DependencyObject
        {
            System.Collections.Generic.Queue<DependencyObject> queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is T)
                        return (T)child;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest ancestor of type T; null when none.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject current = VisualTreeHelper.GetParent(element);
            while (current != null && !(current is T))
                current = VisualTreeHelper.GetParent(current);
            return (T)current;
        }
    }
}
