using IPhoneConnector;

namespace SyncLibrary
{
    /// <summary>
    /// Made after each load of the media library, for the device the new records are written to.
    /// </summary>
    public class IdGenerator
    {
        private IPhone _iPod;

        public IdGenerator(IPhone iPod)
        {
            _iPod = iPod;
        }
    }
}
