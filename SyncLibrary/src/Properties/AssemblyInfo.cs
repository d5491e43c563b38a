using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SyncLibrary.Tests")]
