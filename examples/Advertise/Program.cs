/*
 * Announces one service named on the command line: its profile must be passed to Advertise before
 * Start, and the advertised state is printed after Start and again after Stop.
 */
using System;
using ServiceDiscovery;

namespace Advertise
{
    public static class Program
    {
        // Usage: Advertise <service name> <host> <port>
        public static void Main(string[] args)
        {
            // ushort.Parse throws for a port outside 0 to 65535, and fewer than three arguments
            // throw IndexOutOfRangeException.
            var profile = new ServiceProfile(args[0], args[1], ushort.Parse(args[2]));
            var discovery = new ServiceDiscovery.ServiceDiscovery();
            discovery.Advertise(profile);
            discovery.Start();
            Console.WriteLine($"Advertised: {discovery.IsAdvertise}. Press Enter to stop.");
            Console.ReadLine();
            discovery.Stop();
            Console.WriteLine($"Advertised: {discovery.IsAdvertise}");
        }
    }
}
