namespace ToolsHelper.MessageBox
{
    /// <summary>
    /// How the preview window shows a picture: fitted by default, at its original size, or
    /// stretched to the window.
    /// </summary>
    public enum PictureShowType
    {
        Default,
        OriginalSize,
        SuitWindow
    }
}
