// The host program's part (a stand-in, not the real host): Host.exe DESIGN_FILE opens the design,
// loads the add-in and runs the lines typed on standard input.
using System;
using System.IO;
using StandIn;

namespace Host
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Host.exe DESIGN_FILE [ADDIN_DLL] < KEYINS");
                return 2;
            }
            var host = HostApp.Open(args[0]);
            string addIn = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Zenmenex.dll");
            host.LoadAddIn(addIn);
            Console.WriteLine("opened " + args[0] + "; add-in loaded");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                try
                {
                    if (!host.RunLine(line)) { break; }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
            return 0;
        }
    }
}
