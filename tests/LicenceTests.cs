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
            // Start comes before any LicenseHelper call so that the helper picks up the local
            // server's address.
            LicenceStandIn.Start();
            Company.Create();
            var result = await LicenseHelper.LoginAsync("someone@example.com", "secret");
            Assert.False(result.success);
            // The refusal text must pass through from the server unchanged.
            Assert.Equal(LicenseServer.Program.Refusal, result.message);
        }
    }
}
