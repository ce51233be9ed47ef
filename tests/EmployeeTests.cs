/*
 * Checks how DbFunctions picks the work profile and the salary rows in force for a period, and how
 * it steps to the next or previous employee working in a period. Each test creates a company whose
 * only period is April 2024 and adds employees with AddEmployee. It then calls the function under
 * test and reads the results back through a fresh AppDbContext.
 */
using System;
using System.Linq;
using lorvonex.Classes;
using lorvonex.Models;
using Xunit;

namespace lorvonex.Tests
{
    public class EmployeeTests
    {
        /// <summary>
        /// Saves each employee at once so that the caller gets its generated Id. Unless the caller
        /// says otherwise, the employee is active, joined on 1 January 2024 and has no exit date.
        /// </summary>
        private static Employee AddEmployee(AppDbContext app, string name, bool active = true, DateTime? joined = null, DateTime? exited = null)
        {
            var emp = app.Employees.Add(new Employee
            {
                EmployeeCode = "0", FirstName = name, LastName = "X", DisplayName = name + " X", Gender = "F", IsActive = active,
                DateOfJoining = joined ?? new DateTime(2024, 1, 1), DateOfExit = exited
            });
            app.SaveChanges();
            return emp;
        }

        [Fact]
        public void WorkProfileInForceIsTheLatestStartedByPeriodEnd()
        {
            Company.Create();
            int period, march, april, may, without;
            using (var app = new AppDbContext())
            {
                period = app.Periods.Single().Id;   // April 2024
                int emp = AddEmployee(app, "Asha").Id;
                without = AddEmployee(app, "NoProfile").Id;
                // Three profiles for one employee, starting 1 March, 10 April and 1 May. The
                // middle one is saved inactive and the other two active, so the call has to switch
                // every one of them.
                var m = app.WorkProfiles.Add(new WorkProfile { EmployeeId = emp, StartDate = new DateTime(2024, 3, 1), IsActive = true });
                var a = app.WorkProfiles.Add(new WorkProfile { EmployeeId = emp, StartDate = new DateTime(2024, 4, 10) });
                var n = app.WorkProfiles.Add(new WorkProfile { EmployeeId = emp, StartDate = new DateTime(2024, 5, 1), IsActive = true });
                app.SaveChanges();
                march = m.Id; april = a.Id; may = n.Id;
            }
            // The period ends on 30 April, so only the March and 10 April profiles have started by
            // then. The test expects only the latest, 10 April, left in force; the May profile is
            // switched off even though it was saved active.
            DbFunctions.SetActiveWorkProfiles(period);
            using (var app = new AppDbContext())
            {
                // Comparing Ids up to the May profile's Id limits this check to the three profiles
                // saved above. The profile made later for the second employee has a higher Id.
                Assert.Equal(new[] { april }, app.WorkProfiles.Where(w => w.IsActive && w.Id <= may).Select(w => w.Id).ToArray());
                // an employee without a profile gets one from the period start, in force
                var made = app.WorkProfiles.Single(w => w.EmployeeId == without);
                Assert.True(made.IsActive);
                Assert.Equal(new DateTime(2024, 4, 1), made.StartDate);
            }
        }

        [Fact]
        public void SalaryInForceIsTheLatestStartedByPeriodEnd()
        {
            Company.Create();
            int period, emp;
            using (var app = new AppDbContext())
            {
                period = app.Periods.Single().Id;   // April 2024
                emp = AddEmployee(app, "Ravi").Id;
                // Two components for each start date: 1 March, 15 April and 1 May. The April pair
                // is saved inactive and the others active.
                foreach (var start in new[] { new DateTime(2024, 3, 1), new DateTime(2024, 4, 15), new DateTime(2024, 5, 1) })
                {
                    app.Salaries.Add(new Salary { EmployeeId = emp, StartDate = start, ComponentId = 1, Amount = 1000, IsActive = start.Month != 4 });
                    app.Salaries.Add(new Salary { EmployeeId = emp, StartDate = start, ComponentId = 2, Amount = 500, IsActive = start.Month != 4 });
                }
                app.SaveChanges();
            }
            DbFunctions.SetActiveSalaries(period);
            using (var app = new AppDbContext())
            {
                var active = app.Salaries.Where(s => s.IsActive).ToList();
                Assert.Equal(2, active.Count);
                // 15 April is the latest start not after 30 April, so both of its components
                // become active and the other four rows do not.
                Assert.All(active, s => Assert.Equal(new DateTime(2024, 4, 15), s.StartDate));
            }
        }

        [Fact]
        public void NextAndPreviousEmployeeSkipThoseNotWorkingInThePeriod()
        {
            Company.Create();
            int first, last;
            using (var app = new AppDbContext())
            {
                // Five employees, all saved in this order, so the two checked here lie at either
                // end of the Id order.
                first = AddEmployee(app, "First").Id;
                AddEmployee(app, "Inactive", active: false);
                AddEmployee(app, "JoinsLater", joined: new DateTime(2024, 5, 1));
                AddEmployee(app, "LeftBefore", exited: new DateTime(2024, 3, 31));
                last = AddEmployee(app, "Last", exited: new DateTime(2024, 4, 20)).Id;
            }
            DateTime start = new DateTime(2024, 4, 1), end = new DateTime(2024, 4, 30);
            // Three employees lie between First and Last. One is inactive, one joins in May after
            // the period, and one left on 31 March before it, so all three are skipped. Last left
            // on 20 April and still counts as working in April.
            Assert.Equal(last, DbFunctions.GetNextEmployee(first, start, end).Id);
            Assert.Equal(first, DbFunctions.GetPreviousEmployee(last, start, end).Id);
            // Past either end there is no one else who qualifies, and both functions return null.
            Assert.Null(DbFunctions.GetNextEmployee(last, start, end));
            Assert.Null(DbFunctions.GetPreviousEmployee(first, start, end));
        }

    }
}
