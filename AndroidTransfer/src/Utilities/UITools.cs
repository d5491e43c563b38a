using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using AndroidTransfer.Controls;

namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// Small helpers the views share: visual-tree search, link buttons of the result lines,
    /// keyword highlighting and the header/scroll bar alignment of the title lists.
    /// </summary>
    public static class UITools
    {
        /// <summary>
        /// First descendant of the given type (depth first), or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// A link-like text button with the application style of the given key.
        /// </summary>
        public static FontButtonControl CreateReviewBtn(string styleKey)
        {
            FontButtonControl button = new FontButtonControl();
            if (Application.Current != null)
            {
                button.Style = Application.Current.TryFindResource(styleKey) as Style;
            }
            return button;
        }

        /// <summary>
        /// Shows text in the TextBlock with its placeholders {0}, {1} ... replaced by the keywords,
        /// the keywords in bold.
        /// </summary>
        public static void SetKeyWordsTextBlock(TextBlock textBlock, string text, string[] keyWords)
        {
            textBlock.Inlines.Clear();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            string[] parts = Regex.Split(text, @"(\{\d+\})");
            foreach (string part in parts)
            {
                Match match = Regex.Match(part, @"^\{(\d+)\}$");
                int index;
                if (match.Success && int.TryParse(match.Groups[1].Value, out index) && keyWords != null && index < keyWords.Length)
                {
                    textBlock.Inlines.Add(new Run(keyWords[index]) { FontWeight = FontWeights.Bold });
                }
                else if (part.Length > 0)
                {
                    textBlock.Inlines.Add(new Run(part));
                }
            }
        }

        /// <summary>
        /// Keeps the column header of a list in line with its rows: the header follows the horizontal
        /// offset and, with reserveScrollBar, leaves room for the vertical scroll bar when it shows
        /// (plus rightMargin).
        /// </summary>
        public static void SetTitleListViewScrollBar(ItemsControl listView, bool reserveScrollBar = false, int rightMargin = 0)
        {
            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(listView);
            GridViewHeaderRowPresenter header = FindVisualChild<GridViewHeaderRowPresenter>(listView);
            if (scrollViewer == null || header == null)
            {
                return;
            }
            double right = rightMargin;
            if (reserveScrollBar && scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                right += SystemParameters.VerticalScrollBarWidth;
            }
            header.Margin = new Thickness(-scrollViewer.HorizontalOffset, 0, right, 0);
        }
    }
}
