/*
 * Signals a missing artwork database, with message key Ex_ArtworkDBNotFound and an Artwork Problem
 * category.
 */
namespace SyncLibrary.Exceptions
{
    public class ArtworkDBNotFoundException : BaseCalrivioTransLibException
    {
        public ArtworkDBNotFoundException() : base("Ex_ArtworkDBNotFound")
        {
            Category = "Artwork Problem";
        }
    }
}
