using System;
using System.Net;
using CalteDor;

namespace ScanExample
{
    /// <summary>
    /// Scans for controllers and lists them. The first argument, when given, is the address that
    /// the query goes to in place of the broadcast address.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                WBA.BroadcastAddress = IPAddress.Parse(args[0]);
            }

            WBA.OnMsg += msg => Console.WriteLine("Message: {0}", msg);

            WBAController[] found = WBA.Scan();

            Console.WriteLine("{0} controller(s) found", found.Length);

            foreach (WBAController c in found)
            {
                Console.WriteLine("{0}  {1}  version {2} (kernel {3})  startup {4}  {5}", c.IPA, c.Name, c.Version, c.KernelVersion, c.Startup, c);
            }
        }
    }
}
