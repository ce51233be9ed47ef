/*
 * Checks the master data that a new company starts with: one default of each master, professional
 * tax slabs whose states are all in the state list, and income tax rates for a single financial
 * year. Each test creates a company and then only reads from it.
 */
using System;
using System.Linq;
using lorvonex.Models;
using Xunit;

namespace lorvonex.Tests
{
    public class MastersTests
    {
        [Fact]
        public void NewCompanyHasOneDefaultOfEachMaster()
        {
            Company.Create();
            using (var app = new AppDbContext())
            {
                var location = app.Locations.Single();
                Assert.Equal("Default Location", location.Name);
                // The default location takes the state passed to CreateNewCompany by
                // Company.Create, and starts with no statutory deduction applicable.
                Assert.Equal("Karnataka", location.StateName);
                Assert.False(location.ESIApplicable || location.PFApplicable || location.PTaxApplicable || location.ITaxApplicable);
                Assert.Equal("Default Department", app.Departments.Single().Name);
                Assert.Equal("Default Cost Center", app.CostCenters.Single().Name);
                var grade = app.Grades.Single();
                Assert.Equal("Default Grade", grade.Name);
                var designation = app.Designations.Single();
                Assert.Equal("Default Designation", designation.Name);
                // The default designation belongs to the default grade.
                Assert.Equal(grade.Id, designation.GradeId);
                var shift = app.Shifts.Single();
                // The default shift runs from 09:00 to 18:00. The fields are shorts, so the
                // expected values are cast to short; a boxed int would not equal a boxed short in
                // this object-array comparison.
                Assert.Equal(new object[] { "Default Shift", (short)9, (short)0, (short)18, (short)0, true },
                    new object[] { shift.Name, shift.StartHH, shift.StartMM, shift.EndHH, shift.EndMM, shift.IsDefault });
            }
        }

        [Fact]
        public void ProfessionalTaxSlabsStandUnderStatesOfTheStateList()
        {
            Company.Create();
            using (var app = new AppDbContext())
            {
                var states = app.IndianStates.Select(a => a.Name).ToList();
                Assert.Contains("Karnataka", states);
                // Except leaves the slab states that are missing from the state list, and the test
                // expects none of them.
                Assert.Empty(app.ProfTaxRates.Select(a => a.StateName).Distinct().ToList().Except(states));
                // the slabs the setup window lists for a state and effective date, and the one a salary falls in
                var date = new DateTime(2017, 4, 1);
                // These are the slabs for one state and one effective date; for Chhattisgarh from
                // 1 April 2017 the seed holds five.
                var slabs = app.ProfTaxRates.Where(a => a.StateName == "Chhattisgarh" && a.StartDate == date).ToList();
                Assert.Equal(5, slabs.Count);
                // A salary of 12000 must fall inside exactly one Karnataka slab, since Single
                // throws on none or on two. The amount of that slab is 150.
                Assert.Equal(150, app.ProfTaxRates.Single(a => a.StateName == "Karnataka" && a.LimitFrom <= 12000 && a.LimitTo >= 12000).Amount);
            }
        }

        [Fact]
        public void IncomeTaxRatesReadBackForTheirFinancialYear()
        {
            Company.Create();
            using (var app = new AppDbContext())
            {
                var fyEndDate = new DateTime(2021, 3, 31);
                // Distinct().Single() shows that every seeded rate belongs to the year ending 31
                // March 2021.
                Assert.Equal(fyEndDate, app.IncomeTaxRates.Select(r => r.FyEndDate).Distinct().Single());
                var rates = app.IncomeTaxRates.Where(r => r.FyEndDate == fyEndDate).ToList();
                Assert.Equal(14, rates.Count);
                // The regular, non-Alternate rates fall into the three categories J, S1 and S2.
                // Among the alternate rates, six are for category J.
                Assert.Equal(new[] { "J", "S1", "S2" }, rates.Where(r => !r.Alternate).Select(r => r.Category).Distinct().OrderBy(c => c));
                Assert.Equal(6, rates.Count(r => r.Alternate && r.Category == "J"));
                var top = rates.Single(r => !r.Alternate && r.Category == "S1" && r.Above == 1000001);
                // The top S1 slab takes a fixed 110000 plus 30 percent. The expected values are an
                // int and a decimal, matching the types of FixedAmount and Percent.
                Assert.Equal(new object[] { 110000, 30m }, new object[] { top.FixedAmount, top.Percent });
            }
        }
    }
}
