/*
 * Shows a colour swatch with a label and a value; the three public fields must be set before
 * LoadControl copies them into the named elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// ColorMessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class ColorMessageControl : UserControl
    {
        public string leftText;
        public string rightText;
        public string color;

        public ColorMessageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 添看代码，不需要进行xaml标签的赋值了
        /// </summary>
        public void LoadControl()
        {
            // BrushConverter parses color, so it accepts a named colour or a #RRGGBB-style string.
            BrushConverter bc = new BrushConverter();
            ShowColor.Fill = (Brush)bc.ConvertFromString(color);
            ColorContent.Text = leftText;
            MemoryUsed.Text = rightText;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            double leftWidth = ColorContent.ActualWidth;
            double rightWidth = MemoryUsed.ActualWidth;
            double totalWidth = this.ActualWidth;
            // Example: control 200 wide, texts 120 and 70: 190 ≥ 180, so the right text is fixed
            // at 60 wide.
            if (leftWidth + rightWidth >= totalWidth - 20)
            {
                MemoryUsed.Width = 60;
            }
        }
    }
}
