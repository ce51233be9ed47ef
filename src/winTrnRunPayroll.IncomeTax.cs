/*
 * Projects each employee's income tax for the financial year that contains the window's current
 * payroll period, then books this month's share as a payroll deduction. A first, short-lived
 * context loads the year bounds, the "ITAX" deduction id and the component id lists that mark pay
 * as salary, perk, profit, basic, HRA, entertainment or exempt, and it counts the months left
 * after the current one. Each employee then gets a fresh context. In it, old computation rows for
 * the period are cleared and annual income is estimated from posted month salaries plus active
 * fixed salary times the remaining months. Exemptions, Chapter VI-A declarations and the rate slab
 * are then applied, and a numbered trail of IncomeTaxComputation rows is written. Those rows are
 * saved, and a second context adds the MonthSalary deduction row.
 */
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lorvonex
{
    public partial class winTrnRunPayroll : Window
    {

        /// <summary>
        /// Employees are handled one at a time, and each one's work ends in its own SaveChanges, so
        /// employees finished before an exception stay saved.
        /// </summary>
        private void IncomeTaxFy202021(List<EmployeeDTO> employees)
        {
            // Id of the deduction with SysCode "ITAX", or 0 if there is none. It is used to sum
            // tax already deducted this year and as the DeductionId of the new MonthSalary row.
            var DeductionId = 0;
            var FyStartDate = new DateTime();
            var FyEndDate = new DateTime();
            var PeriodIds = new List<int>();
            var FixedCompIds = new List<int>();
            var SalCompIds = new List<int>();
            var ExemptCompsIds = new List<int>();
            var ExemptAltSchemeCompsIds = new List<int>();
            var PerkCompIds = new List<int>();
            var ProfitCompIds = new List<int>();
            var BasicCompIds = new List<int>();
            var HraCompIds = new List<int>();
            var EntAllCompIds = new List<int>();
            var LocationIds = new List<int>();

            var PeriodPos = 0;
            using (var context = new AppDbContext())
            {
                // DefaultIfEmpty(0) makes the query return 0 instead of failing when no deduction
                // matches.
                DeductionId = (context.Deductions.Where(a => a.SysCode == "ITAX").Select(a => a.Id)).DefaultIfEmpty(0).FirstOrDefault();

                // The year runs from 1 April to 31 March. A period starting 15 Feb 2021 (month 2)
                // gives 1 Apr 2020 to 31 Mar 2021, and a period starting 10 Apr 2020 gives the
                // same year.
                FyStartDate = new DateTime(period.DateStart.Month > 3 ? period.DateStart.Year : period.DateStart.Year - 1, 4, 1);
                FyEndDate = new DateTime(period.DateStart.Month < 4 ? period.DateStart.Year : period.DateStart.Year + 1, 3, 31);

                // If no rate rows exist for this year end, nothing is computed, and earlier
                // computation rows for the period are left as they are.
                if (context.IncomeTaxRates.Where(a => a.FyEndDate == FyEndDate).Count() == 0)
                    return;

                // Employees whose location is not in this list are skipped in the loop below.
                LocationIds = context.Locations.Where(a => a.ITaxApplicable == true).Select(a => a.Id).ToList();
                if (LocationIds == null || LocationIds.Count == 0) return;

                // Periods whose start date falls in the year, including the current period, so
                // amounts already posted for it are counted through these ids.
                PeriodIds = context.Periods.Where(a => a.DateStart >= FyStartDate && a.DateStart <= FyEndDate).Select(a => a.Id).ToList();
                // Only active fixed ("F") components are projected forward from the Salaries
                // table. Variable pay counts only once it is posted.
                FixedCompIds = context.Components.Where(a => a.IsActive == true && a.CompType == "F").Select(a => a.Id).ToList();
                // Salary components are those flagged as neither perk nor profit.
                SalCompIds = context.IncomeTaxComponents.Where(a => a.Perk == false && a.Profit == false).Select(a => a.ComponentId).ToList();
                ExemptCompsIds = context.IncomeTaxComponents.Where(a => a.Exempt == true).Select(a => a.ComponentId).ToList();
                // These are the components exempt under the alternate scheme. The list above is
                // used under the normal scheme.
                ExemptAltSchemeCompsIds = context.IncomeTaxComponents.Where(a => a.ExemptAltScheme == true).Select(a => a.ComponentId).ToList();
                PerkCompIds = context.IncomeTaxComponents.Where(a => a.Perk == true).Select(a => a.ComponentId).ToList();
                ProfitCompIds = context.IncomeTaxComponents.Where(a => a.Profit == true).Select(a => a.ComponentId).ToList();
                BasicCompIds = context.IncomeTaxComponents.Where(a => a.Basic == true).Select(a => a.ComponentId).ToList();
                HraCompIds = context.IncomeTaxComponents.Where(a => a.Hra == true).Select(a => a.ComponentId).ToList();
                EntAllCompIds = context.IncomeTaxComponents.Where(a => a.EntAll == true).Select(a => a.ComponentId).ToList();

                // PeriodPos is the number of months left in the year after the current period,
                // taken from the period's end month: March gives 0, February 1, January 2,
                // December 3, and so on down to May 10. Any other month (April) gives 11. It
                // multiplies monthly fixed amounts to project the rest of the year, and PeriodPos
                // + 1 divides the tax still due.
                switch (period.DateEnd.Month)
                {
                    case 3: PeriodPos = 0; break;
                    case 2: PeriodPos = 1; break;
                    case 1: PeriodPos = 2; break;
                    case 12: PeriodPos = 3; break;
                    case 11: PeriodPos = 4; break;
                    case 10: PeriodPos = 5; break;
                    case 9: PeriodPos = 6; break;
                    case 8: PeriodPos = 7; break;
                    case 7: PeriodPos = 8; break;
                    case 6: PeriodPos = 9; break;
                    case 5: PeriodPos = 10; break;
                    default: PeriodPos = 11; break;
                }
            }

            foreach (var emp in employees)
            {
                using (var context = new AppDbContext())
                {
                    // Marks this employee's existing computation rows for the period for deletion,
                    // so a rerun does not duplicate them. The deletion takes effect only at the
                    // SaveChanges further down.
                    context.IncomeTaxComputations.RemoveRange(context.IncomeTaxComputations.Where(a => a.EmployeeId == emp.Id && a.PeriodId == this.period.Id).ToList());
                    // An employee skipped here never reaches SaveChanges in this context, so the
                    // removal above is not saved for them.
                    if (!LocationIds.Contains(emp.LocationId))
                    {
                        continue;
                    }

                    var AltScheme = false;
                    string code = IncomeTaxCodes.Code.ALT_SCHEME.ToString();

                    // The alternate scheme applies when the employee has an ALT_SCHEME declaration
                    // for this year with a positive amount. AsNoTracking is used because the row
                    // is only read.
                    var altSchemeDeclaration = context.IncomeTaxDeclarations.AsNoTracking().Where(a => a.EmployeeId == emp.Id && a.FyYearEnd == FyEndDate && a.Code == code).FirstOrDefault();
                    if (altSchemeDeclaration != null && altSchemeDeclaration.Amount > 0)
                        AltScheme = true;

                    // The category picks the rate slabs. "J" is the default, "S1" applies when the
                    // year end's year minus the birth year is over 60, and "S2" when it is over
                    // 80; for example, born 1959 with year end 2021 gives 62, so "S1". Only
                    // calendar years are compared, and the alternate scheme always uses "J".
                    var EmpCat = "J";
                    if (AltScheme == false)
                    {
                        if (FyEndDate.Year - emp.DateOfBirth.Year > 60) EmpCat = "S1";
                        if (FyEndDate.Year - emp.DateOfBirth.Year > 80) EmpCat = "S2";
                    }


                    // Re-reads the location from the database, so the employee goes on only if
                    // that location row exists and is marked applicable.
                    if (context.Locations.Where(a => a.Id == emp.LocationId && a.ITaxApplicable == true).Count() == 0)
                    {
                        continue;
                    }

                    // Year-to-date posted amounts across all periods of the year, split into
                    // salary, perk and profit by component id.
                    var SalaryMonth = (context.MonthSalaries.Where(a => a.EmployeeId == emp.Id && PeriodIds.Contains(a.PeriodId) && a.ComponentId != null && SalCompIds.Contains((int)a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum());
                    var PerkMonth = (context.MonthSalaries.Where(a => a.EmployeeId == emp.Id && PeriodIds.Contains(a.PeriodId) && a.ComponentId != null && PerkCompIds.Contains((int)a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum());
                    var ProfitMonth = (context.MonthSalaries.Where(a => a.EmployeeId == emp.Id && PeriodIds.Contains(a.PeriodId) && a.ComponentId != null && ProfitCompIds.Contains((int)a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum());
                    // Projects the remaining months with active fixed salary rows. For example, a
                    // fixed amount of 30000 in a period ending in December (PeriodPos 3) adds
                    // 90000.
                    if (PeriodPos > 0)
                    {
                        SalaryMonth += (context.Salaries.Where(a => a.EmployeeId == emp.Id && a.IsActive == true && SalCompIds.Contains(a.ComponentId) && FixedCompIds.Contains(a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum()) * PeriodPos;
                        PerkMonth += (context.Salaries.Where(a => a.EmployeeId == emp.Id && a.IsActive == true && PerkCompIds.Contains(a.ComponentId) && FixedCompIds.Contains(a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum()) * PeriodPos;
                        ProfitMonth += (context.Salaries.Where(a => a.EmployeeId == emp.Id && a.IsActive == true && ProfitCompIds.Contains(a.ComponentId) && FixedCompIds.Contains(a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum()) * PeriodPos;
                    }
                    // Income declared from a previous employer is added to salary, not to perks or
                    // profits.
                    SalaryMonth += context.IncomeTaxDeclarations.Where(a => a.EmployeeId == emp.Id && a.FyYearEnd == FyEndDate && a.Code == IncomeTaxCodes.Code.INC_PREV_EMP.ToString()).Select(a => a.Amount).DefaultIfEmpty(0).Sum();

                    // Detail lines use SubAmount and totals use Amount. The int casts drop any
                    // fractional part.
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 1, Description = "Salary u/s 171", SubAmount = (int)SalaryMonth });
                    if (PerkMonth > 0) context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 2, Description = "Salary u/s 172 (Perks)", SubAmount = (int)PerkMonth });
                    if (ProfitMonth > 0) context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 3, Description = "Salary u/s 171 (Profits)", SubAmount = (int)ProfitMonth });
                    // SalaryRunning carries the taxable figure through every step below: it is
                    // reduced by exemptions and deductions and increased by other income.
                    decimal SalaryRunning = SalaryMonth + PerkMonth + ProfitMonth;
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 4, Description = "Gross Salary", Amount = (int)SalaryRunning });

                    if (AltScheme == false)
                    {
                        // The standard deduction is capped at 50000 and can never exceed gross, so
                        // the running figure cannot go negative here. It is skipped under the
                        // alternate scheme.
                        var stdDedn = Math.Min(SalaryRunning, 50000);
                        context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 4, Description = "Standard Deduction", Amount = (int)stdDedn });
                        SalaryRunning -= stdDedn;
                    }

                    // Basic & HRA Part
                    var basicAmt = (context.MonthSalaries.Where(a => a.EmployeeId == emp.Id && PeriodIds.Contains(a.PeriodId) && a.ComponentId != null && BasicCompIds.Contains((int)a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum());
                    // Basic is projected under both schemes but is only used for the HRA
                    // exemption.
                    if (PeriodPos > 0) basicAmt += ((context.Salaries.Where(a => a.EmployeeId == emp.Id && a.IsActive == true && BasicCompIds.Contains(a.ComponentId) && FixedCompIds.Contains(a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum()) * (decimal)PeriodPos);

                    decimal exemptHRA = 0;
                    if (!AltScheme)
                    {
                        var hra = (context.MonthSalaries.Where(a => a.EmployeeId == emp.Id && PeriodIds.Contains(a.PeriodId) && a.ComponentId != null && HraCompIds.Contains((int)a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum());
                        if (PeriodPos > 0) hra += ((context.Salaries.Where(a => a.EmployeeId == emp.Id && a.IsActive == true && HraCompIds.Contains(a.ComponentId) && FixedCompIds.Contains(a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum()) * PeriodPos);

                        // Rent is summed as int? with a default of 0, so hraDiff is nullable and
                        // needs the cast when compared below.
                        var hraRent = (context.IncomeTaxDeclarations.Where(a => a.Code == IncomeTaxCodes.Code.RENTPAID.ToString() && a.FyYearEnd == FyEndDate && a.EmployeeId == emp.Id).Select(a => (int?)a.Amount).DefaultIfEmpty(0).Sum());
                        // The exempt HRA is the least of three amounts: rent above 10% of basic
                        // (floored at 0), 50% of basic for metro or 40% otherwise, and the HRA
                        // received. With basic 360000, HRA 144000, rent 180000 and a non-metro
                        // location, the three are 144000, 144000 and 144000, giving 144000.
                        var hraDiff = hraRent - (basicAmt * 0.1M);
                        if (hraDiff < 0) hraDiff = 0;

                        var hraDue = emp.LocationMetro ? (basicAmt * 0.5M) : (basicAmt * 0.4M);
                        exemptHRA = Math.Min(hraDue, hra);
                        exemptHRA = Math.Min(exemptHRA, (decimal)hraDiff);

                        // A row is written only when the exempt HRA is positive, which never
                        // happens under the alternate scheme because exemptHRA stays 0.
                        if (exemptHRA > 0) context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 5, Description = "Exempted HRA", SubAmount = (int)exemptHRA });
                    }

                    // Other Allowance Part
                    decimal exemptOther = 0;
                    // The exempt amount has the same posted-plus-projected shape under both
                    // schemes, but each scheme uses its own component list.
                    if (!AltScheme)
                    {
                        exemptOther = context.MonthSalaries.Where(a => a.EmployeeId == emp.Id && PeriodIds.Contains(a.PeriodId) && a.ComponentId != null && ExemptCompsIds.Contains((int)a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                        if (PeriodPos > 0) exemptOther = exemptOther + ((context.Salaries.Where(a => a.EmployeeId == emp.Id && a.IsActive == true && ExemptCompsIds.Contains(a.ComponentId) && FixedCompIds.Contains(a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum()) * PeriodPos);
                    }
                    else
                    {
                        exemptOther = context.MonthSalaries.Where(a => a.EmployeeId == emp.Id && PeriodIds.Contains(a.PeriodId) && a.ComponentId != null && ExemptAltSchemeCompsIds.Contains((int)a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                        if (PeriodPos > 0) exemptOther = exemptOther + ((context.Salaries.Where(a => a.EmployeeId == emp.Id && a.IsActive == true && ExemptAltSchemeCompsIds.Contains(a.ComponentId) && FixedCompIds.Contains(a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum()) * PeriodPos);
                    }


                    // Both exemptions are subtracted together. Under the alternate scheme,
                    // exemptHRA is always 0.
                    SalaryRunning -= exemptHRA + exemptOther;

                    if (exemptOther > 0) context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 6, Description = "Other Exempted Allowances", SubAmount = (int)exemptOther });

                    // Total exempt allowances
                    context.IncomeTaxComputations.AddRange(new List<IncomeTaxComputation>() {
                        { new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 7, Description = "Total Exempted Allowances", Amount = (int)(exemptHRA + exemptOther) } },
                        { new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 8, Description = "Net Salary", Amount = (int)SalaryRunning } }
                    });

                    // Under the normal scheme, this starts with the year-to-date entertainment
                    // allowance, and its fixed projection is added only inside the branch below.
                    // Under the alternate scheme it stays 0.
                    decimal exemptEA = AltScheme ? 0 : context.MonthSalaries.Where(a => a.EmployeeId == emp.Id && PeriodIds.Contains(a.PeriodId) && a.ComponentId != null && EntAllCompIds.Contains((int)a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum();

                    decimal profTax = 0;
                    if (!AltScheme)
                    {
                        // The "PTAX" deduction id is looked up again for each employee; it is 0
                        // when no such deduction exists.
                        var ProfTaxDedId = (context.Deductions.Where(a => a.SysCode == "PTAX").Select(a => a.Id).DefaultIfEmpty(0).FirstOrDefault());

                        profTax = context.MonthSalaries.Where(a => a.EmployeeId == emp.Id && PeriodIds.Contains(a.PeriodId) && a.DeductionId != null && a.DeductionId == ProfTaxDedId).Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                        if (PeriodPos > 0)
                        {
                            exemptEA += ((context.Salaries.Where(a => a.EmployeeId == emp.Id && a.IsActive == true && EntAllCompIds.Contains(a.ComponentId) && FixedCompIds.Contains(a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum()) * PeriodPos);

                            // Future professional tax is projected from the amount posted for the
                            // current period times the remaining months, not from the Salaries
                            // table.
                            profTax += context.MonthSalaries.Where(a => a.EmployeeId == emp.Id && a.PeriodId == this.period.Id && a.DeductionId != null && a.DeductionId == ProfTaxDedId).Select(a => a.Amount).DefaultIfEmpty(0).Sum() * PeriodPos;
                        }
                        context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 10, Description = "Professional Tax", Amount = (int)profTax });
                    }
                    // This row is written under both schemes and shows 0 under the alternate
                    // scheme.
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 9, Description = "Entertainment Allowance", Amount = (int)exemptEA });

                    // Entertainment allowance and professional tax are subtracted after the Net
                    // Salary row, so that row does not reflect them.
                    SalaryRunning -= exemptEA + profTax;

                    context.IncomeTaxComputations.AddRange(new List<IncomeTaxComputation>() {
                        { new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 11, Description = "Total Deductions", Amount = (int)(exemptEA + profTax) } },
                        { new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 12, Description = "Income Taxable under 'Salaries'", Amount = (int)SalaryRunning } }
                    });

                    // House property and other-source income come only from this year's
                    // declarations, and each defaults to 0.
                    var houseProp = (context.IncomeTaxDeclarations.Where(a => a.Code == IncomeTaxCodes.Code.INCHP.ToString() && a.FyYearEnd == FyEndDate && a.EmployeeId == emp.Id).Select(a => (int?)a.Amount).DefaultIfEmpty(0).Sum());
                    var otherInc = (context.IncomeTaxDeclarations.Where(a => a.Code == IncomeTaxCodes.Code.INCOTH.ToString() && a.FyYearEnd == FyEndDate && a.EmployeeId == emp.Id).Select(a => (int?)a.Amount).DefaultIfEmpty(0).Sum());

                    // After this addition, SalaryRunning is the gross taxable income shown at
                    // SerialNo 16.
                    SalaryRunning += (decimal)houseProp + (decimal)otherInc;

                    context.IncomeTaxComputations.AddRange(new List<IncomeTaxComputation>() {
                        { new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 13, Description = "Income from House Property", Amount = (int)houseProp } },
                        { new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 14, Description = "Income from Other Sources", Amount = (int)otherInc } },
                        { new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 15, Description = "Income Taxable under 'Other Incomes'", Amount = (int)(houseProp + otherInc) } },
                        { new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 16, Description = "Gross Taxable Income", Amount = (int)SalaryRunning } }
                    });

                    // 80C | PF Section
                    var PfEmployee = (context.PfComputations.Where(a => a.EmployeeId == emp.Id && PeriodIds.Contains(a.PeriodId)).Select(a => a.EmployeeAmount).DefaultIfEmpty(0).Sum());
                    // The employee's PF share is the year-to-date sum plus the current period's
                    // amount times the remaining months. In March nothing is projected because
                    // PeriodPos is 0.
                    PfEmployee += (context.PfComputations.Where(a => a.EmployeeId == emp.Id && a.PeriodId == this.period.Id).Select(a => a.EmployeeAmount).DefaultIfEmpty(0).Sum() * PeriodPos);

                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 17, Description = IncomeTaxCodes.GetName(IncomeTaxCodes.Code._80C_EPF), SubSubAmount = PfEmployee });

                    // Collects the capped Chapter VI-A amounts that are subtracted from income
                    // below.
                    int totalChapVIAded = 0;


                    // IncomeTax Declarations
                    foreach (var headItem in context.IncomeTaxDeductionLimits.AsNoTracking().Where(a => a.IsActive == true && string.IsNullOrEmpty(a.HeadCode) == false).ToList().DistinctBy(a => a.HeadCode))
                    {
                        // Each distinct head code groups several declaration codes under one
                        // shared limit. DistinctBy runs in memory after ToList. For the _80CX
                        // head, the PF share counts first, so with PF 60000, declarations of
                        // 120000 and a limit of 150000, the allowed amount is 150000.
                        int headItemTotalDec = headItem.HeadCode == IncomeTaxCodes.Code._80CX.ToString() ? PfEmployee : 0;
                        // Only positive declarations are listed, one row each, all under SerialNo
                        // 18.
                        foreach (var item in context.IncomeTaxDeclarations.Where(a => a.HeadCode == headItem.HeadCode && a.FyYearEnd == FyEndDate && a.EmployeeId == emp.Id && a.Amount > 0).ToList())
                        {
                            headItemTotalDec += item.Amount;
                            context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 18, Description = IncomeTaxCodes.NameFromString(item.Code), SubSubAmount = item.Amount });
                        }

                        // Limits are summed over matching rows. A result of 0 means the head is
                        // not capped.
                        var headItemAllowedLimit = context.IncomeTaxHeadLimits.Where(a => a.FyEndDate == FyEndDate && a.Code == headItem.HeadCode).Select(a => a.Limit).DefaultIfEmpty(0).Sum();
                        var amount = (headItemAllowedLimit > 0 && headItemTotalDec > headItemAllowedLimit) ? (int)headItemAllowedLimit : headItemTotalDec;
                        if (amount > 0) context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 18, Description = IncomeTaxCodes.NameFromString(headItem.HeadCode), SubSubAmount = headItemTotalDec, SubAmount = amount });
                        // Under the alternate scheme, head deductions are shown but not counted.
                        if (!AltScheme) totalChapVIAded += amount;
                    }

                    // Limit rows without a head code are capped one by one against their own
                    // Limit.
                    foreach (var item in context.IncomeTaxDeductionLimits.AsNoTracking().Where(a => a.IsActive == true && string.IsNullOrEmpty(a.HeadCode)).ToList())
                    {
                        var tot = context.IncomeTaxDeclarations.Where(a => a.FyYearEnd == FyEndDate && a.EmployeeId == emp.Id && a.Code == item.Code).Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                        var amount = (item.Limit > 0 && tot > item.Limit) ? item.Limit : tot;
                        if (amount > 0) context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 19, Description = IncomeTaxCodes.NameFromString(item.Code), SubSubAmount = tot, SubAmount = amount });

                        // Under the alternate scheme only _80CCD2 counts. Under the normal scheme
                        // every item counts.
                        if (item.Code == IncomeTaxCodes.Code._80CCD2.ToString() || !AltScheme)
                            totalChapVIAded += amount;

                    }

                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 20, Description = "Total Deductions under Chapter VI-A", Amount = totalChapVIAded });


                    // Deductions may exceed income, so the result is floored at 0.
                    SalaryRunning -= totalChapVIAded;
                    if (SalaryRunning < 0) SalaryRunning = 0;

                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 21, Description = "Net Taxable Income", Amount = (int)SalaryRunning });

                    // Picks the slab with the highest Above threshold that does not exceed income,
                    // for this year, scheme and category. Tax is FixedAmount plus the excess times
                    // Percent/100: a slab with Above 500000, FixedAmount 12500 and Percent 20
                    // gives 72500 on an income of 800000. With no slab, grossTax stays 0 and no
                    // Gross Tax row is written.
                    IncomeTaxRate slab = context.IncomeTaxRates.Where(a => a.FyEndDate == FyEndDate && a.Alternate == AltScheme && a.Category == EmpCat && a.Above <= SalaryRunning).OrderByDescending(a => a.Above).FirstOrDefault();
                    int grossTax = 0;
                    if (slab != null)
                    {
                        grossTax = (int)(slab.FixedAmount + (SalaryRunning - slab.Above) * slab.Percent / 100);
                        context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 22, Description = "Gross Tax", Amount = grossTax });
                    }

                    // A rebate of up to 12500 applies only when net taxable income is at most
                    // 500000. It never exceeds grossTax, so grossTax - rebate is never negative.
                    var rebate = (SalaryRunning <= 500000) ? Math.Min(grossTax, 12500) : 0;
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 23, Description = "Tax Rebate u/s 87A", Amount = rebate });

                    int surchargeAmt = 0;
                    // Surcharge is a share of the tax after rebate, by income band: over 50000000
                    // 37%, over 20000000 25%, over 10000000 15%, over 5000000 10%, otherwise none.
                    // The highest matching band wins.
                    if (SalaryRunning > 50000000) surchargeAmt = (int)((grossTax - rebate) * 0.37M);
                    else if (SalaryRunning > 20000000) surchargeAmt = (int)((grossTax - rebate) * 0.25M);
                    else if (SalaryRunning > 10000000) surchargeAmt = (int)((grossTax - rebate) * 0.15M);
                    else if (SalaryRunning > 5000000) surchargeAmt = (int)((grossTax - rebate) * 0.10M);

                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 24, Description = "Surcharge", Amount = surchargeAmt });

                    // Cess is 4% of the tax after rebate plus surcharge, truncated to int.
                    int cess = (int)((grossTax - rebate + surchargeAmt) * 0.04M);
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 25, Description = "Health & Education Cess", Amount = cess });

                    var netTax = (grossTax - rebate + surchargeAmt + cess);
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 26, Description = "Net Tax", Amount = netTax });

                    // Relief
                    var relief = (context.IncomeTaxDeclarations.Where(a => a.FyYearEnd == FyEndDate && a.EmployeeId == emp.Id && a.Code == IncomeTaxCodes.Code.RELIEF.ToString()).Select(a => a.Amount).DefaultIfEmpty(0).Sum());
                    // Declared relief is subtracted from net tax to give the yearly tax payable.
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 27, Description = IncomeTaxCodes.GetName(IncomeTaxCodes.Code.RELIEF), Amount = relief });

                    // Tax Payable Yearly
                    var incomeTax = netTax - relief;
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 28, Description = "Tax Payable", Amount = incomeTax });

                    // Tax already paid is every ITAX amount posted in the year's periods,
                    // including the current period if it is already posted, plus declared TDS from
                    // a previous employer.
                    var taxPaidMonth = (context.MonthSalaries.Where(a => PeriodIds.Contains(a.PeriodId) && a.EmployeeId == emp.Id && a.DeductionId != null && a.DeductionId == DeductionId).Select(a => a.Amount).DefaultIfEmpty(0).Sum());
                    taxPaidMonth += context.IncomeTaxDeclarations.Where(a => a.EmployeeId == emp.Id && a.FyYearEnd == FyEndDate && a.Code == IncomeTaxCodes.Code.TDS_PREV_EMP.ToString()).Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 29, Description = "Tax already deducted for current year", Amount = (int)taxPaidMonth });

                    // Tax Remaining
                    var taxRem = incomeTax - (int)taxPaidMonth;
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 30, Description = "Tax remaining to be deducted for current year", Amount = taxRem });

                    // The remaining tax is spread over the current month plus the remaining
                    // months, using integer division: 60000 in December (PeriodPos 3) gives 15000.
                    // One twelfth of the yearly surcharge and cess is then taken out and shown as
                    // separate lines.
                    var taxPerMonth = taxRem / (PeriodPos + 1);
                    taxPerMonth = taxPerMonth - surchargeAmt / 12 - cess / 12;
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 31, Description = "Income Tax deduction for the month", Amount = taxPerMonth });

                    var surchg = surchargeAmt / 12;
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 32, Description = "Surcharge", Amount = surchg });

                    var cessAmt = cess / 12;
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 33, Description = "Health & Education Cess @ 4%", Amount = cessAmt });

                    // Because the same twelfths are added back, this total equals taxRem /
                    // (PeriodPos + 1) exactly. The split only divides it into lines.
                    var monthlyDed = taxPerMonth + surchg + cessAmt;
                    context.IncomeTaxComputations.Add(new IncomeTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, SerialNo = 34, Description = "Total tax deduction for the month", Amount = monthlyDed });

                    // Net pay for the current period is posted components minus posted deductions.
                    // The deduction is capped at net pay and floored at 0, which also covers a
                    // negative taxRem. Both adjustments happen after the SerialNo 34 row is
                    // created, so that row can differ from the amount posted.
                    var netPay = (context.MonthSalaries.Where(a => a.PeriodId == this.period.Id && a.EmployeeId == emp.Id && a.ComponentId != null).Select(a => a.Amount).DefaultIfEmpty(0).Sum());
                    netPay -= (context.MonthSalaries.Where(a => a.PeriodId == this.period.Id && a.EmployeeId == emp.Id && a.DeductionId != null).Select(a => a.Amount).DefaultIfEmpty(0).Sum());
                    if (monthlyDed > netPay) monthlyDed = (int)netPay;
                    if (monthlyDed < 0) monthlyDed = 0;
                    // Saves the deletions and all computation rows for this employee together.
                    context.SaveChanges();

                    using (var context1 = new AppDbContext())
                    {
                        // The monthly tax is posted in a separate context as a single unit at the
                        // final rate, so Amount equals Rate.
                        context1.MonthSalaries.Add(new MonthSalary { PeriodId = period.Id, EmployeeId = emp.Id, DeductionId = DeductionId, Rate = monthlyDed, Units = 1, Amount = monthlyDed });
                        context1.SaveChanges();
                    }
                }
            }
        }
    }
}
