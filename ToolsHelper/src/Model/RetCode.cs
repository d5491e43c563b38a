namespace ToolsHelper.Model
{
    /// <summary>
    /// Result codes of file operations; Tools.TryCopyFile gives -39 when the disk is full.
    /// </summary>
    public enum RetCode
    {
        Ex_Op_NoSpace_PC = -39
    }
}
