namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// Edge of a window being resized; the values are the WMSZ_* codes that are added to SC_SIZE (61440).
    /// </summary>
    public enum ResizeDirection
    {
        Left = 1,
        Right = 2,
        Top = 3,
        TopLeft = 4,
        TopRight = 5,
        Bottom = 6,
        BottomLeft = 7,
        BottomRight = 8
    }
}
