namespace ElsaRo.Utilities
{
    /// <summary>
    /// The update configuration; made once, when a scan first starts.
    /// </summary>
    public class ParseUpdateConfig
    {
        private static ParseUpdateConfig _instence;

        public static ParseUpdateConfig getInstence()
        {
            if (_instence == null)
            {
                _instence = new ParseUpdateConfig();
            }
            return _instence;
        }
    }
}
