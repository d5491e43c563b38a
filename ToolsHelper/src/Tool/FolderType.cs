namespace ToolsHelper.Tool
{
    /// <summary>
    /// Which iTunes folder Tools.iTunesFolderPath gives: the program's or the user's library.
    /// </summary>
    public enum FolderType
    {
        OnlyiTunesFolder,
        OrgFolder
    }
}
