namespace AndroidTransfer.Utilities
{
    /// <summary>
    /// Results of a file write or a copy off a device. Sucess and NoDiskSpace are the values
    /// SingleTransfer's writes return (0 and -39).
    /// </summary>
    public static class CalrivioReturn
    {
        public enum ErrorConstants
        {
            Sucess = 0,
            NoOperate = -1,
            FileNotExisted = -2,
            NoDevice = -3,
            NoDiskSpace = -39
        }
    }
}
