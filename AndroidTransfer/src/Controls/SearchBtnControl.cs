using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Search box of the tool bars: the button opens the text box, and each change of its text is
    /// handed on through SearchEvent.
    /// </summary>
    public class SearchBtnControl : UserControl
    {
        public delegate void SearchHandler(object sender, string msg);

        public event SearchHandler SearchEvent;

        private readonly Button _searchButton = new Button();
        private readonly TextBox _searchBox = new TextBox();
        private bool _isClearing;

        public SearchBtnControl()
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(this._searchButton, Dock.Right);
            panel.Children.Add(this._searchButton);
            panel.Children.Add(this._searchBox);
            this._searchBox.Visibility = Visibility.Collapsed;
            this._searchBox.MinWidth = 120;
            this.Content = panel;
            this._searchButton.Click += (s, e) =>
            {
                this._searchBox.Visibility = Visibility.Visible;
                this._searchBox.Focus();
            };
            this._searchBox.TextChanged += (s, e) =>
            {
                if (!this._isClearing && this.SearchEvent != null)
                {
                    this.SearchEvent(this, this._searchBox.Text);
                }
            };
        }

        /// <summary>
        /// Empties the box without starting a search; isClose also closes it.
        /// </summary>
        public void ClearText(bool isClose)
        {
            this._isClearing = true;
            this._searchBox.Text = string.Empty;
            this._isClearing = false;
            if (isClose)
            {
                this.CloseSearch();
            }
        }

        public void CloseSearch()
        {
            this._searchBox.Visibility = Visibility.Collapsed;
        }
    }
}
