/*
 * Enables or disables every radio button in the window by walking the WPF visual tree recursively
 * from the window down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElsaRo
{
    /// <summary>
    /// The main window; its left navigation is made of radio buttons.
    /// </summary>
    public class MainWindow : Window
    {
        public void SetRadioButtonIsEnable(bool isEnable)
        {
            SetRadioButtonIsEnable(this, isEnable);
        }

        private static void SetRadioButtonIsEnable(DependencyObject parent, bool isEnable)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is RadioButton)
                {
                    (child as RadioButton).IsEnabled = isEnable;
                }
                // The walk also goes into a radio button's own children, so buttons nested at any
                // depth are reached. Before the visual tree is built, nothing is found.
                SetRadioButtonIsEnable(child, isEnable);
            }
        }
    }
}
