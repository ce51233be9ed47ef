/*
 * Runs PayrollRun over seeded periods and checks what it writes: month summaries, salary rows,
 * ESI, PF and professional tax computations, and leave summaries. Setup gives each test one
 * employee on a salary, with the statutory rates and components switched on. Each test then adds
 * attendance, loans, periods or leave rules and calls new PayrollRun(periodId, callback).Run(null)
 * for each period. It reads the results back through a fresh context. Period 1 is the April 2024
 * period made with the company.
 */
using System;
using System.Linq;
using lorvonex.Classes;
using lorvonex.Models;
using Xunit;

namespace lorvonex.Tests
{
    public class PayrollRunTests
    {
        /// <summary>A company (period Apr-2024, Sundays off) whose location has ESI and PF, with active ESI, PF and PT rates, BASIC under PF
        /// and BASIC+HRA under ESI and PT, and one employee on a fixed salary.</summary>
        private static int Setup(decimal basic, decimal hra, DateTime joined, string defaultAttendance = "P")
        {
            Company.Create();
            using (var db = new AppDbContext())
            {
                // The Ids of 1 used here and for the work profile are the single default masters
                // of a new company: location, department, designation, cost centre and shift.
                var location = db.Locations.Find(1);
                location.ESIApplicable = location.PFApplicable = true;
                db.EsiRates.First().IsActive = true;
                db.PfRates.First().IsActive = true;
                db.ProfTaxRates.Where(a => a.StateName == "Karnataka" || a.StateName == "Maharashtra").ToList().ForEach(a => a.IsActive = true);
                // Days that have no punch, capture or week off take this attendance. It is "P" by
                // default, while the proration test passes "A".
                db.AttendanceSettings.First().DefaultAttendance = defaultAttendance;
                db.PfComponents.Add(new PfComponent { ComponentId = 1 });
                db.EsiComponents.AddRange(new[] { new EsiComponent { ComponentId = 1 }, new EsiComponent { ComponentId = 2 } });
                db.ProfTaxComponents.AddRange(new[] { new ProfTaxComponent { ComponentId = 1 }, new ProfTaxComponent { ComponentId = 2 } });
                // The employee is saved first so that its Id exists for the work profile and
                // salary rows added after it.
                var emp = new Employee { EmployeeCode = "E1", FirstName = "Asha", LastName = "Rao", DisplayName = "Asha Rao", Gender = "F", IsActive = true,
                    DateOfBirth = new DateTime(1990, 1, 1), DateOfJoining = joined, DateOfConfirmation = joined };
                db.Employees.Add(emp);
                db.SaveChanges();
                db.WorkProfiles.Add(new WorkProfile { EmployeeId = emp.Id, StartDate = joined, LocationId = 1, DepartmentId = 1, DesignationId = 1, CostCenterId = 1, ShiftId = 1, IsActive = true });
                db.Salaries.Add(new Salary { EmployeeId = emp.Id, StartDate = joined, ComponentId = 1, Amount = basic, IsActive = true });
                // With hra of 0, no HRA row is added at all, so those tests work on BASIC alone.
                if (hra > 0) db.Salaries.Add(new Salary { EmployeeId = emp.Id, StartDate = joined, ComponentId = 2, Amount = hra, IsActive = true });
                db.SaveChanges();
                return emp.Id;
            }
        }

        /// <summary>
        /// Sums one component for the employee in period 1. DefaultIfEmpty(0) gives 0 instead of
        /// throwing when no row exists.
        /// </summary>
        private static decimal Earned(AppDbContext db, int empId, int componentId) =>
            db.MonthSalaries.Where(a => a.PeriodId == 1 && a.EmployeeId == empId && a.ComponentId == componentId).Select(a => a.Amount).DefaultIfEmpty(0).Sum();

        [Fact]
        public void RunComputesThePeriodAndASecondRunReplacesIt()
        {
            var empId = Setup(10000, 5000, new DateTime(2020, 1, 1));
            using (var db = new AppDbContext())
            {
                // 2 and 3 April are captured with attendance 2, which the summary below counts as
                // the two absents.
                db.AttendanceCaptures.Add(new AttendanceCapture { EmployeeId = empId, Date = new DateTime(2024, 4, 2), AttendanceId1 = 2 });
                db.AttendanceCaptures.Add(new AttendanceCapture { EmployeeId = empId, Date = new DateTime(2024, 4, 3), AttendanceId1 = 2 });
                db.Deductions.Add(new Deduction { Name = "CANTEEN", Alias = "CNT", DedType = "F", IsActive = true, FixedAmount = 500 });
                db.SaveChanges();
            }

            // The step callback receives each PayrollRun.Step as the run reaches it. The second
            // run passes null, so steps holds only the first run's steps.
            var steps = new System.Collections.Generic.List<PayrollRun.Step>();
            Assert.True(new PayrollRun(1, steps.Add).Run(null));
            // A second run over the same period. The single summary, the single computation rows
            // and the count of 6 below are read after both runs, so the second run's rows replace
            // the first run's.
            Assert.True(new PayrollRun(1, null).Run(null));

            // Every Step value except TimeSlotsFailed, in the order that Enum.GetValues returns
            // them.
            Assert.Equal(Enum.GetValues<PayrollRun.Step>().Where(a => a != PayrollRun.Step.TimeSlotsFailed), steps);
            using (var db = new AppDbContext())
            {
                var summary = db.MonthSummaries.Single(a => a.PeriodId == 1);
                // April has 30 days and four Sundays (7, 14, 21 and 28). With 2 absents that
                // leaves 30 − 4 − 2 = 24 presents, and 24 presents + 4 week offs = 28 paid days.
                Assert.Equal((30M, 28M, 24M, 2M, 4M), (summary.TotalDays, summary.PaidDays, summary.Presents, summary.Absents, summary.WeekOffs));
                // Prorated on paid days: 10000 × 28 / 30 = 9333.33 for BASIC, and 5000 × 28 / 30 =
                // 4666.67 for HRA.
                Assert.Equal(9333.33M, Earned(db, empId, 1));
                Assert.Equal(4666.67M, Earned(db, empId, 2));
                // Two earnings plus four deductions: ESI, PF, professional tax and the fixed
                // canteen deduction.
                Assert.Equal(6, db.MonthSalaries.Count(a => a.PeriodId == 1));

                var esi = db.EsiComputations.Single();
                // ESI wages are BASIC plus HRA as earned, 14000, with 28 days paid. 105 and 455
                // are 0.75 % and 3.25 % of 14000.
                Assert.Equal((14000, (short)28, 105, 455), (esi.Wages, esi.DaysPaid, esi.EmployeeContribution, esi.EmployerContribution));
                var pf = db.PfComputations.Single();
                // PF wages are earned BASIC in whole units, 9333. The employee's 12 % gives 1120.
                // The pension share is 8.33 %, 777, and the employer keeps the rest, 1120 − 777 =
                // 343. The two absents are the 2 non-contributing days.
                Assert.Equal((9333, 1120, 343, 777, 2), (pf.PfWages, pf.EmployeeAmount, pf.EmployerAmount, pf.PensionAmount, pf.NcpDays));
                var pt = db.ProfTaxComputations.Single();
                // The Karnataka slab for a salary of 14000 is 150.
                Assert.Equal(("Karnataka", 14000, 150), (pt.StateName, pt.Salary, pt.Deduction));

                // 105 + 1120 + 150 + 500 = 1875 in deductions, and 14000 − 1875 = 12125 net.
                Assert.Equal((14000M, 1875M, 12125M), (summary.EarnedAmount, summary.DeductionAmount, summary.NetAmount));
            }
        }

        [Fact]
        public void PfWagesAreCappedWithoutTheLoanOrASeniorsPensionAndEsiSkipsWagesOverTheCeiling()
        {
            // A member of 64 (senior age 58, senior pension 0 %) who is paid out a loan in the period, its first
            // installment due at the period's end (the loan window saves the installments, not the disbursal).
            var empId = Setup(30000, 0, new DateTime(2020, 1, 1));
            int loanDedId;
            using (var db = new AppDbContext())
            {
                var rate = db.PfRates.First();
                // Every PF wage ceiling is set to 15000, half of the 30000 BASIC.
                rate.EmployeePfMaxSalary = rate.EmployerPfMaxSalary = rate.EmployerPensionMaxSalary = rate.EdliMaxSalary = 15000;
                // Born in 1960, the employee is 64 in April 2024.
                db.Employees.Find(empId).DateOfBirth = new DateTime(1960, 1, 1);
                var loanDed = db.Deductions.Single(a => a.SysCode == "LOAN");
                loanDed.IsActive = true;
                loanDedId = loanDed.Id;
                // A loan of 50000 paid out on 10 April, with two installments of 25000 due on 30
                // April and 30 May.
                var loan = db.Loans.Add(new Loan { EmployeeId = empId, LoanAmount = 50000, InterestMethod = "Z", PaymentDate = new DateTime(2024, 4, 10), DeductionStartDate = new DateTime(2024, 4, 30) });
                db.SaveChanges();
                foreach (var date in new[] { new DateTime(2024, 4, 30), new DateTime(2024, 5, 30) })
                    db.LoanDeductions.Add(new LoanDeduction { LoanId = loan.Id, EmployeeId = empId, DeductionDate = date, Principal = 25000, Amount = 25000 });
                db.SaveChanges();
            }

            new PayrollRun(1, null).Run(null);

            using (var db = new AppDbContext())
            {
                var pf = db.PfComputations.Single();
                // Gross wages are the 30000 BASIC alone; the loan paid out is not counted in them.
                // PF and EDLI wages are capped at 15000, and 12 % of that gives 1800 for each
                // side. Pension wages and pension are 0 for this senior, so none of the employer's
                // 1800 goes to pension.
                Assert.Equal((30000, 15000, 1800, 1800, 15000, 0, 0), (pf.GrossWages, pf.PfWages, pf.EmployeeAmount, pf.EmployerAmount, pf.EdliWages, pf.PensionWages, pf.PensionAmount));
                // No ESI row, because wages of 30000 lie above the ESI ceiling.
                Assert.Empty(db.EsiComputations);
                // Only the installment due on 30 April falls in the period, so 25000 is deducted.
                Assert.Equal(25000, db.MonthSalaries.Single(a => a.PeriodId == 1 && a.DeductionId == loanDedId).Amount);
            }
        }

        [Fact]
        public void ProfessionalTaxTakesTheSlabOfThePeriodsMonth()
        {
            var empId = Setup(12000, 0, new DateTime(2020, 1, 1));
            using (var db = new AppDbContext())
            {
                // The location moves to Maharashtra, and a March 2025 period is added as period 2.
                db.Locations.Find(1).StateName = "Maharashtra";
                db.Periods.Add(new Period { Name = "Mar-2025", DateStart = new DateTime(2025, 3, 1), DateEnd = new DateTime(2025, 3, 31), IsActive = true });
                db.SaveChanges();
            }

            new PayrollRun(1, null).Run(null);
            new PayrollRun(2, null).Run(null);

            using (var db = new AppDbContext())
            {
                // The salary is 12000 in both periods, yet the deduction is 200 for April 2024 and
                // 300 for March 2025.
                Assert.Equal(200, db.ProfTaxComputations.Single(a => a.PeriodId == 1).Deduction);
                Assert.Equal(300, db.ProfTaxComputations.Single(a => a.PeriodId == 2).Deduction);
            }
        }

        [Fact]
        public void FixedSalaryIsProratedOnPaidDaysFromPunchesHalfDaysAndJoining()
        {
            // Joined on 16-Apr: 15 days in service, Sundays 21 and 28 off; with "present if any punch" off, a day punched for
            // the minimum in-office minutes is present and one punched for less is not, a half day counts 0.5,
            // every other day takes the default attendance (absent).
            var empId = Setup(30000, 0, new DateTime(2024, 4, 16), "A");
            using (var db = new AppDbContext())
            {
                // With "present if any punch" off, a punched day counts as present only if its
                // in-office minutes reach 540.
                db.AttendanceSettings.First().PresentIfPunchFound = false;
                db.AttendanceSettings.First().MinPresentMinutes = 540;
                // Punches from 09:00 to 18:30 on 16 April give 570 minutes, enough for a present.
                db.AttendancePunches.Add(new AttendancePunch { EmployeeId = empId, TimeStamp = new DateTime(2024, 4, 16, 9, 0, 0) });
                db.AttendancePunches.Add(new AttendancePunch { EmployeeId = empId, TimeStamp = new DateTime(2024, 4, 16, 18, 30, 0) });
                // Punches from 09:00 to 09:05 on 18 April give 5 minutes, so that day is not
                // present.
                db.AttendancePunches.Add(new AttendancePunch { EmployeeId = empId, TimeStamp = new DateTime(2024, 4, 18, 9, 0, 0) });
                db.AttendancePunches.Add(new AttendancePunch { EmployeeId = empId, TimeStamp = new DateTime(2024, 4, 18, 9, 5, 0) });
                // 17 April is captured as a half day with attendance 1 and attendance 2, counting
                // 0.5 present and 0.5 absent.
                db.AttendanceCaptures.Add(new AttendanceCapture { EmployeeId = empId, Date = new DateTime(2024, 4, 17), AttendanceId1 = 1, AttendanceId2 = 2 });
                db.SaveChanges();
            }

            new PayrollRun(1, null).Run(null);

            using (var db = new AppDbContext())
            {
                var time = db.AttendanceTimeSummaries.Single(a => a.Date == new DateTime(2024, 4, 16));
                // In-office time is 570 minutes. Against the default 09:00 to 18:00 shift, the
                // test expects 0 early and 30 late minutes.
                Assert.Equal((570, 0, 30), (time.InMinutes, time.EarlyMinutes, time.LateMinutes));
                var summary = db.MonthSummaries.Single();
                // 16 to 30 April is 15 days, two of them Sundays. Presents are 1 + 0.5 = 1.5,
                // absents are 15 − 2 − 1.5 = 11.5, and paid days are 1.5 + 2 = 3.5.
                Assert.Equal((3.5M, 1.5M, 11.5M, 2M), (summary.PaidDays, summary.Presents, summary.Absents, summary.WeekOffs));
                // 30000 × 3.5 / 30 = 3500, prorated over all 30 days of April and not over the 15
                // days in service.
                Assert.Equal(3500M, Earned(db, empId, 1));
            }
        }

        [Fact]
        public void LeaveIsGrantedEncashedOnLeAndLapsedInTheirMonthsAndTheClosingCarriesOver()
        {
            // CL: 1.5 days granted when presents are more than 20, up to 2 days encashed on BASIC and what is left above 1 lapsed, both in April.
            var empId = Setup(30000, 0, new DateTime(2020, 1, 1));
            using (var db = new AppDbContext())
            {
                var cl = db.AttendanceTypes.Single(a => a.Alias == "CL");
                cl.IsBalance = cl.IsGrant = cl.IsEncash = cl.IsLapse = true;
                cl.GrantCondition = "P"; cl.GrantIfBaseMoreThan = true; cl.GrantBaseLimit = 20; cl.GrantCount = 1.5M;
                cl.EncashMonth = cl.LapseMonth = 4; cl.EncashLimit = 2; cl.LapseAbove = 1;
                db.AttendanceEncashComponents.Add(new AttendanceEncashComponent { AttendanceId = cl.Id, ComponentId = 1 });
                // A correction of 5 CL days in period 1, and 2 April captured as CL for the one
                // day taken.
                db.AttendanceCorrections.Add(new AttendanceCorrection { PeriodId = 1, EmployeeId = empId, AttendanceId = cl.Id, Days = 5 });
                db.AttendanceCaptures.Add(new AttendanceCapture { EmployeeId = empId, Date = new DateTime(2024, 4, 2), AttendanceId1 = cl.Id });
                // May is added as period 2 so that its opening can be checked against April's
                // closing.
                db.Periods.Add(new Period { Name = "May-2024", DateStart = new DateTime(2024, 5, 1), DateEnd = new DateTime(2024, 5, 31), IsActive = true });
                db.SaveChanges();
            }

            // April presents are 30 − 4 Sundays − 1 CL day = 25, which is more than 20, so CL is
            // granted.
            new PayrollRun(1, null).Run(null);
            new PayrollRun(2, null).Run(null);

            using (var db = new AppDbContext())
            {
                // April: 25 presents; balance 0 + 1.5 + 5 - 1 = 5.5, 2 encashed, 2.5 lapsed. May: 27 presents, nothing encashed.
                var april = db.AttendanceSummaries.Single(a => a.PeriodId == 1);
                // After encashing 2 and lapsing 2.5, the closing is 5.5 − 2 − 2.5 = 1, the
                // LapseAbove limit.
                Assert.Equal((0M, 1.5M, 1M, 5M, 2M, 2.5M, 1M), (april.Opening, april.Granted, april.Taken, april.Correction, april.Encashed, april.Lapsed, april.Closing));
                var may = db.AttendanceSummaries.Single(a => a.PeriodId == 2);
                // May opens with April's closing of 1 and grants 1.5, closing at 2.5. Nothing is
                // encashed or lapsed, because both are set for April only.
                Assert.Equal((1M, 1.5M, 0M, 0M, 2.5M), (may.Opening, may.Granted, may.Encashed, may.Lapsed, may.Closing));
                var leId = db.Components.Single(a => a.SysCode == "LE").Id;
                var le = db.MonthSalaries.Single(a => a.ComponentId == leId);
                // A single LE row, in April: 2 units at 1000, which is 30000 over April's 30 days,
                // for 2000.
                Assert.Equal((1, 1000M, 2M, 2000M), (le.PeriodId, le.Rate, le.Units, le.Amount));
            }
        }
    }
}
