/*
 * Code-behind for a dialog that lists records from DriverRecordsViewModel, lets the user tick
 * items to download, and then continues or cancels. On load it asks the view model to fill the
 * list. The outcome goes back through that same view model: continue sets IsContinue to true only
 * after SelectDownloadItems reports at least one pick, and both cancel buttons clear IsContinue,
 * SavePath and SelectDownloads before closing. The window swaps between two drop-shadow settings
 * as it gains and loses focus.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using AndroidTransfer.ViewModel.WindowViewModel.DialogViewModel;

namespace AndroidTransfer.View.WindowView.Dialog
{
    /// <summary>
    /// DriverRecordsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DriverRecordsWindow : Window
    {
        /// <summary>
        /// A new effect is built and stored here on each focus change, so this field holds only the
        /// most recently applied shadow.
        /// </summary>
        private DropShadowEffect shadowEffect;
        public DriverRecordsWindow()
        {
            InitializeComponent();
        }
        private void Window_Deactivated(object sender, System.EventArgs e)
        {
            // Inactive look: blur 15, no offset, opacity 0.5.
            shadowEffect = new DropShadowEffect();
            shadowEffect.BlurRadius = 15;
            shadowEffect.Color = Colors.Black;
            shadowEffect.ShadowDepth = 0;
            shadowEffect.Opacity = 0.5;
            EffectBorder.Effect = shadowEffect;
        }
        private void Window_Activated(object sender, System.EventArgs e)
        {
            DrawEffect();
        }
        private void DrawEffect()
        {
            shadowEffect = new DropShadowEffect();
            shadowEffect.BlurRadius = 20;
            shadowEffect.Color = Colors.Black;
            shadowEffect.ShadowDepth = 0.2;
            shadowEffect.Opacity = 0.3;
            EffectBorder.Effect = shadowEffect;
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no DriverRecordsViewModel as DataContext, nothing is loaded and the list stays
            // as the XAML leaves it.
            if (this.DataContext is DriverRecordsViewModel)
            {
                (this.DataContext as DriverRecordsViewModel).LoadRecordDataToView();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CancelDownloadItems();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.CancelDownloadItems();
        }
        private void CancelDownloadItems()
        {
            if (this.DataContext is DriverRecordsViewModel)
            {
                DriverRecordsViewModel driverRecordsViewModel = this.DataContext as DriverRecordsViewModel;
                // The caller reads these three values after the window closes, so resetting them
                // marks the dialog as cancelled with nothing chosen.
                driverRecordsViewModel.IsContinue = false;
                driverRecordsViewModel.SavePath = "";
                driverRecordsViewModel.SelectDownloads = null;
            }
            // Close runs even when the DataContext is not a DriverRecordsViewModel.
            this.Close();
        }
        private void cbAllBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is DriverRecordsViewModel)
            {
                bool isAdd=false;
                // A three-state checkbox can report null, and that state is treated the same as
                // unchecked.
                if(cbAllBox.IsChecked==null)
                {
                    isAdd=false;
                }
                else
                {
                    isAdd=cbAllBox.IsChecked.Value;
                }
                (this.DataContext as DriverRecordsViewModel).AllCheckItems(isAdd);
                // When everything is unticked, the ListView's own selection is also cleared, so
                // the selected rows match the unticked items.
                if (!isAdd)
                {
                    if (RecordListView.SelectedItems != null)
                    {
                        RecordListView.SelectedItems.Clear();
                    }
                }
            }
        }

        private void continueBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is DriverRecordsViewModel)
            {
                DriverRecordsViewModel driverRecordsViewModel = this.DataContext as DriverRecordsViewModel;
                int selectCount=driverRecordsViewModel.SelectDownloadItems();
                // If zero items are selected, the window stays open and IsContinue is left as it
                // was.
                if (selectCount > 0)
                {
                    driverRecordsViewModel.IsContinue = true;
                    this.Close();
                }
            }
        }
    }
}
