// Starts the replacement of the connectivity management service: mono CiscoService.exe <prefix> <data.json>
using System;

namespace CiscoService
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: mono CiscoService.exe <prefix, such as http://127.0.0.1:8080/> <data.json>");
                return 2;
            }
            using (var host = new ServiceHost(args[0], args[1]))
            {
                host.Start();
                Console.WriteLine($"Serving {args[1]} at {args[0]}; press Ctrl+C to stop.");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
