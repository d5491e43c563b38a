/*
 * Each capability is a distinct power of two, so several can be combined and tested with a bitwise
 * AND; for example, SupportApp | SupportMedia is 0x11.
 */
namespace SyncLibrary
{
    public enum FunctionEnum
    {
        SupportApp = 0x1,
        SupportFileSystem = 0x2,
        SupportIOS = 0x4,
        SupportIPod = 0x8,
        SupportMedia = 0x10,
        SupportWifi = 0x20,
        SupportMultiDevice = 0x40,
        SupportiTunesLib = 0x80,
        SupportStorage = 0x100,
        SupportAth = 0x200,
        NeedRegister = 0x400
    }
}
