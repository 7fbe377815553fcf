// Stand-in for the app's web server (and WeChat's sign-in web API): the console start.
// Usage: dotnet run --project stubs/AppServer -- PORT   (serves http://127.0.0.1:PORT/)
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: AppServer PORT");
                return 2;
            }
            using (Server server = new Server())
            {
                port = server.Start(port);
                Console.WriteLine("AppServer listening on http://127.0.0.1:" + port + "/ (www: " + server.WwwRoot + ")");
                using (ManualResetEvent quit = new ManualResetEvent(false))
                {
                    Action<PosixSignalContext> stop = c => { c.Cancel = true; quit.Set(); };
                    using PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop);
                    using PosixSignalRegistration intr = PosixSignalRegistration.Create(PosixSignal.SIGINT, stop);
                    // Ends when stdin closes after having been open; stdin that is empty from the
                    // start (e.g. /dev/null for a background job) leaves it running until killed.
                    new Thread(() =>
                    {
                        DateTime begin = DateTime.UtcNow;
                        bool any = false;
                        while (Console.In.ReadLine() != null) { any = true; }
                        if (any || (DateTime.UtcNow - begin).TotalSeconds > 1) { quit.Set(); }
                    }) { IsBackground = true }.Start();
                    quit.WaitOne();
                }
                server.Stop();
            }
            return 0;
        }
    }
}
