/*
 * Message codes grouped by hundreds (start, download, install, log) that SetupHelper passes to
 * Program.OutputMessgae.
 */
namespace UpdateHelper
{
    public enum OperationEnum
    {
        StartSuccess = 100,

        StartFailed = 101,


        DwonloadStart = 200,

        DwonloadProgress = 201,

        DwonloadError = 202,

        DwonloadComplete = 203,

        InstallStart = 300,

        Log = 400 ,
    }
}
