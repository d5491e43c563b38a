/*
 * Lets the user pick a folder from a list and leaves the choice in the public selectFolder field,
 * with null meaning no choice. SelectionChanged keeps the field in step with the highlighted item.
 * OK, double-click and Return therefore close with the current item, while the top close button,
 * Cancel and Escape clear the field before closing.
 */
using System.Windows;

namespace AndroidTransfer.View.WindowView {
	using System.Windows.Controls;
	using System.Windows.Input;

	using AndroidTransfer.Model;

	/// <summary>
	/// FileSystemCanMovedFolderWindow.xaml 的交互逻辑
	/// </summary>
	public partial class FileSystemCanMovedFolderWindow : Window {
		public FolderItemViewModel selectFolder;

		public FileSystemCanMovedFolderWindow() {
			InitializeComponent();
		}

		/// <summary>
		/// The window takes its size from the content panel whenever the panel resizes.
		/// </summary>
		private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e) {
			this.Height = e.NewSize.Height;
			this.Width = e.NewSize.Width;
		}

		private void CloseConfirmWindow_Click(object sender, RoutedEventArgs e) {
			this.selectFolder = null;
			this.Close();
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Escape) {
				this.selectFolder = null;
				e.Handled = true;
				this.Close();
			} else if (e.Key == Key.Return) {
				// Return with nothing selected does nothing and leaves the window open.
				if (this.FolderListView.SelectedItem != null) {
					this.selectFolder = this.FolderListView.SelectedItem as FolderItemViewModel;
					e.Handled = true;
					this.Close();
				}
			}
		}

		private void Window_MouseMove(object sender, MouseEventArgs e) {
			// Moves that come from the list itself are ignored, so pressing in the list selects
			// items instead of dragging the window.
			if (e.Source is ListView) {
				return;
			}

			if (e.LeftButton == MouseButtonState.Pressed) {
				this.DragMove();
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			this.FolderListView.Focus();
			if (this.FolderListView.Items != null) {
				// Selecting the first item raises SelectionChanged, which puts the first folder in
				// selectFolder before any user input.
				this.FolderListView.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// OK closes without touching selectFolder, so the last item selected is the result.
		/// </summary>
		private void OkButton_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e) {
			this.selectFolder = null;
			this.Close();
		}

		/// <summary>
		/// Any double-click in the list closes the window and keeps the current selection.
		/// </summary>
		private void FolderListView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) {
			this.Close();
		}

		private void FolderListView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (e.AddedItems != null && e.AddedItems.Count > 0) {
				selectFolder = e.AddedItems[0] as FolderItemViewModel;
			}
		}
	}
}
