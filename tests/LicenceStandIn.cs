using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace lorvonex.Tests
{
    /// <summary>
    /// Starts the licence stand-in server once for the whole test run and points the program at it.
    /// LicenseHelper reads the address once, at first use, so every test that calls it shares this one server.
    /// </summary>
    public static class LicenceStandIn
    {
        /// <summary>
        /// Lazy runs the factory once, even when several tests call Start at the same time, so the
        /// run has a single server.
        /// </summary>
        static readonly Lazy<int> port = new Lazy<int>(() =>
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so the server can bind
            // that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int p = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = LicenseServer.Program.Start(p);
            // Serve blocks, so it runs on its own thread. IsBackground lets the test process exit
            // without stopping it.
            new Thread(() => LicenseServer.Program.Serve(server)) { IsBackground = true }.Start();
            // This must be set before the first LicenseHelper call, because the address is read
            // only once.
            Environment.SetEnvironmentVariable("LORVONEX_LICENSE_API", "http://127.0.0.1:" + p);
            return p;
        });

        public static void Start() => _ = port.Value;
    }
}
