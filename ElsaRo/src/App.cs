using System.Windows;

namespace ElsaRo
{
    /// <summary>
    /// The ElsaRo application; App.Current is the running application.
    /// </summary>
    public class App : Application
    {
    }
}
