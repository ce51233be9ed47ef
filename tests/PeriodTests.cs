/*
 * Checks how DbFunctions finds periods. SetActivePeriod puts the company's period into EnVar, or
 * creates one for the current month when none exists. GetPreviousPeriod and GetNextPeriod step
 * between periods by start date.
 */
using System;
using System.Linq;
using lorvonex.Classes;
using lorvonex.Models;
using Xunit;

namespace lorvonex.Tests
{
    public class PeriodTests
    {
        [Fact]
        public void SetActivePeriodTakesThePeriodTheCompanyOpened()
        {
            Company.Create();
            // Clearing the Id first shows that SetActivePeriod is what sets it.
            EnVar.ActivePeriodId = 0;
            DbFunctions.SetActivePeriod();
            using (var app = new AppDbContext())
            {
                var period = app.Periods.Single();
                Assert.Equal(period.Id, EnVar.ActivePeriodId);
                Assert.Equal("Apr-2024", EnVar.ActivePeriodName);
            }
        }

        [Fact]
        public void SetActivePeriodCreatesTheCurrentMonthWhenThereIsNone()
        {
            Company.Create();
            using (var app = new AppDbContext())
            {
                // With every period removed, SetActivePeriod(true) has to create a period.
                app.Periods.RemoveRange(app.Periods);
                app.SaveChanges();
            }
            DbFunctions.SetActivePeriod(true);
            using (var app = new AppDbContext())
            {
                var period = app.Periods.Single();
                // The test expects the new period to start on the first of the current month and
                // be active. Its name is in yyyy-MM form, unlike the "Apr-2024" name given at
                // company creation.
                Assert.Equal(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1), period.DateStart);
                Assert.True(period.IsActive);
                Assert.Equal(period.Id, EnVar.ActivePeriodId);
                Assert.Equal(DateTime.Now.ToString("yyyy-MM"), EnVar.ActivePeriodName);
            }
        }

        [Fact]
        public void PreviousAndNextPeriodFollowTheStartDates()
        {
            Company.Create();
            int april, march, may;
            using (var app = new AppDbContext())
            {
                april = app.Periods.Single().Id;
                // March is saved after April, so it has a higher Id but an earlier start; the
                // expected results show that the order follows DateStart.
                var m = app.Periods.Add(new Period { Name = "Mar-2024", DateStart = new DateTime(2024, 3, 1), DateEnd = new DateTime(2024, 3, 31) });
                var n = app.Periods.Add(new Period { Name = "May-2024", DateStart = new DateTime(2024, 5, 1), DateEnd = new DateTime(2024, 5, 31) });
                app.SaveChanges();
                march = m.Id;
                may = n.Id;
            }
            Assert.Equal(march, DbFunctions.GetPreviousPeriod(april));
            Assert.Equal(may, DbFunctions.GetNextPeriod(april));
            // 0 means there is no period before the earliest one or after the latest one.
            Assert.Equal(0, DbFunctions.GetPreviousPeriod(march));
            Assert.Equal(0, DbFunctions.GetNextPeriod(may));
        }
    }
}
