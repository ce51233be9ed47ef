using System;
using System.Linq;
using lorvonex.Classes;
using lorvonex.Models;
using Xunit;

namespace lorvonex.Tests
{
    public class PayrollRunTests
    {
        /// <summary>A company (period Apr-2024, Sundays off) whose location has ESI, PF and PT, with active rates, BASIC under PF
        /// and BASIC+HRA under ESI and PT, and one employee on a fixed salary.</summary>
        private static int Setup(decimal basic, decimal hra, DateTime joined, string defaultAttendance = "P")
        {
            Company.Create();
            using (var db = new AppDbContext())
            {
                var location = db.Locations.Find(1);
                location.ESIApplicable = location.PFApplicable = location.PTaxApplicable = true;
                db.EsiRates.First().IsActive = true;
                db.PfRates.First().IsActive = true;
                db.ProfTaxRates.Where(a => a.StateName == "Karnataka" || a.StateName == "Maharashtra").ToList().ForEach(a => a.IsActive = true);
                db.AttendanceSettings.First().DefaultAttendance = defaultAttendance;
                db.PfComponents.Add(new PfComponent { ComponentId = 1 });
                db.EsiComponents.AddRange(new[] { new EsiComponent { ComponentId = 1 }, new EsiComponent { ComponentId = 2 } });
                db.ProfTaxComponents.AddRange(new[] { new ProfTaxComponent { ComponentId = 1 }, new ProfTaxComponent { ComponentId = 2 } });
                var emp = new Employee { EmployeeCode = "E1", FirstName = "Asha", LastName = "Rao", DisplayName = "Asha Rao", Gender = "F", IsActive = true,
                    DateOfBirth = new DateTime(1990, 1, 1), DateOfJoining = joined, DateOfConfirmation = joined };
                db.Employees.Add(emp);
                db.SaveChanges();
                db.WorkProfiles.Add(new WorkProfile { EmployeeId = emp.Id, StartDate = joined, LocationId = 1, DepartmentId = 1, DesignationId = 1, CostCenterId = 1, ShiftId = 1, IsActive = true });
                db.Salaries.Add(new Salary { EmployeeId = emp.Id, StartDate = joined, ComponentId = 1, Amount = basic, IsActive = true });
                if (hra > 0) db.Salaries.Add(new Salary { EmployeeId = emp.Id, StartDate = joined, ComponentId = 2, Amount = hra, IsActive = true });
                db.SaveChanges();
                return emp.Id;
            }
        }

        private static decimal Earned(AppDbContext db, int empId, int componentId) =>
            db.MonthSalaries.Where(a => a.PeriodId == 1 && a.EmployeeId == empId && a.ComponentId == componentId).Select(a => a.Amount).DefaultIfEmpty(0).Sum();

        [Fact]
        public void RunComputesThePeriodAndASecondRunReplacesIt()
        {
            var empId = Setup(10000, 5000, new DateTime(2020, 1, 1));
            using (var db = new AppDbContext())
            {
                db.AttendanceCaptures.Add(new AttendanceCapture { EmployeeId = empId, Date = new DateTime(2024, 4, 2), AttendanceId1 = 2 });
                db.AttendanceCaptures.Add(new AttendanceCapture { EmployeeId = empId, Date = new DateTime(2024, 4, 3), AttendanceId1 = 2 });
                db.Deductions.Add(new Deduction { Name = "CANTEEN", Alias = "CNT", DedType = "F", IsActive = true, FixedAmount = 500 });
                db.SaveChanges();
            }

            var steps = new System.Collections.Generic.List<PayrollRun.Step>();
            Assert.True(new PayrollRun(1, steps.Add).Run(null));
            Assert.True(new PayrollRun(1, null).Run(null));

            Assert.Equal(Enum.GetValues<PayrollRun.Step>().Where(a => a != PayrollRun.Step.TimeSlotsFailed), steps);
            using (var db = new AppDbContext())
            {
                var summary = db.MonthSummaries.Single(a => a.PeriodId == 1);
                Assert.Equal((30M, 28M, 24M, 2M, 4M), (summary.TotalDays, summary.PaidDays, summary.Presents, summary.Absents, summary.WeekOffs));
                Assert.Equal(9333.33M, Earned(db, empId, 1));
                Assert.Equal(4666.67M, Earned(db, empId, 2));
                Assert.Equal(6, db.MonthSalaries.Count(a => a.PeriodId == 1));

                var esi = db.EsiComputations.Single();
                Assert.Equal((14000, (short)28, 105, 455), (esi.Wages, esi.DaysPaid, esi.EmployeeContribution, esi.EmployerContribution));
                var pf = db.PfComputations.Single();
                Assert.Equal((9333, 1120, 343, 777, 2), (pf.PfWages, pf.EmployeeAmount, pf.EmployerAmount, pf.PensionAmount, pf.NcpDays));
                var pt = db.ProfTaxComputations.Single();
                Assert.Equal(("Karnataka", 14000, 150), (pt.StateName, pt.Salary, pt.Deduction));

                Assert.Equal((14000M, 1875M, 12125M), (summary.EarnedAmount, summary.DeductionAmount, summary.NetAmount));
            }
        }

        [Fact]
        public void PfWagesAreCappedAndEsiSkipsWagesOverTheCeiling()
        {
            Setup(30000, 0, new DateTime(2020, 1, 1));
            using (var db = new AppDbContext())
            {
                var rate = db.PfRates.First();
                rate.EmployeePfMaxSalary = rate.EmployerPfMaxSalary = rate.EmployerPensionMaxSalary = rate.EdliMaxSalary = 15000;
                db.SaveChanges();
            }

            new PayrollRun(1, null).Run(null);

            using (var db = new AppDbContext())
            {
                var pf = db.PfComputations.Single();
                Assert.Equal((30000, 15000, 1800, 551, 15000, 1250), (pf.GrossWages, pf.PfWages, pf.EmployeeAmount, pf.EmployerAmount, pf.PensionWages, pf.PensionAmount));
                Assert.Empty(db.EsiComputations);
            }
        }

        [Fact]
        public void ProfessionalTaxTakesTheSlabOfThePeriodsMonth()
        {
            var empId = Setup(12000, 0, new DateTime(2020, 1, 1));
            using (var db = new AppDbContext())
            {
                db.Locations.Find(1).StateName = "Maharashtra";
                db.Periods.Add(new Period { Name = "Mar-2025", DateStart = new DateTime(2025, 3, 1), DateEnd = new DateTime(2025, 3, 31), IsActive = true });
                db.SaveChanges();
            }

            new PayrollRun(1, null).Run(null);
            new PayrollRun(2, null).Run(null);

            using (var db = new AppDbContext())
            {
                Assert.Equal(200, db.ProfTaxComputations.Single(a => a.PeriodId == 1).Deduction);
                Assert.Equal(300, db.ProfTaxComputations.Single(a => a.PeriodId == 2).Deduction);
            }
        }

        [Fact]
        public void FixedSalaryIsProratedOnPaidDaysFromPunchesHalfDaysAndJoining()
        {
            // Joined on 16-Apr: 15 days in service, Sundays 21 and 28 off; a punched day is present, a half day counts 0.5,
            // every other day takes the default attendance (absent).
            var empId = Setup(30000, 0, new DateTime(2024, 4, 16), "A");
            using (var db = new AppDbContext())
            {
                db.AttendancePunches.Add(new AttendancePunch { EmployeeId = empId, TimeStamp = new DateTime(2024, 4, 16, 9, 0, 0) });
                db.AttendancePunches.Add(new AttendancePunch { EmployeeId = empId, TimeStamp = new DateTime(2024, 4, 16, 18, 30, 0) });
                db.AttendanceCaptures.Add(new AttendanceCapture { EmployeeId = empId, Date = new DateTime(2024, 4, 17), AttendanceId1 = 1, AttendanceId2 = 2 });
                db.SaveChanges();
            }

            new PayrollRun(1, null).Run(null);

            using (var db = new AppDbContext())
            {
                var time = db.AttendanceTimeSummaries.Single();
                Assert.Equal((570, 0, 30), (time.InMinutes, time.EarlyMinutes, time.LateMinutes));
                var summary = db.MonthSummaries.Single();
                Assert.Equal((3.5M, 1.5M, 11.5M, 2M), (summary.PaidDays, summary.Presents, summary.Absents, summary.WeekOffs));
                Assert.Equal(3500M, Earned(db, empId, 1));
            }
        }
    }
}
