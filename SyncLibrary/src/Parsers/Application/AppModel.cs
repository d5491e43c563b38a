// SyncLibrary's app to install on an iOS device (its callers name it
// CalrivioPodLib.Parsers.Application.AppModel): an .ipa file on the computer.
namespace SyncLibrary.Parsers.Application
{
    public class AppModel
    {
        public string AppName { get; set; }
        /// <summary>The .ipa file.</summary>
        public string AppPath { get; set; }
    }
}
