using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Category tile of the Android device home page; its DataContext is the category's MenuItemModel.
    /// </summary>
    public class HomeMenuBtnControl : Button
    {
    }
}
