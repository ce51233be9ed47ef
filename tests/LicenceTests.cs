using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using lorvonex.Classes;
using Xunit;

namespace lorvonex.Tests
{
    public class LicenceTests
    {
        [Fact]
        public async Task LoginAgainstTheStandInServerIsRefusedWithItsMessage()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = LicenseServer.Program.Start(port);
            new Thread(() => LicenseServer.Program.Serve(server)) { IsBackground = true }.Start();
            try
            {
                // The address is read when LicenseHelper is first used.
                Environment.SetEnvironmentVariable("LORVONEX_LICENSE_API", "http://127.0.0.1:" + port);
                Company.Create();
                var result = await LicenseHelper.LoginAsync("someone@example.com", "secret");
                Assert.False(result.success);
                Assert.Equal(LicenseServer.Program.Refusal, result.message);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
