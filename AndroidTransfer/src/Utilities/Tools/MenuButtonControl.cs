using System.Windows.Controls;

namespace AndroidTransfer.Utilities.Tools
{
    /// <summary>
    /// A page button of the main window's navigation bar; its Tag names the ControlViewEnum page it opens.
    /// </summary>
    public class MenuButtonControl : RadioButton
    {
    }
}
