/*
 * Exercises LicenseHelper's signup, OTP, ticket and subscription checks, and the database upgrade
 * of a new company file. Each licence test calls LicenceStandIn.Start() and Company.Create()
 * before the helper, then inspects the success flag and message it returns. Signup and both OTP
 * calls must return LicenseServer.Program.Refusal, and signup and OTP login must leave no
 * ticket.dto behind. The subscription tests write license.dto themselves through SaveSubscription.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using lorvonex.Classes;
using lorvonex.Models;
using Newtonsoft.Json;
using Xunit;

namespace lorvonex.Tests
{
    public class StartupTests
    {
        [Fact]
        public async Task SignupIsRefusedWithTheStandInsMessage()
        {
            LicenceStandIn.Start();
            Company.Create();
            var result = await LicenseHelper.SignupAsync("Acme", "Someone", 9876543210, "someone@example.com", "secret");
            Assert.False(result.success);
            Assert.Equal(LicenseServer.Program.Refusal, result.message);
            // A refused signup must not write a ticket file into the data folder.
            Assert.False(File.Exists(Path.Combine(EnVar.AppDataPath, "ticket.dto")));
        }

        [Fact]
        public async Task SendOtpIsRefusedWithTheStandInsMessage()
        {
            LicenceStandIn.Start();
            Company.Create();
            var result = await LicenseHelper.SendOtpAsync(9876543210);
            Assert.False(result.success);
            Assert.Equal(LicenseServer.Program.Refusal, result.message);
        }

        [Fact]
        public async Task OtpLoginIsRefusedWithTheStandInsMessage()
        {
            LicenceStandIn.Start();
            Company.Create();
            var result = await LicenseHelper.LoginWithOtpAsync(9876543210, "1234");
            Assert.False(result.success);
            Assert.Equal(LicenseServer.Program.Refusal, result.message);
            Assert.False(File.Exists(Path.Combine(EnVar.AppDataPath, "ticket.dto")));
        }

        [Fact]
        public async Task CheckTicketWithoutATicketIsRefused()
        {
            LicenceStandIn.Start();
            Company.Create();
            // No ticket has been saved in this test, so the check must fail with the
            // session-not-found message.
            var result = await LicenseHelper.CheckTicketAsync();
            Assert.False(result.success);
            Assert.Equal("Login session not found", result.message);
        }

        [Fact]
        public async Task CheckSubscriptionRefusesAnExpiredSubscription()
        {
            LicenceStandIn.Start();
            Company.Create();
            // A validity date one day before now must be refused with the expired message.
            SaveSubscription(DateTime.Now.AddDays(-1));
            var result = await LicenseHelper.CheckSubscriptionAsync();
            Assert.False(result.success);
            Assert.StartsWith("Your subscription has expired.", result.message);
        }

        [Fact]
        public async Task CheckSubscriptionKeepsTheNearExpiryWarning()
        {
            LicenceStandIn.Start();
            Company.Create();
            // A validity four days ahead must still succeed, with the warning naming 3 day(s).
            SaveSubscription(DateTime.Now.AddDays(4));
            var result = await LicenseHelper.CheckSubscriptionAsync();
            Assert.True(result.success);
            Assert.StartsWith("Your subscription is set to expire in next 3 day(s).", result.message);
        }

        [Fact]
        public void UpgradeOfACurrentCompanyFileKeepsItsVersion()
        {
            Company.Create();
            // On a file just created, the upgrade must succeed, with its message shown if it
            // fails. The single stored DbVersion must then equal DbOperations.DbVersion.
            Assert.True(DbOperations.UpgradeDatabase(out string message), message);
            using (var app = new AppDbContext())
                Assert.Equal(DbOperations.DbVersion, app.AppConfigs.Single().DbVersion);
        }

        // The subscription as a download saves it, in the data folder.
        static void SaveSubscription(DateTime validTill)
        {
            // Serializes a SubscriptionDTO with Newtonsoft.Json to license.dto under
            // EnVar.AppDataPath, setting only the client name, the validity date and the trial
            // flag.
            File.WriteAllText(Path.Combine(EnVar.AppDataPath, "license.dto"),
                JsonConvert.SerializeObject(new LicenseHelper.SubscriptionDTO { clientname = "Acme", validtill = validTill, istrial = true }));
        }
    }
}
