/*
 * Checks that revising one salary component at a later date keeps the unchanged components active.
 * The test seeds a period, an employee and two components at one start date. It then carries the
 * salary forward to a later date, edits one carried row and calls SetActiveSalaries for the
 * period. Each step opens its own AppDbContext, and the final context reads back which rows are
 * active.
 */
using System;
using System.Linq;
using lorvonex.Classes;
using lorvonex.Models;
using Xunit;

namespace lorvonex.Tests
{
    public class TransactionTests
    {
        [Fact]
        public void SalaryUpdateAtALaterDateKeepsTheOtherComponentsActive()
        {
            Company.Create();
            int empId, periodId;
            var april = new DateTime(2024, 4, 1);
            var may = new DateTime(2024, 5, 10);
            using (var app = new AppDbContext())
            {
                var period = app.Periods.Add(new Period { Name = "May-2024", DateStart = new DateTime(2024, 5, 1), DateEnd = new DateTime(2024, 5, 31) });
                var emp = app.Employees.Add(new Employee { EmployeeCode = "E1", IsActive = true, FirstName = "A", LastName = "B", DisplayName = "A B", Gender = "M",
                    DateOfJoining = april, DateOfConfirmation = april, DateOfBirth = new DateTime(1990, 1, 1) });
                // This save assigns the employee and period ids that the salary rows and the later
                // helper calls use.
                app.SaveChanges();
                empId = emp.Id;
                periodId = period.Id;
                // Two components, 1 at 1000 and 2 at 400, start at the earlier date and are both
                // marked active.
                app.Salaries.Add(new Salary { EmployeeId = empId, StartDate = april, ComponentId = 1, Amount = 1000, IsActive = true });
                app.Salaries.Add(new Salary { EmployeeId = empId, StartDate = april, ComponentId = 2, Amount = 400, IsActive = true });
                app.SaveChanges();
            }

            // The salary update starts the new date from the salary before it, then changes its one component there.
            DbFunctions.CarrySalaryForward(empId, may);
            using (var app = new AppDbContext())
            {
                // Single requires exactly one carried row for component 1 at the new date; its
                // amount goes from 1000 to 1200.
                app.Salaries.Single(a => a.EmployeeId == empId && a.StartDate == may && a.ComponentId == 1).Amount = 1200;
                app.SaveChanges();
            }
            // Recomputes the active flags for the period that contains the new start date.
            DbFunctions.SetActiveSalaries(periodId);

            using (var app = new AppDbContext())
            {
                var active = app.Salaries.Where(a => a.EmployeeId == empId && a.IsActive).ToList();
                // Every active row must start at the new date. Component 1 must show the edited
                // 1200, and component 2 the carried 400.
                Assert.All(active, a => Assert.Equal(may, a.StartDate));
                Assert.Equal(1200, active.Single(a => a.ComponentId == 1).Amount);
                Assert.Equal(400, active.Single(a => a.ComponentId == 2).Amount);
            }
        }
    }
}
