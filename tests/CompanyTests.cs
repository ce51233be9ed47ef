/*
 * Checks that a new company file holds the expected tables and a single configuration row, that a
 * company without a name is refused with a message, and that Logger.LogIt stores a row carrying
 * the logged-in user's name.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using lorvonex.Classes;
using lorvonex.Models;
using Xunit;

namespace lorvonex.Tests
{
    public class CompanyTests
    {
        [Fact]
        public void NewCompanyFileHoldsItsTablesAndConfig()
        {
            Company.Create("Acme Payroll");
            using (var conn = new SQLiteConnection("data source=" + EnVar.DbFilePath + ";Version=3;"))
            {
                conn.Open();
                // Counts how many of the five named tables appear in sqlite_master; SQLite returns
                // COUNT(*) as a long, hence 5L below.
                var cmd = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name IN ('Employees','Salaries','MonthSummaries','PfComputations','IncomeTaxRates')", conn);
                Assert.Equal(5L, cmd.ExecuteScalar());
            }
            using (var app = new AppDbContext())
            {
                var config = app.AppConfigs.Single();
                Assert.Equal("Acme Payroll", config.CompanyName);
                Assert.Equal(DbOperations.DbVersion, config.DbVersion);
            }
        }

        [Fact]
        public void CompanyWithoutNameIsRefused()
        {
            // This test makes no company first; it expects the empty name alone to return false
            // with this message.
            Assert.False(DbOperations.CreateNewCompany("", "", "", "", "Karnataka", DateTime.Today, DateTime.Today, out string message));
            Assert.Equal("Please specify company name.", message);
        }

        [Fact]
        public void LogItWritesAnAppLogsRow()
        {
            Company.Create();
            Logger.LogIt("info", "payroll run");
            using (var app = new AppDbContext())
            {
                var log = app.AppLogs.Single();
                Assert.Equal("payroll run", log.LogDescription);
                // "admin" is the username that Company.Create puts in EnVar.loginuser.
                Assert.Equal("admin", log.Username);
            }
        }
    }
}
