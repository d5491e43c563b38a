/*
 * Carries key Ex_DeviceQuery, and its Category holds a notice that administrator rights are
 * required.
 */
namespace SyncLibrary.Exceptions
{
    public class DeviceQueryException : BaseCalrivioTransLibException
    {
        public DeviceQueryException() : base("Ex_DeviceQuery")
        {
            Category = "Calrivio Transfer requires administrator rights.";
        }
    }
}
