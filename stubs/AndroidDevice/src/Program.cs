// Stands in for the Android phone's companion app: runs the stand-in phone until Enter is pressed.
using System;
using System.Configuration;

namespace AndroidDevice
{
    public class Program
    {
        /// <summary>
        /// AndroidDevice.exe [port] [folder]; defaults come from the settings Port and DataFolder.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"]);
            string folder = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["DataFolder"];
            using (PhoneServer server = new PhoneServer(port, folder))
            {
                server.Start();
                Console.WriteLine("Stand-in phone at {0}, data in {1}. Press Enter to stop.", server.Address, server.Storage.Root);
                Console.ReadLine();
            }
        }
    }
}
