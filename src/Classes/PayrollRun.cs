/*
 * Computes one payroll period for the employees in service and stores every result through a new
 * AppDbContext opened for each step. Run fixes the order of the steps: it generates punch slots
 * for each day, deletes the period's earlier results, loads the Employees list, then builds daily
 * time summaries, attendance day counts, leave and month summaries, earnings, deductions, ESI, PF,
 * professional tax, the caller's income tax action and the final totals. Later steps read rows
 * that earlier steps saved, so the order matters: deductions, ESI, PF and PT read the
 * MonthSalaries from CalculateSalary, and CalculateSalary reads the encashed leave that
 * SummarizeAttendance saved. The Employees list, with PaidDays set by PrepareAttendance, is the
 * in-memory state that the steps share.
 */
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lorvonex.Classes
{
    /// <summary>
    /// Runs the payroll of one period: time data, attendance, salary, deductions, ESI, PF, professional tax,
    /// income tax (handed in by the caller) and the month summaries. A run first removes the period's earlier results.
    /// </summary>
    public class PayrollRun
    {
        /// <summary>
        /// Run reports each value to the progress callback just before that step starts.
        /// TimeSlotsFailed is reported only when punch slot generation fails, and Run then stops.
        /// </summary>
        public enum Step
        {
            PreparingTimeData, TimeSlotsFailed, PreparingAttendance, SummarizingAttendance, CalculatingSalary, CalculatingDeductions,
            CalculatingEsi, CalculatingPf, CalculatingProfessionalTax, CalculatingIncomeTax, Finalizing, Finished
        }

        /// <summary>
        /// In-memory snapshot of one employee for the current run. LoadEmployees fills it, except
        /// PaidDays, which PrepareAttendance sets; the salary, ESI and PF steps read both day
        /// counts.
        /// </summary>
        public class RunEmployee
        {
            public int Id;
            public string Name;
            public string Gender;
            public DateTime DateOfBirth;
            public DateTime DateOfJoining;
            public DateTime? DateOfExit;
            public int DepartmentId;
            public int LocationId;
            public bool LocationMetro;
            public string LocationState;
            public bool EsiApplicable;
            public bool PfApplicable;
            public int ShiftId;
            /// <summary>
            /// Calendar days of the period, end day included, and the same for every employee. Days
            /// outside the employee's service still count here, so they end up as unpaid days.
            /// </summary>
            public decimal TotalDays;
            /// <summary>
            /// Days of attendance types flagged IsPaid, counted only on days inside the employee's
            /// service. Half days can make this fractional.
            /// </summary>
            public decimal PaidDays;
        }

        /// <summary>
        /// Loaded once in the constructor. Every step filters its rows by this Id or by its start
        /// and end dates.
        /// </summary>
        private readonly Period period;
        private readonly Action<Step> progress;

        /// <summary>
        /// Replaced by LoadEmployees on each run. The private setter lets callers read the run's
        /// employees without replacing the list.
        /// </summary>
        public List<RunEmployee> Employees { get; private set; } = new List<RunEmployee>();

        public PayrollRun(int PeriodId, Action<Step> progress)
        {
            using (var db = new AppDbContext())
            {
                period = db.Periods.Find(PeriodId);
            }
            // A null callback becomes a no-op, so the steps can report progress without a null
            // check.
            this.progress = progress ?? (s => { });
        }

        /// <summary>Runs every step for the period; incomeTax is called at the income tax step. False when the time slots could not be made.</summary>
        public bool Run(Action incomeTax)
        {
            progress(Step.PreparingTimeData);
            // One call per calendar day, end day included; for example, a period from the 1st to
            // the 30th makes 30 calls. The first failure returns before ClearResults, so the
            // earlier results of the period remain.
            for (var day = period.DateStart.Date; day <= period.DateEnd.Date; day = day.AddDays(1))
            {
                if (!DbFunctions.GenerateAttendancePunchSlots(day))
                {
                    progress(Step.TimeSlotsFailed);
                    return false;
                }
            }
            // Deletion comes before anything is written, so each later Add creates the only rows
            // of the period. PrepareTimeSummaries needs Employees for the shift IDs, which is why
            // it follows LoadEmployees. It runs while the PreparingTimeData step is still the one
            // reported.
            ClearResults();
            DbFunctions.SetActiveSalaries(period.Id);
            LoadEmployees();
            PrepareTimeSummaries();

            progress(Step.PreparingAttendance);
            // Besides returning the day counts per type, this sets PaidDays on each employee; the
            // salary steps depend on that.
            var attendance = PrepareAttendance();

            progress(Step.SummarizingAttendance);
            SummarizeAttendance(attendance);

            progress(Step.CalculatingSalary);
            CalculateSalary();

            progress(Step.CalculatingDeductions);
            CalculateDeductions();

            progress(Step.CalculatingEsi);
            CalculateEsi();

            progress(Step.CalculatingPf);
            CalculatePf();

            progress(Step.CalculatingProfessionalTax);
            CalculateProfessionalTax();

            progress(Step.CalculatingIncomeTax);
            // A null action is skipped. The action runs before FinalizeSummaries, so any
            // MonthSalaries rows it saves for the period are counted in the totals.
            incomeTax?.Invoke();

            progress(Step.Finalizing);
            FinalizeSummaries();

            progress(Step.Finished);
            return true;
        }

        /// <summary>Removes what an earlier run of this period wrote, so that a new run replaces it.</summary>
        private void ClearResults()
        {
            using (var db = new AppDbContext())
            {
                // Exclusive upper bound at the start of the day after DateEnd, so rows at any time
                // on the last day are included. For example, DateEnd at 00:00 on the 31st gives an
                // end of 00:00 on the 1st, and a row at 23:59 on the 31st still matches.
                var end = period.DateEnd.Date.AddDays(1);
                // Time summaries have no PeriodId, so they are selected by date range. The other
                // tables below are selected by the period's Id.
                db.AttendanceTimeSummaries.RemoveRange(db.AttendanceTimeSummaries.Where(a => a.Date >= period.DateStart && a.Date < end).ToList());
                db.AttendanceSummaries.RemoveRange(db.AttendanceSummaries.Where(a => a.PeriodId == period.Id).ToList());
                db.MonthSalaries.RemoveRange(db.MonthSalaries.Where(a => a.PeriodId == period.Id).ToList());
                db.MonthSummaries.RemoveRange(db.MonthSummaries.Where(a => a.PeriodId == period.Id).ToList());
                db.EsiComputations.RemoveRange(db.EsiComputations.Where(a => a.PeriodId == period.Id).ToList());
                db.PfComputations.RemoveRange(db.PfComputations.Where(a => a.PeriodId == period.Id).ToList());
                db.PfComputationArrears.RemoveRange(db.PfComputationArrears.Where(a => a.PeriodId == period.Id).ToList());
                db.ProfTaxComputations.RemoveRange(db.ProfTaxComputations.Where(a => a.PeriodId == period.Id).ToList());
                db.IncomeTaxComputations.RemoveRange(db.IncomeTaxComputations.Where(a => a.PeriodId == period.Id).ToList());
                // One SaveChanges commits all the deletions together.
                db.SaveChanges();
            }
        }

        /// <summary>The employees in service during the period, with the work profile in force at its end.</summary>
        private void LoadEmployees()
        {
            using (var db = new AppDbContext())
            {
                // For example, a period from the 1st to the 31st is 30 days apart, plus 1, so 31
                // days.
                var totalDays = (decimal)(period.DateEnd.Date - period.DateStart.Date).TotalDays + 1;
                var locations = db.Locations.ToList();
                // Active employees whose service overlaps the period: they joined by its end and
                // had not exited before its start. Sorting by Id fixes the order in which every
                // later step processes them.
                var emps = db.Employees.Where(a => a.IsActive == true && a.DateOfJoining <= period.DateEnd
                    && (a.DateOfExit == null || a.DateOfExit >= period.DateStart)).OrderBy(a => a.Id).ToList();
                Employees = new List<RunEmployee>();
                foreach (var emp in emps)
                {
                    // The latest work profile starting on or before the period end. An employee
                    // with no such profile is left out of Employees, and every later step skips
                    // them.
                    var profile = db.WorkProfiles.Where(a => a.EmployeeId == emp.Id && a.StartDate <= period.DateEnd).OrderByDescending(a => a.StartDate).FirstOrDefault();
                    if (profile == null) continue;
                    // A missing location falls back to a new Location. The ESI and PF flags and
                    // the state then take that object's default values.
                    var location = locations.FirstOrDefault(a => a.Id == profile.LocationId) ?? new Location();
                    Employees.Add(new RunEmployee
                    {
                        Id = emp.Id, Name = emp.DisplayName, Gender = emp.Gender, DateOfBirth = emp.DateOfBirth,
                        DateOfJoining = emp.DateOfJoining, DateOfExit = emp.DateOfExit, DepartmentId = profile.DepartmentId,
                        LocationId = profile.LocationId, LocationMetro = location.ITaxMetro, LocationState = location.StateName,
                        EsiApplicable = location.ESIApplicable, PfApplicable = location.PFApplicable,
                        ShiftId = profile.ShiftId, TotalDays = totalDays
                    });
                }
            }
        }

        /// <summary>One AttendanceTimeSummary a day with punch slots: first in, last out, minutes in and out of office, early and late against the shift.</summary>
        private void PrepareTimeSummaries()
        {
            using (var db = new AppDbContext())
            {
                var shifts = db.Shifts.ToList();
                var end = period.DateEnd.Date.AddDays(1);
                var slots = db.AttendancePunchSlots.Where(a => a.Start >= period.DateStart && a.Start < end).ToList();
                foreach (var emp in Employees)
                {
                    // The shift falls back from the profile's shift to the default shift, and then
                    // to 9:00–18:00 with zero minutes.
                    var shift = shifts.FirstOrDefault(a => a.Id == emp.ShiftId) ?? shifts.FirstOrDefault(a => a.IsDefault) ?? new Shift { StartHH = 9, EndHH = 18 };
                    // Slots are grouped by the date they start on, so a slot that starts before
                    // midnight belongs to the earlier day.
                    foreach (var day in slots.Where(a => a.EmployeeId == emp.Id).GroupBy(a => a.Start.Date))
                    {
                        var shiftStart = day.Key.AddHours(shift.StartHH).AddMinutes(shift.StartMM);
                        var shiftEnd = day.Key.AddHours(shift.EndHH).AddMinutes(shift.EndMM);
                        // Handles overnight shifts. For example, 22:00 to 06:00 moves the end to
                        // 06:00 on the next day, so the shift lasts 8 hours instead of a negative
                        // span.
                        if (shiftEnd <= shiftStart) shiftEnd = shiftEnd.AddDays(1);
                        // The first slot start and the last slot end of the day, whether or not
                        // those slots are in office.
                        var actualStart = day.Min(a => a.Start);
                        var actualEnd = day.Max(a => a.End);
                        // EarlyMinutes counts arrival before the shift start: with a 9:00 shift
                        // and a first start at 8:40, it is 20. LateMinutes counts leaving after
                        // the shift end: leaving at 18:45 against 18:00 gives 45. Either value is
                        // 0 otherwise.
                        db.AttendanceTimeSummaries.Add(new AttendanceTimeSummary
                        {
                            EmployeeId = emp.Id, Date = day.Key, ShiftStart = shiftStart, ShiftEnd = shiftEnd,
                            ActualStart = actualStart, ActualEnd = actualEnd,
                            EarlyMinutes = actualStart < shiftStart ? (int)(shiftStart - actualStart).TotalMinutes : 0,
                            InMinutes = day.Where(a => a.InOffice).Sum(a => a.Minutes),
                            OutMinutes = day.Where(a => !a.InOffice).Sum(a => a.Minutes),
                            LateMinutes = actualEnd > shiftEnd ? (int)(actualEnd - shiftEnd).TotalMinutes : 0
                        });
                    }
                }
                // Saved so that PrepareAttendance and CalculateSalary can query these rows from
                // the database.
                db.SaveChanges();
            }
        }

        /// <summary>Days of each attendance type per employee: the captured attendance (half days count 0.5), else holiday,
        /// week off, present when punched (or in office long enough, as set), else the default attendance. Days out of service count for no type.</summary>
        private Dictionary<int, Dictionary<int, decimal>> PrepareAttendance()
        {
            // Maps employee Id to attendance type Id to a number of days.
            var result = new Dictionary<int, Dictionary<int, decimal>>();
            using (var db = new AppDbContext())
            {
                var types = db.AttendanceTypes.ToList();
                // When no settings row exists, the default attendance is "A" and the other
                // settings keep their default values.
                var setting = db.AttendanceSettings.FirstOrDefault() ?? new AttendanceSetting { DefaultAttendance = "A" };
                var present = types.FirstOrDefault(a => a.SysCode == "P");
                var holiday = types.FirstOrDefault(a => a.SysCode == "H");
                var weekOff = types.FirstOrDefault(a => a.SysCode == "W");
                // The default type is matched on Alias first, then on SysCode, against the same
                // setting value. It can stay null, and then those days count for no type.
                var deflt = types.FirstOrDefault(a => a.Alias == setting.DefaultAttendance) ?? types.FirstOrDefault(a => a.SysCode == setting.DefaultAttendance);
                var end = period.DateEnd.Date.AddDays(1);
                var captures = db.AttendanceCaptures.Where(a => a.Date >= period.DateStart && a.Date < end).ToList();
                var times = db.AttendanceTimeSummaries.Where(a => a.Date >= period.DateStart && a.Date < end).ToList();
                var holidays = db.Holidays.Where(a => a.Date >= period.DateStart && a.Date < end).ToList();
                // Caches IsWeekOff per location and weekday for all employees. The first day
                // checked for a pair decides that weekday for the rest of the period.
                var weekOffs = new Dictionary<Tuple<int, DayOfWeek>, bool>();

                foreach (var emp in Employees)
                {
                    var days = new Dictionary<int, decimal>();
                    // Adds n days to a type. A null type, such as a missing "H" type, adds
                    // nothing, so that day counts for no type.
                    Action<AttendanceType, decimal> add = (t, n) => { if (t != null) days[t.Id] = (days.ContainsKey(t.Id) ? days[t.Id] : 0) + n; };
                    for (var day = period.DateStart.Date; day < end; day = day.AddDays(1))
                    {
                        // Days before joining or after exit are skipped. They are therefore
                        // excluded from PaidDays but still included in TotalDays.
                        if (day < emp.DateOfJoining.Date || (emp.DateOfExit != null && day > emp.DateOfExit.Value.Date)) continue;
                        // A captured attendance for the day takes priority over holidays, week
                        // offs and punches.
                        var capture = captures.FirstOrDefault(a => a.EmployeeId == emp.Id && a.Date.Date == day);
                        if (capture != null)
                        {
                            var t1 = types.FirstOrDefault(a => a.Id == capture.AttendanceId1);
                            // A single attendance counts as a full day; two attendances count half
                            // a day each. For example, P plus a leave type gives 0.5 and 0.5.
                            if (capture.AttendanceId2 == null) add(t1, 1);
                            else { add(t1, 0.5M); add(types.FirstOrDefault(a => a.Id == capture.AttendanceId2), 0.5M); }
                            continue;
                        }
                        var key = Tuple.Create(emp.LocationId, day.DayOfWeek);
                        // The cache is filled before the holiday test, so IsWeekOff is looked up
                        // even on holidays.
                        if (!weekOffs.ContainsKey(key)) weekOffs[key] = DbFunctions.IsWeekOff(emp.LocationId, day);
                        var time = times.FirstOrDefault(a => a.EmployeeId == emp.Id && a.Date == day);
                        // Order of precedence: a holiday at the employee's location, then a week
                        // off, then present, then the default. Present needs a time summary, and
                        // either PresentIfPunchFound set or InMinutes at least MinPresentMinutes.
                        // For example, with a minimum of 240, a day with 200 in-office minutes
                        // gets the default attendance.
                        if (holidays.Any(a => a.LocationId == emp.LocationId && a.Date.Date == day)) add(holiday, 1);
                        else if (weekOffs[key]) add(weekOff, 1);
                        else if (time != null && (setting.PresentIfPunchFound || time.InMinutes >= setting.MinPresentMinutes)) add(present, 1);
                        else add(deflt, 1);
                    }
                    result[emp.Id] = days;
                    // The sum of days whose type IsPaid. For example, 22 P, 4 W, 1 H and 1 paid
                    // leave give 28 paid days, while 2 unpaid days and 1 day before joining are
                    // left out.
                    emp.PaidDays = days.Where(a => types.Any(t => t.Id == a.Key && t.IsPaid)).Sum(a => a.Value);
                }
            }
            return result;
        }

        /// <summary>AttendanceSummaries of the leaves (opening from the previous period, granted, taken, corrections, encashed and lapsed
        /// in their months, closing) and the days of MonthSummaries.</summary>
        private void SummarizeAttendance(Dictionary<int, Dictionary<int, decimal>> attendance)
        {
            using (var db = new AppDbContext())
            {
                var types = db.AttendanceTypes.ToList();
                // Opening balances come from the closing values of this previous period.
                var prevPeriodId = DbFunctions.GetPreviousPeriod(period.Id);
                var corrections = db.AttendanceCorrections.Where(a => a.PeriodId == period.Id).ToList();
                foreach (var emp in Employees)
                {
                    var days = attendance[emp.Id];
                    // Sums the employee's days over all types that match the predicate.
                    Func<Func<AttendanceType, bool>, decimal> count = f => days.Where(a => types.Any(t => t.Id == a.Key && f(t))).Sum(a => a.Value);
                    // Leave types are the attendance types with an empty SysCode.
                    foreach (var leave in types.Where(a => string.IsNullOrEmpty(a.SysCode)))
                    {
                        var taken = days.ContainsKey(leave.Id) ? days[leave.Id] : 0;
                        var correction = corrections.Where(a => a.EmployeeId == emp.Id && a.AttendanceId == leave.Id).Sum(a => a.Days);
                        // Only balance leaves carry an opening, taken from the previous period's
                        // Closing; it is 0 when no row exists. Non-balance leaves start from 0.
                        var opening = leave.IsBalance ? db.AttendanceSummaries.Where(a => a.PeriodId == prevPeriodId && a.EmployeeId == emp.Id && a.AttendanceId == leave.Id)
                            .Select(a => a.Closing).DefaultIfEmpty(0).Sum() : 0;
                        var grantBase = count(t => t.SysCode == leave.GrantCondition);
                        // Grants GrantCount when the days of the GrantCondition type are strictly
                        // above the limit (or strictly below it when not GrantIfBaseMoreThan). For
                        // example, with "P", a limit of 20 and more-than set, 22 presents earn the
                        // grant and 20 do not.
                        var granted = leave.IsGrant && (leave.GrantIfBaseMoreThan ? grantBase > leave.GrantBaseLimit : grantBase < leave.GrantBaseLimit) ? leave.GrantCount : 0;
                        var balance = opening + granted + correction - taken;
                        // Encashment happens only in the EncashMonth of the period end, capped at
                        // EncashLimit and never below 0. For example, opening 10, granted 1 and
                        // taken 2 give a balance of 9; a limit of 5 encashes 5.
                        var encashed = leave.IsEncash && leave.EncashMonth == period.DateEnd.Month ? Math.Max(0, Math.Min(leave.EncashLimit, balance)) : 0;
                        // In the lapse month, whatever remains above LapseAbove after encashment
                        // lapses. Continuing the example, LapseAbove 3 gives max(0, 9 − 5 − 3) = 1
                        // lapsed and a closing of 3.
                        var lapsed = leave.IsLapse && leave.LapseMonth == period.DateEnd.Month ? Math.Max(0, balance - encashed - leave.LapseAbove) : 0;
                        // No row is written for a leave with all values 0; its closing would be 0
                        // anyway.
                        if (taken == 0 && correction == 0 && opening == 0 && granted == 0 && encashed == 0 && lapsed == 0) continue;
                        db.AttendanceSummaries.Add(new AttendanceSummary
                        {
                            PeriodId = period.Id, EmployeeId = emp.Id, AttendanceId = leave.Id, Opening = opening, Granted = granted, Taken = taken,
                            Correction = correction, Encashed = encashed, Lapsed = lapsed, Closing = leave.IsBalance ? balance - encashed - lapsed : 0
                        });
                    }
                    // One MonthSummary per employee. Day counts come from the types' SysCodes.
                    // UnpaidDays also includes days outside the employee's service. The amounts
                    // are filled in later by FinalizeSummaries.
                    db.MonthSummaries.Add(new MonthSummary
                    {
                        EmployeeId = emp.Id, PeriodId = period.Id, TotalDays = emp.TotalDays, PaidDays = emp.PaidDays, UnpaidDays = emp.TotalDays - emp.PaidDays,
                        Presents = count(t => t.SysCode == "P"), Absents = count(t => t.SysCode == "A"), WeekOffs = count(t => t.SysCode == "W"),
                        Holidays = count(t => t.SysCode == "H"), PaidLeaves = count(t => string.IsNullOrEmpty(t.SysCode) && t.IsPaid),
                        UnpaidLeaves = count(t => string.IsNullOrEmpty(t.SysCode) && !t.IsPaid)
                    });
                }
                db.SaveChanges();
            }
        }

        /// <summary>MonthSalaries per component: fixed salaries prorated on paid days, the captured units of manual, rate,
        /// calculated rate and time components (arrears kept apart), time components paid on the time data, leaves encashed and loans paid out.</summary>
        private void CalculateSalary()
        {
            using (var db = new AppDbContext())
            {
                var comps = db.Components.ToList();
                var timeSettings = db.ComponentTimeSettings.ToList();
                var calcSettings = db.CalculatedComponentSettings.ToList();
                var end = period.DateEnd.Date.AddDays(1);
                var captures = db.SalaryCaptures.Where(a => a.PeriodId == period.Id).ToList();
                var times = db.AttendanceTimeSummaries.Where(a => a.Date >= period.DateStart && a.Date < end).ToList();
                var loanComp = comps.FirstOrDefault(a => a.SysCode == "LOAN");
                var encashComp = comps.FirstOrDefault(a => a.SysCode == "LE");
                var encashComps = db.AttendanceEncashComponents.ToList();
                // Reads the encashed rows that SummarizeAttendance saved, which is why salary runs
                // after it.
                var encashed = db.AttendanceSummaries.Where(a => a.PeriodId == period.Id && a.Encashed != 0).ToList();
                foreach (var emp in Employees)
                {
                    // Reads the salary rows whose IsActive is true; Run calls SetActiveSalaries
                    // for the period before this step. rateOf sums the amounts of one component.
                    var salaries = db.Salaries.Where(a => a.EmployeeId == emp.Id && a.IsActive == true).ToList();
                    Func<int, decimal> rateOf = id => salaries.Where(a => a.ComponentId == id).Sum(a => a.Amount);

                    // Fixed ("F") salaries of active components are prorated on paid days. For
                    // example, 30000 with 28 paid days out of 31 gives 27096.77.
                    foreach (var s in salaries.Where(a => comps.Any(c => c.Id == a.ComponentId && c.CompType == "F" && c.IsActive) && a.Amount != 0))
                        Add(db, emp.Id, s.ComponentId, null, s.Amount, emp.PaidDays, Prorate(s.Amount, emp.PaidDays, emp.TotalDays));

                    foreach (var c in captures.Where(a => a.EmployeeId == emp.Id))
                    {
                        var comp = comps.FirstOrDefault(a => a.Id == c.ComponentId);
                        var rate = c.Rate;
                        // A capture with rate 0 gets a default. For a calculated ("C") component,
                        // the default is a daily rate: its linked components' salaries divided by
                        // TotalDays, so 31000 over 31 days gives 1000.00, and 2 units pay 2000.00.
                        // Other components use their own salary amount. The arrear flag is kept so
                        // that PF can separate arrears.
                        if (rate == 0 && comp != null && comp.CompType == "C")
                            rate = Math.Round(calcSettings.Where(a => a.ComponentId == comp.Id).Sum(a => rateOf(a.LinkedComponentId)) / emp.TotalDays, 2);
                        else if (rate == 0) rate = rateOf(c.ComponentId);
                        Add(db, emp.Id, c.ComponentId, null, rate, c.Units, Math.Round(rate * c.Units, 2), c.IsArrear);
                    }

                    // Time ("T") components are paid per hour on the summed minutes of the period.
                    // For example, 150 minutes give 2.50 hours, which at a rate of 200 pays
                    // 500.00. Components with no minutes or a zero rate are skipped.
                    foreach (var ts in timeSettings.Where(a => comps.Any(c => c.Id == a.ComponentId && c.CompType == "T" && c.IsActive)))
                    {
                        var minutes = times.Where(a => a.EmployeeId == emp.Id).Sum(a => TimeMinutes(ts, a));
                        var rate = rateOf(ts.ComponentId);
                        if (minutes > 0 && rate != 0)
                        {
                            var hours = Math.Round(minutes / 60M, 2);
                            Add(db, emp.Id, ts.ComponentId, null, rate, hours, Math.Round(rate * hours, 2));
                        }
                    }

                    // Encashed leave is paid at a daily rate: the linked components' salaries over
                    // TotalDays, times the encashed days. Nothing is paid without an "LE"
                    // component.
                    if (encashComp != null)
                        foreach (var leave in encashed.Where(a => a.EmployeeId == emp.Id))
                        {
                            var rate = Math.Round(encashComps.Where(a => a.AttendanceId == leave.AttendanceId).Sum(a => rateOf(a.ComponentId)) / emp.TotalDays, 2);
                            Add(db, emp.Id, encashComp.Id, null, rate, leave.Encashed, Math.Round(rate * leave.Encashed, 2));
                        }

                    // Loans paid out in the period are added as earnings of the "LOAN" component,
                    // one unit each. PF leaves them out of gross wages.
                    if (loanComp != null)
                        foreach (var loan in db.Loans.Where(a => a.EmployeeId == emp.Id && a.PaymentDate >= period.DateStart && a.PaymentDate < end).ToList())
                            Add(db, emp.Id, loanComp.Id, null, loan.LoanAmount, 1, loan.LoanAmount);
                }
                db.SaveChanges();
            }
        }

        /// <summary>Minutes of a day paid by a time linked component: in and out hours, and early and late hours from their minimum (whole hours when so set).</summary>
        private static int TimeMinutes(ComponentTimeSetting ts, AttendanceTimeSummary t)
        {
            // Integer minutes. Early and late time are paid only at or above their minimums, and
            // the Full settings round down to whole hours: 95 minutes become 60.
            var minutes = (ts.PayInHours ? t.InMinutes : 0) + (ts.PayOutHours ? t.OutMinutes : 0);
            if (ts.PayEarlyHours && t.EarlyMinutes > 0 && t.EarlyMinutes >= ts.MinEarlyMins) minutes += ts.PayEarlyHoursFull ? t.EarlyMinutes / 60 * 60 : t.EarlyMinutes;
            if (ts.PayLateHours && t.LateMinutes > 0 && t.LateMinutes >= ts.MinLateMins) minutes += ts.PayLateHoursFull ? t.LateMinutes / 60 * 60 : t.LateMinutes;
            return minutes;
        }

        /// <summary>MonthSalaries per deduction: captured (manual) deductions, fixed and percent deductions under their
        /// department and amount conditions, and the loan installments due in the period.</summary>
        private void CalculateDeductions()
        {
            using (var db = new AppDbContext())
            {
                var deductions = db.Deductions.ToList();
                var departments = db.DeductionDepartments.ToList();
                var fixedComps = db.DeductionConditionalComponents.ToList();
                var percentComps = db.DeductionPercentComponents.ToList();
                var captures = db.DeductionCaptures.Where(a => a.PeriodId == period.Id).ToList();
                var loanDed = deductions.FirstOrDefault(a => a.SysCode == "LOAN");
                var end = period.DateEnd.Date.AddDays(1);
                foreach (var emp in Employees)
                {
                    // The employee's earning rows saved by CalculateSalary; rows with a null
                    // ComponentId are deductions and are left out. total sums the earnings of the
                    // given components.
                    var earned = db.MonthSalaries.Where(a => a.PeriodId == period.Id && a.EmployeeId == emp.Id && a.ComponentId != null).ToList();
                    Func<IEnumerable<int>, decimal> total = ids => earned.Where(a => ids.Contains(a.ComponentId.Value)).Sum(a => a.Amount);

                    // Captured deductions are added as they are, one unit each, unless their
                    // amount is zero.
                    foreach (var c in captures.Where(a => a.EmployeeId == emp.Id && a.Amount != 0))
                        Add(db, emp.Id, null, c.DeductionId, c.Amount, 1, c.Amount);

                    // Only active fixed ("F") and percent ("P") deductions are computed here.
                    // Other deduction types come from captures or from the later steps.
                    foreach (var d in deductions.Where(a => a.IsActive && (a.DedType == "F" || a.DedType == "P")))
                    {
                        // With a department condition, the deduction applies only when the
                        // employee's department is listed for it.
                        if (d.DepartmentCondition && !departments.Any(a => a.DeductionId == d.Id && a.DepartmentId == emp.DepartmentId)) continue;
                        if (d.DedType == "F")
                        {
                            var basis = total(fixedComps.Where(a => a.DeductionId == d.Id).Select(a => a.ComponentId));
                            // The condition compares strictly. For example, with less-than and an
                            // amount of 15000, a basis of exactly 15000 skips the deduction.
                            if (d.FixedCondition && !(d.FixedConditionLessThan ? basis < d.FixedConditionAmount : basis > d.FixedConditionAmount)) continue;
                            if (d.FixedAmount != 0) Add(db, emp.Id, null, d.Id, d.FixedAmount, 1, d.FixedAmount);
                        }
                        else
                        {
                            var basis = total(percentComps.Where(a => a.DeductionId == d.Id).Select(a => a.ComponentId));
                            if (d.PercentCondition && !(d.PercentConditionLessThan ? basis < d.PercentConditionAmount : basis > d.PercentConditionAmount)) continue;
                            // For example, a basis of 20000 at 1.5% gives 300; a PercentMin of 500
                            // raises it to 500. A min or max of 0 disables that bound. The row
                            // stores the percentage as Rate and the basis as Units.
                            var amount = Math.Round(basis * d.Percentage / 100, 2);
                            if (d.PercentMin > 0 && amount < d.PercentMin) amount = d.PercentMin;
                            if (d.PercentMax > 0 && amount > d.PercentMax) amount = d.PercentMax;
                            if (amount != 0) Add(db, emp.Id, null, d.Id, d.Percentage, basis, amount);
                        }
                    }

                    if (loanDed != null)
                    {
                        // All installments dated in the period are summed into one row; the sum is
                        // 0 when there are none.
                        var installments = db.LoanDeductions.Where(a => a.EmployeeId == emp.Id && a.DeductionDate >= period.DateStart && a.DeductionDate < end)
                            .Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                        if (installments != 0) Add(db, emp.Id, null, loanDed.Id, installments, 1, Math.Round(installments, 2));
                    }
                }
                db.SaveChanges();
            }
        }

        /// <summary>EsiComputations and the ESI deduction, where the location has ESI and the employee's wages are within the ceiling of the rate in force.</summary>
        private void CalculateEsi()
        {
            using (var db = new AppDbContext())
            {
                // The latest active rate starting by the period end. Without one, the method
                // returns and writes nothing.
                var rate = db.EsiRates.Where(a => a.IsActive && a.StartDate <= period.DateEnd).OrderByDescending(a => a.StartDate).FirstOrDefault();
                // Becomes 0 when no "ESI" deduction exists. Computations are still written, but no
                // deduction row is added.
                var dedId = db.Deductions.Where(a => a.SysCode == "ESI").Select(a => a.Id).FirstOrDefault();
                var compIds = db.EsiComponents.Select(a => a.ComponentId).ToList();
                if (rate == null) return;
                foreach (var emp in Employees.Where(a => a.EsiApplicable))
                {
                    // Earned wages of the ESI components, arrears included, rounded to whole
                    // units.
                    var wages = (int)Math.Round(db.MonthSalaries.Where(a => a.PeriodId == period.Id && a.EmployeeId == emp.Id && a.ComponentId != null && compIds.Contains(a.ComponentId.Value))
                        .Select(a => a.Amount).DefaultIfEmpty(0).Sum(), MidpointRounding.AwayFromZero);
                    var fixedWages = db.Salaries.Where(a => a.EmployeeId == emp.Id && a.IsActive == true && compIds.Contains(a.ComponentId)).Select(a => a.Amount).DefaultIfEmpty(0).Sum();
                    // The ceiling is checked against the fixed salary of the ESI components when
                    // that is positive, and otherwise against the earned wages; a ceiling of 0
                    // means no limit. For example, with a ceiling of 21000, a fixed 22000 excludes
                    // the employee even if only 19000 was earned.
                    if (rate.Ceiling > 0 && (fixedWages > 0 ? fixedWages : wages) > rate.Ceiling) continue;
                    // Exited means an exit on or before the period end. Such employees get reason
                    // code 2; otherwise the code is 1 with no paid days, else 0.
                    var exited = emp.DateOfExit != null && emp.DateOfExit <= period.DateEnd;
                    var esi = new EsiComputation
                    {
                        PeriodId = period.Id, EmployeeId = emp.Id, Wages = wages, DaysPaid = (short)Math.Round(emp.PaidDays),
                        ReasonCode = exited ? "2" : (emp.PaidDays == 0 ? "1" : "0"), DateOfExit = exited ? emp.DateOfExit : null,
                        EmployeeContribution = (int)Math.Ceiling(wages * rate.Employee / 100),
                        EmployerContribution = (int)Math.Ceiling(wages * rate.Employer / 100)
                    };
                    db.EsiComputations.Add(esi);
                    if (dedId > 0 && esi.EmployeeContribution > 0) Add(db, emp.Id, null, dedId, rate.Employee, wages, esi.EmployeeContribution);
                }
                db.SaveChanges();
            }
        }

        /// <summary>PfComputations (wages of the PF components; gross wages without the loan paid out), PfComputationArrears (arrear wages)
        /// with the PF and VPF deductions, where the location has PF; each wage is capped at its maximum salary (0 = no cap), senior rates
        /// from the senior age, and no pension wages where the senior pension percent is 0.</summary>
        private void CalculatePf()
        {
            using (var db = new AppDbContext())
            {
                var rate = db.PfRates.Where(a => a.IsActive && a.StartDate <= period.DateEnd).OrderByDescending(a => a.StartDate).FirstOrDefault();
                var pfDedId = db.Deductions.Where(a => a.SysCode == "PF").Select(a => a.Id).FirstOrDefault();
                var vpfDedId = db.Deductions.Where(a => a.SysCode == "VPF").Select(a => a.Id).FirstOrDefault();
                var compIds = db.PfComponents.Select(a => a.ComponentId).ToList();
                // IDs of the loan payout components, which are excluded from gross wages.
                var loanCompIds = db.Components.Where(a => a.SysCode == "LOAN").Select(a => a.Id).ToList();
                if (rate == null) return;
                foreach (var emp in Employees.Where(a => a.PfApplicable))
                {
                    var earned = db.MonthSalaries.Where(a => a.PeriodId == period.Id && a.EmployeeId == emp.Id && a.ComponentId != null).ToList();
                    // Regular and arrear wages of the PF components are summed separately and
                    // rounded to whole units by Rupees.
                    var wages = Rupees(earned.Where(a => !a.IsArrear && compIds.Contains(a.ComponentId.Value)).Sum(a => a.Amount));
                    var arrears = Rupees(earned.Where(a => a.IsArrear && compIds.Contains(a.ComponentId.Value)).Sum(a => a.Amount));
                    // Age at the period end, compared with SeniorAge, switches all three
                    // percentages to their senior values.
                    var senior = AgeAt(emp.DateOfBirth, period.DateEnd) >= rate.SeniorAge;
                    var empPct = senior ? rate.EmployeePfPercentSenior : rate.EmployeePfPercent;
                    var erPct = senior ? rate.EmployerPfPercentSenior : rate.EmployerPfPercent;
                    var penPct = senior ? rate.EmployerPensionPercentSenior : rate.EmployerPensionPercent;

                    // GrossWages counts every non-arrear earning except loan payouts, not only PF
                    // components. NcpDays is the unpaid days rounded. Each wage is capped by its
                    // own maximum: 20000 against 15000 gives 15000, and a maximum of 0 keeps
                    // 20000.
                    var pf = new PfComputation
                    {
                        PeriodId = period.Id, EmployeeId = emp.Id, GrossWages = Rupees(earned.Where(a => !a.IsArrear && !loanCompIds.Contains(a.ComponentId.Value)).Sum(a => a.Amount)),
                        PfWages = Cap(wages, rate.EmployeePfMaxSalary), PensionWages = senior && penPct == 0 ? 0 : Cap(wages, rate.EmployerPensionMaxSalary),
                        EdliWages = Cap(wages, rate.EdliMaxSalary), NcpDays = (int)Math.Round(emp.TotalDays - emp.PaidDays)
                    };
                    pf.EmployeeAmount = Rupees(pf.PfWages * empPct / 100);
                    // The employer amount uses its own cap, not PfWages.
                    pf.EmployerAmount = Rupees(Cap(wages, rate.EmployerPfMaxSalary) * erPct / 100);
                    pf.PensionAmount = Rupees(pf.PensionWages * penPct / 100);
                    db.PfComputations.Add(pf);
                    if (pfDedId > 0 && pf.EmployeeAmount > 0) Add(db, emp.Id, null, pfDedId, empPct, pf.PfWages, pf.EmployeeAmount);

                    // Arrears get a separate computation row and a separate PF deduction row
                    // flagged as arrear.
                    if (arrears > 0)
                    {
                        var ar = new PfComputationArrear
                        {
                            PeriodId = period.Id, EmployeeId = emp.Id, PfWages = Cap(arrears, rate.EmployeePfMaxSalary),
                            PensionWages = senior && penPct == 0 ? 0 : Cap(arrears, rate.EmployerPensionMaxSalary), EdliWages = Cap(arrears, rate.EdliMaxSalary)
                        };
                        ar.EmployeeAmount = Rupees(ar.PfWages * empPct / 100);
                        ar.EmployerAmount = Rupees(Cap(arrears, rate.EmployerPfMaxSalary) * erPct / 100);
                        ar.PensionAmount = Rupees(ar.PensionWages * penPct / 100);
                        db.PfComputationArrears.Add(ar);
                        if (pfDedId > 0 && ar.EmployeeAmount > 0) Add(db, emp.Id, null, pfDedId, empPct, ar.PfWages, ar.EmployeeAmount, true);
                    }

                    // Each voluntary row adds its fixed amount plus its percent of the regular
                    // wages. For example, 500 plus 10% of 15000 gives 2000.
                    var vpf = db.PfVoluntaries.Where(a => a.EmployeeId == emp.Id && a.PeriodId == period.Id).ToList()
                        .Sum(a => a.Amount + Math.Round(wages * a.Percent / 100, 2));
                    if (vpfDedId > 0 && vpf > 0) Add(db, emp.Id, null, vpfDedId, vpf, 1, vpf);
                }
                db.SaveChanges();
            }
        }

        /// <summary>ProfTaxComputations and the PT deduction from the slab of the location's state holding the PT components' wages
        /// (a slab for the period's month before the slab of every month, 0), where the state has active slabs.</summary>
        private void CalculateProfessionalTax()
        {
            using (var db = new AppDbContext())
            {
                var dedId = db.Deductions.Where(a => a.SysCode == "PTAX").Select(a => a.Id).FirstOrDefault();
                var compIds = db.ProfTaxComponents.Select(a => a.ComponentId).ToList();
                // Active slabs of all states that start by the period end.
                var rates = db.ProfTaxRates.Where(a => a.IsActive && a.StartDate <= period.DateEnd).ToList();
                foreach (var emp in Employees)
                {
                    var stateRates = rates.Where(a => a.StateName == emp.LocationState).ToList();
                    // A state without slabs gets no computation row.
                    if (stateRates.Count == 0) continue;
                    // Only slabs with the latest start date of the state are considered.
                    var since = stateRates.Max(a => a.StartDate);
                    var salary = Rupees(db.MonthSalaries.Where(a => a.PeriodId == period.Id && a.EmployeeId == emp.Id && a.ComponentId != null && compIds.Contains(a.ComponentId.Value))
                        .Select(a => a.Amount).DefaultIfEmpty(0).Sum());
                    // Limits are inclusive. Sorting on the boolean puts the slab for the period's
                    // month before the slabs with DeductionMonth 0. For example, in February a
                    // February slab of 300 wins over a general slab of 200. With no match the tax
                    // is 0, but the row is still written.
                    var slab = stateRates.Where(a => a.StartDate == since && a.LimitFrom <= salary && a.LimitTo >= salary)
                        .OrderByDescending(a => a.DeductionMonth == period.DateEnd.Month).FirstOrDefault(a => a.DeductionMonth == period.DateEnd.Month || a.DeductionMonth == 0);
                    var tax = slab == null ? 0 : slab.Amount;
                    db.ProfTaxComputations.Add(new ProfTaxComputation { PeriodId = period.Id, EmployeeId = emp.Id, StateName = emp.LocationState, Salary = salary, Deduction = tax });
                    if (dedId > 0 && tax > 0) Add(db, emp.Id, null, dedId, tax, 1, tax);
                }
                db.SaveChanges();
            }
        }

        /// <summary>MonthSummaries' earned, deduction and net amounts from the period's MonthSalaries.</summary>
        private void FinalizeSummaries()
        {
            using (var db = new AppDbContext())
            {
                // Totals include every MonthSalaries row of the period, including any written by
                // the income tax action.
                foreach (var summary in db.MonthSummaries.Where(a => a.PeriodId == period.Id).ToList())
                {
                    var rows = db.MonthSalaries.Where(a => a.PeriodId == period.Id && a.EmployeeId == summary.EmployeeId).ToList();
                    summary.EarnedAmount = rows.Where(a => a.ComponentId != null).Sum(a => a.Amount);
                    summary.DeductionAmount = rows.Where(a => a.DeductionId != null).Sum(a => a.Amount);
                    summary.NetAmount = summary.EarnedAmount - summary.DeductionAmount;
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// The only writer of MonthSalary rows. Every caller sets exactly one of ComponentId and
        /// DeductionId. Rows are stored when the caller calls SaveChanges.
        /// </summary>
        private void Add(AppDbContext db, int EmployeeId, int? ComponentId, int? DeductionId, decimal Rate, decimal Units, decimal Amount, bool IsArrear = false)
        {
            db.MonthSalaries.Add(new MonthSalary { PeriodId = period.Id, EmployeeId = EmployeeId, ComponentId = ComponentId, DeductionId = DeductionId, Rate = Rate, Units = Units, Amount = Amount, IsArrear = IsArrear });
        }

        private static decimal Prorate(decimal Amount, decimal PaidDays, decimal TotalDays)
        {
            // Returns 0 when TotalDays is zero or less.
            return TotalDays <= 0 ? 0 : Math.Round(Amount * PaidDays / TotalDays, 2);
        }

        private static int Cap(int Wages, int MaxSalary)
        {
            // A MaxSalary of 0 or less means no cap.
            return MaxSalary > 0 && Wages > MaxSalary ? MaxSalary : Wages;
        }

        private static int Rupees(decimal Amount)
        {
            // Midpoints round away from zero: 112.5 becomes 113 and -0.5 becomes -1.
            return (int)Math.Round(Amount, MidpointRounding.AwayFromZero);
        }

        private static int AgeAt(DateTime DateOfBirth, DateTime Date)
        {
            var age = Date.Year - DateOfBirth.Year;
            // Subtracts a year when the birthday has not yet come by Date. For example, someone
            // born on 15 June is 34, not 35, on 31 March of the year 35 years later.
            return DateOfBirth.Date > Date.AddYears(-age) ? age - 1 : age;
        }
    }
}
