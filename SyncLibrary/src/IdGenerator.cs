using IPhoneConnector;
using System;

namespace SyncLibrary
{
    /// <summary>
    /// Made after each load of the media library, for the device the new records are written to.
    /// </summary>
    public class IdGenerator
    {
        private static readonly Random random = new Random();
        private IPhone _iPod;

        public IdGenerator(IPhone iPod)
        {
            _iPod = iPod;
        }

        /// <summary>A new non-zero 64-bit id (track DBId, playlist id, sync pid) that isTaken does not refuse.</summary>
        public static long NewId(Func<long, bool> isTaken)
        {
            long id;
            lock (random)
            {
                do
                {
                    id = (long)(random.NextDouble() * long.MaxValue);
                }
                while (id == 0 || isTaken(id));
            }
            return id;
        }
    }
}
