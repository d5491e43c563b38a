// SyncLibrary's registry of connected iOS devices (its callers name it
// CalrivioPodLib.CPod.CIPodManager), keyed by serial number; CIPodConnect fills it.
using System.Collections.Generic;
using System.Linq;

namespace SyncLibrary.CPod
{
    public class CIPodManager
    {
        private static CIPodManager instence;
        private static readonly object lockObj = new object();
        private readonly Dictionary<string, IPod> pods = new Dictionary<string, IPod>();

        /// <summary>
        /// Creates the shared manager on the first call; the lock keeps two threads from each
        /// creating one.
        /// </summary>
        public static CIPodManager getInstence()
        {
            lock (lockObj)
            {
                return instence ?? (instence = new CIPodManager());
            }
        }

        /// <summary>
        /// Stores the device under key, replacing any device already held under the same key.
        /// </summary>
        public void AddCIPod(string key, IPod pod)
        {
            lock (pods)
            {
                pods[key] = pod;
            }
        }

        /// <summary>
        /// Null when key is null or not registered.
        /// </summary>
        public IPod GetCIPodByKey(string key)
        {
            IPod pod;
            lock (pods)
            {
                return key != null && pods.TryGetValue(key, out pod) ? pod : null;
            }
        }

        /// <summary>
        /// Returns a copy of the values, so callers can walk it while other threads add or remove
        /// devices.
        /// </summary>
        public List<IPod> GetAllCIPod()
        {
            lock (pods)
            {
                return pods.Values.ToList();
            }
        }

        /// <summary>
        /// A null or unknown key does nothing.
        /// </summary>
        public void DestoryCIPodByKey(string key)
        {
            lock (pods)
            {
                if (key != null)
                {
                    pods.Remove(key);
                }
            }
        }
    }
}
