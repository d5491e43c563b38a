namespace ToolsHelper.Backup
{
    /// <summary>
    /// How the backup program reaches the device: Win over USB, LAN over Wi-Fi, ClassicLib through
    /// the older device library.
    /// </summary>
    public enum PipeType
    {
        Win,
        LAN,
        ClassicLib
    }
}
