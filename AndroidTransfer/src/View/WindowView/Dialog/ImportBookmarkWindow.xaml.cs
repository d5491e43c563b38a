/*
 * Code-behind for a dialog that either imports bookmarks from a browser or builds a list of custom
 * bookmarks one at a time, with the work handed to ImportBookmarkViewModel.
 * ShowBrowserContent_Click and HideBrowserContent_Click swap the two panels and set
 * IsImportFromBrowser to match. The import and insert buttons call the view model and close with
 * DialogResult true, while the close buttons set it to false. Custom entries are added from the
 * view model's name and URL fields and removed through the Tag of the clicked delete button. The
 * drop shadow follows the window's activation state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AndroidTransfer.Controls;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.WindowViewModel.DialogViewModel;

namespace AndroidTransfer.View.WindowView.Dialog
{
    /// <summary>
    /// ImportBookmarkWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImportBookmarkWindow : Window
    {
        private DoubleAnimation switchContentAnimation = new DoubleAnimation();
        private DoubleAnimation switchBackAnimation = new DoubleAnimation();

        public ImportBookmarkWindow()
        {
            this.InitializeComponent();

            switchContentAnimation.From = 588;
            switchContentAnimation.To = 0;
            switchContentAnimation.Duration = TimeSpan.FromSeconds(0.2);

            switchBackAnimation.From = 0;
            switchBackAnimation.To = 588;
            switchBackAnimation.Duration = TimeSpan.FromSeconds(0.2);
        }
        
        private void Window_Activated(object sender, EventArgs e)
        {
            // ToolsHelperView builds the shadow; the flag picks the active (true) or inactive
            // (false) variant.
            this.MainGrid.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.MainGrid.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }
        private void Window_DragMove(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Close(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works when the window was opened with ShowDialog; WPF
            // throws otherwise. False tells the caller that nothing was imported.
            this.DialogResult = false;
            this.Close();
        }

        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void CustomerAddBookmark_Clicked(object sender, RoutedEventArgs e)
        {
        }

        private void ImprotBrowerBookmark_Clicked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ImportBookmarkViewModel)
            {
                ImportBookmarkViewModel viewModel = this.DataContext as ImportBookmarkViewModel;
                if (viewModel != null)
                {
                    // The view model does the import before the dialog closes, so the caller sees
                    // the result once ShowDialog returns true.
                    viewModel.ImportBookmark();
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }

        private void AddSingleBookmark_Clicked(object sender, RoutedEventArgs e)
        {
            ImportBookmarkViewModel importBookmarkVM = this.DataContext as ImportBookmarkViewModel;
            if (importBookmarkVM != null)
            {
                // Both the name and the URL must be non-empty. Otherwise the click is ignored and
                // both fields keep their text.
                if (string.IsNullOrEmpty(importBookmarkVM.BookmarkItemName) || string.IsNullOrEmpty(importBookmarkVM.BookmarkItmeUrl))
                {
                    return;
                }
                BookmarkItemModel bookmarkItem = new BookmarkItemModel();
                bookmarkItem.Name = importBookmarkVM.BookmarkItemName;
                bookmarkItem.Url = importBookmarkVM.BookmarkItmeUrl;
                bookmarkItem.IsFolder = false;
                // Invoke runs the add synchronously on the application dispatcher, so the item is
                // already in AddedBookmarkItemVMs before the fields are reset below.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    importBookmarkVM.AddedBookmarkItemVMs.Add(bookmarkItem);
                });

                // Both fields are reset, so a second click with no new input is ignored by the
                // check above.
                importBookmarkVM.BookmarkItemName = "";
                importBookmarkVM.BookmarkItmeUrl = "";
            }
        }

        private void ShowBrowserContent_Click(object sender, RoutedEventArgs e)
        {
            this.BrowserImportStackPanel.Visibility = Visibility.Visible;
            this.BrowserCreateStackPanel.Visibility = Visibility.Collapsed;
            ImportBookmarkViewModel importBookmarkVM = this.DataContext as ImportBookmarkViewModel;
            if (importBookmarkVM != null)
            {
                // This flag tells the view model which source the user is working with, and it
                // stays in step with whichever panel is shown.
                importBookmarkVM.IsImportFromBrowser = true;
            }
        }

        private void HideBrowserContent_Click(object sender, RoutedEventArgs e)
        {
            this.BrowserCreateStackPanel.Visibility = Visibility.Visible;
            this.BrowserImportStackPanel.Visibility = Visibility.Collapsed;
            ImportBookmarkViewModel importBookmarkVM = this.DataContext as ImportBookmarkViewModel;
            if (importBookmarkVM != null)
            {
                importBookmarkVM.IsImportFromBrowser = false;
            }
        }

        private void InsertCustomerBookmark_Clicked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ImportBookmarkViewModel)
            {
                ImportBookmarkViewModel viewModel = this.DataContext as ImportBookmarkViewModel;
                if (viewModel != null)
                {
                    // The custom list built with AddSingleBookmark_Clicked is committed here, then
                    // the dialog reports success.
                    viewModel.InsertCustomerBookmark();
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }

        private void DeleteSelectedItem_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The delete button's Tag carries the row's item; if the Tag is not a
            // BookmarkItemModel, nothing is removed.
            var DataContextItem = button.Tag;
            if (DataContextItem is BookmarkItemModel)
            {
                BookmarkItemModel bookmarkItemVM = DataContextItem as BookmarkItemModel;
                ImportBookmarkViewModel importBookmarkVM = this.DataContext as ImportBookmarkViewModel;
                if (importBookmarkVM != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Remove uses the collection's equality check; if no item matches, nothing
                        // changes.
                        importBookmarkVM.AddedBookmarkItemVMs.Remove(bookmarkItemVM);
                    });
                }
            }
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
