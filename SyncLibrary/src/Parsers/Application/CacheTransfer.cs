// SyncLibrary's kinds of the running import (its callers name it
// CalrivioPodLib.Parsers.Application.CacheTransfer), kept as a number in the program's caches.
namespace SyncLibrary.Parsers.Application
{
    public static class CacheTransfer
    {
        public const int Music = 1;
        public const int Video = 2;
        public const int Photo = 3;
        public const int App = 4;
    }
}
