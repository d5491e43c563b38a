using System.Windows;
using ElsaRo.Common;

namespace ElsaRo.Utilities
{
    public static class CommonTool
    {
        /// <summary>
        /// Asks the user; true for Ok or Yes.
        /// </summary>
        public static bool OpenConfirmWindow(string message, ButtonType buttonType)
        {
            MessageBoxResult result = MessageBox.Show(message, "ElsaRo", buttonType == ButtonType.YesNO ? MessageBoxButton.YesNo : MessageBoxButton.OK);
            return result == MessageBoxResult.Yes || result == MessageBoxResult.OK;
        }
    }
}
