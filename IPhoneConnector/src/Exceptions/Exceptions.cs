/*
 * Exception types for connection and device-file failures; the first three carry fixed keys,
 * DeviceFileOpenException takes its message from the caller, and DeviceFileEmptyException carries
 * plain English text instead of a key.
 */
using System;

namespace IPhoneConnector.Exceptions
{
    // The messages are resource keys; IPhoneConnectionListener hands them to FailToConnect.

    public class IPhoneNeedInputPasscodeException : Exception
    {
        public IPhoneNeedInputPasscodeException() : base("Message_Ex_NeedInputPasscode") { }
    }

    public class DownloadNewtestiTunesException : Exception
    {
        public DownloadNewtestiTunesException() : base("Message_Ex_DownloadNewtestiTunes") { }
    }

    public class MobileDriverVersionTooLowException : Exception
    {
        public MobileDriverVersionTooLowException() : base("Message_Ex_DriverVersionTooLow") { }
    }

    public class DeviceFileOpenException : Exception
    {
        /// <summary>
        /// The message is passed through unchanged, so it is whatever text the thrower supplies.
        /// </summary>
        public DeviceFileOpenException(string message) : base(message) { }
    }

    public class DeviceFileEmptyException : Exception
    {
        public DeviceFileEmptyException() : base("Device file is empty.") { }
    }
}
