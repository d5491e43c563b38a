// SyncLibrary's factory of the information services (its callers name it
// CalrivioPodLib.Parsers.Information.Factory.InformationFactory).
using SyncLibrary.Parsers.Information.Interface;
using SyncLibrary.Parsers.Information.Service;

namespace SyncLibrary.Parsers.Information.Factory
{
    /// <summary>
    /// Every Create method builds a new service on each call, so two callers never share one
    /// instance or the handlers on its events.
    /// </summary>
    public static class InformationFactory
    {
        /// <summary>
        /// The result is typed as the interface; getContactObject returns the same instance when
        /// the concrete Service_Contact and its AddContactEvent are needed.
        /// </summary>
        public static IServiceContact CreateServiceContact()
        {
            return new Service_Contact();
        }

        public static IServiceCalendar CreateServiceCalendar()
        {
            return new Service_Calendar();
        }

        public static IServiceNote CreateServiceNote()
        {
            return new Service_Note();
        }

        public static IServiceBookmark CreateServiceBookmark()
        {
            return new Service_Bookmark();
        }
    }
}
