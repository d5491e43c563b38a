using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Button whose look comes from the style set on it.
    /// </summary>
    public class HomeFunctionButton : Button
    {
    }
}
