namespace ToolsHelper.Model
{
    /// <summary>
    /// One item that a transfer failed on or skipped: its name and the language key (or code) of
    /// the reason.
    /// </summary>
    public class ResultModel
    {
        public string ResultMessage { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// The kind of transfer a result window sums up.
    /// </summary>
    public enum ResultEnum
    {
        Other
    }
}
