namespace Handy.Threading
{
    /// <summary>
    /// Names the work that a skip is meant for; handed to ThreadControl.SkipThread.
    /// </summary>
    public class ThreadHandle
    {
    }
}
