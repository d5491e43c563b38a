using System.Windows.Controls;

namespace AndroidTransfer.Controls
{
    /// <summary>
    /// Bar shown when a transfer completes; its content comes from the style set on it.
    /// </summary>
    public class TransferCompletBarControl : UserControl
    {
    }
}
