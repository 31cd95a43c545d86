/*
 * Console entry point: takes the persistent connection, starts the services and prints the base
 * address, then releases the connection once Enter is pressed, before the server is disposed.
 */
using System;

namespace VALNEVIK.Huxley.Server.Common
{
    internal static class Program
    {
        private static void Main()
        {
            using (var server = new HuxleySelfHostServer())
            {
                server.ObtainPersistentConnection();
                server.StartServices();
                Console.WriteLine("Serving on {0}; press Enter to stop.", server.GetBaseAddress());
                Console.ReadLine();
                server.ReleasePersistentConnection();
            }
        }
    }
}
