/*
 * Adds two boolean dependency properties to CheckBox, IsHasData defaulting to true and IsForShow
 * defaulting to false, and makes WPF apply a style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    public class CustomCheckBox: CheckBox
    {
        /// <summary>
        /// control has the data for load or not,if has data,checkbox will enable;else ,disenable;
        /// </summary>
        public static readonly DependencyProperty IsHasDataProperty =
            DependencyProperty.Register("IsHasData", typeof(bool),
                typeof(CustomCheckBox), new PropertyMetadata(true));

        /// <summary>
        /// Nothing in this class reads either flag; both are plain stored values for a style,
        /// trigger or binding to use.
        /// </summary>
        public static readonly DependencyProperty IsForShowProperty =
            DependencyProperty.Register("IsForShow", typeof(bool),
                typeof(CustomCheckBox), new PropertyMetadata(false));

        /// <summary>
        /// Makes WPF look up a style keyed by CustomCheckBox rather than the CheckBox style.
        /// </summary>
        static CustomCheckBox()
        {
         DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomCheckBox),
              new FrameworkPropertyMetadata(typeof(CustomCheckBox)));
        }

        public bool IsHasData
        {
            get { return (bool)GetValue(IsHasDataProperty); }
            set { SetValue(IsHasDataProperty, value); }
        }

        public bool IsForShow
        {
            get { return (bool)GetValue(IsForShowProperty); }
            set { SetValue(IsForShowProperty, value); }
        }
    }
}
