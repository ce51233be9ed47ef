/*
 * Database helpers for payroll and attendance, each opening its own short-lived AppDbContext and
 * mostly logging failures through Logger.LogIt rather than throwing. SetActivePeriod chooses or
 * creates the current period, stores its id and name on EnVar, then calls SetActiveWorkProfiles
 * and SetActiveSalaries. Those two methods flip IsActive so that each active employee's newest
 * work profile and salary start date on or before the period end is the active one. Other helpers
 * step through periods and employees, turn a day's punches into time slots, test week-offs, list
 * employees with their department and designation, and build employee codes.
 */
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace lorvonex.Classes
{
    /// <summary>
    /// Stateless static helpers. Most methods use their own context, so one method's unsaved
    /// changes are never seen by another, and every write here is committed by SaveChanges before
    /// the next step.
    /// </summary>
    public class DbFunctions
    {
        /// <summary>
        /// The choice runs in order: the newest active period by DateStart, then the newest period
        /// of any kind (marked active), then an optional new one for the current month. If
        /// CreateIfNotExists is false and there are no periods, EnVar is left as it was. Any
        /// exception is logged and swallowed, so the caller cannot tell success from failure.
        /// </summary>
        public static void SetActivePeriod(bool CreateIfNotExists = false)
        {
            try
            {
                using(AppDbContext _context = new AppDbContext())
                {
                    var currentDate = DateTime.Now;                    
                    // Several periods may be flagged active; only the one with the latest
                    // DateStart is used, and the others keep their flag.
                    var period = _context.Periods.Where(a => a.IsActive == true).OrderByDescending(a => a.DateStart).FirstOrDefault();
                    if (period != null)
                    {
                        EnVar.ActivePeriodId = period.Id;
                        EnVar.ActivePeriodName = period.Name;
                    }
                    else
                    {
                        // With no active period, the most recent period by start date is promoted
                        // and saved as active before EnVar is set.
                        period = _context.Periods.OrderByDescending(a => a.DateStart).FirstOrDefault();
                        if (period != null)
                        {
                            period.IsActive = true;
                            _context.Entry(period).State = EntityState.Modified;
                            _context.SaveChanges();
                            EnVar.ActivePeriodId = period.Id;
                            EnVar.ActivePeriodName = period.Name;
                        }
                        else
                        {
                            if (CreateIfNotExists)
                            {                                
                                // For a current day in March, dateStart is 1 March and dateEnd is
                                // 1 April minus one day, which is 31 March, so the period covers
                                // the whole calendar month.
                                var currMonth = DateTime.Now.Month;
                                DateTime dateStart = new DateTime(currentDate.Year, currMonth, 1);
                                DateTime dateEnd = dateStart.AddMonths(1).AddDays(-1);
                                // This branch is reached only when the Periods table returned no
                                // row at all, and a period is created only when this count is
                                // zero.
                                int prevCount = _context.Periods.Where(a => a.DateStart <= dateEnd && a.DateEnd >= a.DateStart).Count();
                                if (prevCount == 0)
                                {
                                    period = new Period()
                                    {
                                        Name = dateStart.ToString("yyyy-MM"),
                                        DateStart = dateStart,
                                        DateEnd = dateEnd,
                                        IsActive = true,
                                        IsClosed = false
                                    };
                                    // SaveChanges fills in the database-generated Id, which EnVar
                                    // then reads.
                                    _context.Periods.Add(period);
                                    _context.SaveChanges();
                                    EnVar.ActivePeriodId = period.Id;
                                    EnVar.ActivePeriodName = period.Name;
                                }
                            }                            
                        }
                    }

                    // The profile and salary refresh runs for a found, promoted or newly created
                    // period, and is skipped when no period exists.
                    if (period != null)
                    {
                        SetActiveWorkProfiles(period.Id);
                        SetActiveSalaries(period.Id);
                    }                    
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "DbFunctions | SetActivePeriod | " + ex.Message);                
            }
        }

        /// <summary>
        /// Neighbours are found by DateStart, not by Id. The method returns the Id of the latest
        /// period starting strictly before the given one. It returns 0 when the id is unknown, when
        /// there is no earlier period, or on any error, so 0 means "none".
        /// </summary>
        public static int GetPreviousPeriod(int PeriodId)
        {
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    var period = _context.Periods.Where(a => a.Id == PeriodId).FirstOrDefault();
                    if(period == null)
                    {
                        return 0;
                    }

                    var prevPeriod = _context.Periods.Where(a => a.DateStart < period.DateStart).OrderByDescending(a => a.DateStart).FirstOrDefault();
                    if(prevPeriod  == null)
                    {
                        return 0;
                    }
                    return prevPeriod.Id;

                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "DbFunctions | GetPreviousPeriod | " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Mirror of GetPreviousPeriod: the earliest period starting strictly after the given one.
        /// It returns 0 for an unknown id, for the last period, or on error.
        /// </summary>
        public static int GetNextPeriod(int PeriodId)
        {
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    var period = _context.Periods.Where(a => a.Id == PeriodId).FirstOrDefault();
                    if (period == null)
                    {
                        return 0;
                    }

                    var nextPeriod = _context.Periods.Where(a => a.DateStart > period.DateStart).OrderBy(a => a.DateStart).FirstOrDefault();
                    if (nextPeriod == null)
                    {
                        return 0;
                    }
                    return nextPeriod.Id;

                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "DbFunctions | GetPreviousPeriod | " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Steps forward by Id through employees that are active and in service for some part of
        /// DateStart..DateEnd. In service means they joined by DateEnd and either have no exit date
        /// or exit on or after DateStart. It returns null when there is no later employee or on
        /// error.
        /// </summary>
        public static Employee GetNextEmployee(int EmployeeId, DateTime DateStart, DateTime DateEnd)
        {
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    var employee = _context.Employees.Where(a => a.IsActive == true 
                        && a.Id > EmployeeId
                        && a.DateOfJoining <= DateEnd && (a.DateOfExit == null || a.DateOfExit >= DateStart)
                        ).OrderBy(a => a.Id).FirstOrDefault();
                    return employee;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "DbFunctions | GetNextEmployee | " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same filter as GetNextEmployee, stepping backward. It takes the highest Id below
        /// EmployeeId and returns null at the start of the list or on error.
        /// </summary>
        public static Employee GetPreviousEmployee(int EmployeeId, DateTime DateStart, DateTime DateEnd)
        {
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    var employee = _context.Employees.Where(a => a.IsActive == true
                        && a.Id < EmployeeId
                        && a.DateOfJoining <= DateEnd && (a.DateOfExit == null || a.DateOfExit >= DateStart)
                        ).OrderByDescending(a => a.Id).FirstOrDefault();
                    return employee;
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "DbFunctions | GetNextEmployee | " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Activates the work profiles for the given period
        /// </summary>
        /// <param name="PeriodId"></param>
        public static void SetActiveWorkProfiles(int PeriodId)
        {
            // Defaults for new profiles are the alphabetically first Location, CostCenter,
            // Department, Designation and Shift. Each one stays 0 when its table is empty.
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {

                    var period = _context.Periods.Find(PeriodId);
                    if (period == null) return;

                   
                    int defaultLocationId = 0;
                    int defaultCostCenterId = 0;
                    int defaultDepartmentId = 0;
                    int defaultDesignationId = 0;
                    int defaultShiftId = 0;

                    if(_context.Locations.Count() > 0)
                    {
                        defaultLocationId = _context.Locations.OrderBy(a => a.Name).First().Id;
                    }

                    if(_context.CostCenters.Count() > 0)
                    {
                        defaultCostCenterId = _context.CostCenters.OrderBy(a => a.Name).First().Id;
                    }

                    if(_context.Departments.Count() > 0)
                    {
                        defaultDepartmentId = _context.Departments.OrderBy(a => a.Name).First().Id;
                    }

                    if(_context.Designations.Count() > 0)
                    {
                        defaultDesignationId = _context.Designations.OrderBy(a => a.Name).First().Id;
                    }

                    if(_context.Shifts.Count() > 0)
                    {
                        defaultShiftId = _context.Shifts.OrderBy(a => a.Name).First().Id;
                    }


                    // The filter uses the employee's IsActive flag only; joining and exit dates
                    // are not checked here.
                    var employees =  _context.Employees.Where(a => a.IsActive == true).Select(a => a.Id).ToList();                    
                    foreach(var empid in employees)
                    {
                        var workProfiles = _context.WorkProfiles.Where(a => a.EmployeeId == empid).OrderByDescending(a => a.StartDate).ToList();
                        // An employee with no profile gets one starting at the period start with
                        // the defaults, and it is active. The employee's remaining steps are
                        // skipped.
                        if (workProfiles.Count == 0)
                        {
                            _context.WorkProfiles.Add(new WorkProfile()
                            {
                                StartDate = period.DateStart,
                                EmployeeId = empid,
                                LocationId = defaultLocationId,
                                CostCenterId = defaultCostCenterId,
                                DepartmentId = defaultDepartmentId,
                                DesignationId = defaultDesignationId,
                                ShiftId = defaultShiftId,
                                IsActive = true
                            });
                            _context.SaveChanges();

                            continue;
                        }
                        // The walk goes newest first, so the first profile starting on or before
                        // the period end becomes active. Older ones and later-starting ones are
                        // set inactive. For example, with profiles starting 1 Jan, 1 Mar and 1 Jun
                        // and a period ending 30 Apr, the Jun profile is turned off, Mar is turned
                        // on, and Jan is turned off if it was on.
                        bool latestFound = false;
                        foreach(var w in workProfiles.OrderByDescending(a => a.StartDate))
                        {
                            // Profiles starting after the period end are always written back as
                            // inactive, even when already inactive.
                            if (w.StartDate > period.DateEnd)
                            {
                                w.IsActive = false;
                                _context.Entry(w).State = EntityState.Modified;
                                _context.SaveChanges();
                            }
                            else
                            {
                                if (latestFound == false)
                                {
                                    w.IsActive = true;
                                    _context.Entry(w).State = EntityState.Modified;
                                    _context.SaveChanges();
                                    latestFound = true;
                                }
                                else
                                {
                                    // Older profiles are only saved when their flag actually
                                    // changes.
                                    if (w.IsActive == true)
                                    {
                                        w.IsActive = false;
                                        _context.Entry(w).State = EntityState.Modified;
                                        _context.SaveChanges();
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "DbFunctions | SetActiveWorkProfiles() | " + ex.Message);
            }
        }

        /// <summary>
        /// Activates the salary for the given period
        /// </summary>
        /// <param name="PeriodId"></param>
        public static void SetActiveSalaries(int PeriodId)
        {
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    // This context is used only for reading. The flag updates are made by
                    // SetActiveSalary, which opens its own context per start date.
                    var period = _context.Periods.Find(PeriodId);
                    if (period == null) return;

                 

                    var employees = _context.Employees.Where(a => a.IsActive == true).Select(a => a.Id).ToList();
                    foreach (var empid in employees)
                    {
                        // Salary rows are grouped by StartDate, one row per component. Taking
                        // distinct dates lets a whole salary set be switched on or off together.
                        var startDates = _context.Salaries.Where(a => a.EmployeeId == empid).OrderByDescending(a => a.StartDate).Select(a => a.StartDate).Distinct().ToList();
  
                       
                        bool latestFound = false;

                        // The in-memory sort sets the newest-first order that the latestFound
                        // logic depends on.
                        foreach(var startDate in startDates.OrderByDescending(a => a.Date))
                        {
                            // This follows the same rule as work profiles: sets starting after the
                            // period end are inactive, the newest set starting on or before it is
                            // active, and older sets are inactive.
                            if (startDate > period.DateEnd)
                            {
                                SetActiveSalary(empid, startDate, false);
                            }
                            else
                            {
                                if (latestFound == false)
                                {
                                    SetActiveSalary(empid, startDate, true);
                                    latestFound = true;
                                }
                                else
                                {
                                    SetActiveSalary(empid, startDate, false);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex1)
            {
                Logger.LogIt("error", "DbFunctions | SetActiveWorkProfiles() | " + ex1.Message);
            }
        }

        /// <summary>
        /// Starts the employee's salary at a new date from the salary before it, so that the date holds every component.
        /// Does nothing if the date already holds salary rows.
        /// </summary>
        public static void CarrySalaryForward(int EmployeeId, DateTime StartDate)
        {
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    // Running it twice for the same date adds nothing, because rows already
                    // present at StartDate stop it.
                    if (_context.Salaries.Where(a => a.EmployeeId == EmployeeId && a.StartDate == StartDate).Count() > 0) return;
                    // The cast to DateTime? makes FirstOrDefault yield null rather than a default
                    // date when no earlier salary exists. In that case nothing is copied.
                    var prevDate = _context.Salaries.Where(a => a.EmployeeId == EmployeeId && a.StartDate < StartDate).OrderByDescending(a => a.StartDate).Select(a => (DateTime?)a.StartDate).FirstOrDefault();
                    if (prevDate == null) return;
                    // Every row of the latest earlier set is copied with its component, amount and
                    // IsActive flag. For example, rows for components 1 and 2 at 1 Jan, carried to
                    // 1 Apr, give two new rows at 1 Apr with the same amounts. All of them are
                    // saved in one SaveChanges.
                    foreach (var sal in _context.Salaries.Where(a => a.EmployeeId == EmployeeId && a.StartDate == prevDate.Value).ToList())
                    {
                        _context.Salaries.Add(new Salary { EmployeeId = EmployeeId, StartDate = StartDate, ComponentId = sal.ComponentId, Amount = sal.Amount, IsActive = sal.IsActive });
                    }
                    _context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "DbFunctions | CarrySalaryForward() | " + ex.Message);
            }
        }

        /// <summary>
        /// Sets IsActive on every salary row of one employee's set at StartDate. Only rows whose
        /// flag differs are saved, so calling it with the current state writes nothing.
        /// </summary>
        private static void SetActiveSalary(int EmployeeId, DateTime StartDate, bool IsActive)
        {
            try
            {
                using (AppDbContext _context = new AppDbContext())
                {
                    foreach (var record in  _context.Salaries.Where(a => a.EmployeeId == EmployeeId && a.StartDate == StartDate)) { 
                        if(record.IsActive != IsActive)
                        {
                            record.IsActive = IsActive;
                            _context.Entry(record).State = EntityState.Modified;
                            _context.SaveChanges();
                        }                      
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "DbFunctions | SetActiveSalary() | " + ex.Message);
            }
        }

        /// <summary>
        /// Generates Slots for the Employee or all employees of a given day
        /// </summary>
        /// <param name="EmployeeId"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool GenerateAttendancePunchSlots(DateTime date, int EmployeeId = 0)
        {
            try
            {                               
                List<AttendancePunch> Punches = new List<AttendancePunch>();
                // The date is cut to midnight and the window runs to 23:59:59 of the same day.
                // With EmployeeId 0 every employee's punches are taken, sorted by employee and
                // then time, so each employee's punches are consecutive.
                date = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                DateTime dateMidNight = date.AddDays(1).AddSeconds(-1);
                using (AppDbContext _context = new AppDbContext())
                {
                    Punches = _context.AttendancePunches.Where(a => a.TimeStamp >= date && a.TimeStamp <= dateMidNight
                        && ((EmployeeId > 0 ? a.EmployeeId == EmployeeId : true))).OrderBy(a => a.EmployeeId).ThenBy(a => a.TimeStamp).ToList();
                }
                
                // prevTime and prevManual carry the previous punch between iterations. isFirstTime
                // marks the first punch of each employee, because only then is a new employee's
                // chain of slots started.
                DateTime prevTime = date;
                bool prevManual = false;
                int prevEmpId = 0;
                var isFirstTime = true;

                // Each punch is handled in a fresh context, and every change is saved before the
                // next punch reads slots back.
                foreach(var punch in Punches.Where(a => EmployeeId > 0 ? a.EmployeeId == EmployeeId : true).OrderBy(a => a.EmployeeId).ThenBy(a => a.TimeStamp))
                {

                    // A change of employee restarts the chain. prevEmpId starts at 0, so the first
                    // punch always counts as first.
                    if (prevEmpId != punch.EmployeeId)
                        isFirstTime = true;
                    using (AppDbContext _context = new AppDbContext())
                    {
                        // When more than one slot starts exactly at this punch time, all of them
                        // are deleted. This clears duplicates left by earlier runs before the slot
                        // lookups below.
                        if (_context.AttendancePunchSlots.Where(a => a.EmployeeId == punch.EmployeeId && a.Start == punch.TimeStamp).Count() > 1)
                        {
                            _context.AttendancePunchSlots.RemoveRange(_context.AttendancePunchSlots.Where(a => a.EmployeeId == punch.EmployeeId && a.Start == punch.TimeStamp).ToList());
                            _context.SaveChanges();
                        }

                        if (isFirstTime== true)
                        {     
                            // On the first punch of a day, slots that start that day before this
                            // punch are removed. Slots are then rebuilt from the first punch
                            // onward.
                            if(_context.AttendancePunchSlots.Where(a => a.EmployeeId == punch.EmployeeId && a.Start < punch.TimeStamp && a.Start >= date).Count() > 0)
                            {
                                _context.AttendancePunchSlots.RemoveRange(_context.AttendancePunchSlots.Where(a => a.EmployeeId == punch.EmployeeId && a.Start < punch.TimeStamp && a.Start >= date).ToList());
                                _context.SaveChanges();
                            }

                            // The first punch becomes a zero-length slot, or resets an existing
                            // slot at that time to zero length. Its End equals its Start, which is
                            // how the next punch finds it.
                            var firstRecord = _context.AttendancePunchSlots.Where(a => a.EmployeeId == punch.EmployeeId && a.Start == punch.TimeStamp).FirstOrDefault();
                            if (firstRecord == null)
                            {
                                _context.AttendancePunchSlots.Add(new AttendancePunchSlot()
                                {
                                    EmployeeId = punch.EmployeeId,
                                    Start = punch.TimeStamp,
                                    StartManual = punch.Manual,
                                    End = punch.TimeStamp,
                                    EndManual = punch.Manual,
                                    Minutes = 0,
                                    InOffice = true
                                });
                                _context.SaveChanges();
                            }
                            else
                            {
                                firstRecord.End = punch.TimeStamp;
                                firstRecord.EndManual = punch.Manual;
                                firstRecord.Minutes = 0;
                                _context.Entry(firstRecord).State = EntityState.Modified;
                                _context.SaveChanges();
                            }
                            prevTime = punch.TimeStamp;
                            prevManual = punch.Manual;
                            isFirstTime = false;
                        }
                        else
                        {
                            // The zero-length slot at the previous punch, if present, is stretched
                            // to this punch. For example, punches at 09:00, 13:00 and 14:00 first
                            // give a 09:00–09:00 slot. It becomes 09:00–13:00 with 240 minutes,
                            // and then a new 13:00–14:00 slot with 60 minutes is added.
                            var record = _context.AttendancePunchSlots.Where(a => a.EmployeeId == punch.EmployeeId && a.Start == prevTime && a.End == prevTime).FirstOrDefault();
                            if(record != null)
                            {
                                record.End = punch.TimeStamp;
                                record.EndManual = punch.Manual;
                                // TotalMinutes is cast to int, which truncates: a gap of 1 minute
                                // 59 seconds counts as 1.
                                record.Minutes = (int)(punch.TimeStamp - prevTime).TotalMinutes;
                                _context.Entry(record).State = EntityState.Modified;
                                _context.SaveChanges();
                            }
                            else
                            {
                                // Otherwise a slot starting at the previous punch is reused and
                                // its end moved, or a new slot is added. Every slot created here
                                // has InOffice set to true.
                                var record1 = _context.AttendancePunchSlots.Where(a => a.EmployeeId == punch.EmployeeId && a.Start == prevTime).FirstOrDefault();
                                if (record1 == null)
                                {
                                    _context.AttendancePunchSlots.Add(new AttendancePunchSlot()
                                    {
                                        EmployeeId = punch.EmployeeId,
                                        Start = prevTime,
                                        StartManual = prevManual,
                                        End = punch.TimeStamp,
                                        EndManual = punch.Manual,
                                        Minutes = (int)(punch.TimeStamp - prevTime).TotalMinutes,
                                        InOffice = true
                                    });
                                }
                                else
                                {
                                    record1.End = punch.TimeStamp;
                                    record1.EndManual = punch.Manual;
                                    record1.Minutes = (int)(punch.TimeStamp - prevTime).TotalMinutes;
                                    _context.Entry(record1).State = EntityState.Modified;
                                }
                                _context.SaveChanges();
                            }
                            // The current punch becomes the start of the next slot. A lone punch
                            // therefore leaves only its zero-length slot.
                            prevTime = punch.TimeStamp;
                            prevManual = punch.Manual;
                        }                     
                    }
                    prevEmpId = punch.EmployeeId;

                }


                // The method returns true when all punches were processed. Any exception stops the
                // loop partway, and the changes already saved stay in place, with false returned.
                return true;
            }
            catch(Exception ex)
            {
                Logger.LogIt("error", "DbFunctions | GenerateAttendanceSummary | " + ex.Message);
                return false;
            }
    
        }

        /// <summary>
        /// Reads the first WeekOff row for the location and checks the flag for the date's weekday.
        /// It returns false when the location has no row or on error.
        /// </summary>
        public static bool IsWeekOff(int LocationId, DateTime date)
        {
            try
            {
                using(AppDbContext _context = new AppDbContext())
                {
                    var weekOff = _context.WeekOffs.Where(a => a.LocationId == LocationId).FirstOrDefault();
                    if (weekOff == null) return false;

                    var day = date.DayOfWeek;
                    if(day == DayOfWeek.Sunday && weekOff.Sun == true)
                    {
                        return true;
                    }
                    if (day == DayOfWeek.Monday && weekOff.Mon == true)
                    {
                        return true;
                    }
                    if (day == DayOfWeek.Tuesday && weekOff.Tue == true)
                    {
                        return true;
                    }
                    if (day == DayOfWeek.Wednesday && weekOff.Wed == true)
                    {
                        return true;
                    }
                    if (day == DayOfWeek.Thursday && weekOff.Thu == true)
                    {
                        return true;
                    }
                    if (day == DayOfWeek.Friday && weekOff.Fri == true)
                    {
                        return true;
                    }
                    if (day == DayOfWeek.Saturday && weekOff.Sat == true)
                    {
                        return true;
                    }

                    return false;
                }
            }catch(Exception ex)
            {
                Logger.LogIt("error", "DbFunctions | IsWeekOff() | " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// The active employees in service during the period whose work profile in force at its end is at the location,
        /// by employee code, with that profile's department and designation.
        /// </summary>
        public static List<(Employee Employee, string Department, string Designation)> GetEmployeesOfLocation(int LocationId, Period period)
        {
            // Unlike most methods here, this one has no try/catch, so database errors reach the
            // caller. The period must not be null.
            var list = new List<(Employee Employee, string Department, string Designation)>();
            using (AppDbContext db = new AppDbContext())
            {
                var emps = db.Employees.Where(a => a.IsActive == true && a.DateOfJoining <= period.DateEnd && (a.DateOfExit == null || a.DateOfExit >= period.DateStart)).OrderBy(a => a.EmployeeCode).ToList();
                foreach (Employee emp in emps)
                {
                    // The profile in force is the one with the latest StartDate on or before the
                    // period end, whether or not it is flagged active. Employees without one, or
                    // whose profile is at another location, are left out.
                    var wp = db.WorkProfiles.Where(a => a.EmployeeId == emp.Id && a.StartDate <= period.DateEnd).OrderByDescending(a => a.StartDate).FirstOrDefault();
                    if (wp == null || wp.LocationId != LocationId) continue;
                    // Department and designation names come back null when their id matches no
                    // row.
                    list.Add((emp,
                        db.Departments.Where(a => a.Id == wp.DepartmentId).Select(a => a.Name).FirstOrDefault(),
                        db.Designations.Where(a => a.Id == wp.DesignationId).Select(a => a.Name).FirstOrDefault()));
                }
            }
            return list;
        }

        /// <summary>
        /// Every employee by name, with the department and designation of the active work profile (blank without one).
        /// </summary>
        public static List<(Employee Employee, string Department, string Designation)> GetEmployeesWithActiveProfile()
        {
            using (AppDbContext db = new AppDbContext())
            {
                // Active profiles are sorted newest first, so FirstOrDefault below picks each
                // employee's newest active profile when several are flagged active.
                var profiles = db.WorkProfiles.Where(a => a.IsActive == true).OrderByDescending(a => a.StartDate).ToList();
                var departments = db.Departments.ToList();
                var designations = db.Designations.ToList();
                // All employees are listed, inactive ones included. Names are matched against the
                // lists loaded above, so no query runs per employee.
                return db.Employees.OrderBy(a => a.DisplayName).ToList()
                    .Select(emp =>
                    {
                        var wp = profiles.FirstOrDefault(a => a.EmployeeId == emp.Id);
                        // An employee without an active profile gets empty strings. A profile
                        // whose department or designation id matches no row gives null.
                        return (emp,
                            wp == null ? "" : departments.Where(a => a.Id == wp.DepartmentId).Select(a => a.Name).FirstOrDefault(),
                            wp == null ? "" : designations.Where(a => a.Id == wp.DesignationId).Select(a => a.Name).FirstOrDefault());
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// The code is Prefix, then the result of Functions.AddPrefix called with "0", the id text
        /// and Len, then Suffix. Only when no prefix or suffix is given and Len is 1 are the values
        /// read from the first AppConfig row.
        /// </summary>
        public static string GetEmployeeCode(int Id, string Prefix = "", string Suffix = "", short Len = 1)
        {
            if (string.IsNullOrEmpty(Prefix) && string.IsNullOrEmpty(Suffix) && Len == 1)
            {
                try
                {
                    using (AppDbContext _context = new AppDbContext())
                    {
                        var config = _context.AppConfigs.FirstOrDefault();
                        if (config != null)
                        {
                            Prefix = config.EmployeeCodePrefix;
                            Suffix = config.EmployeeCodeSuffix;
                            // A missing or zero configured length falls back to 1.
                            Len = config.EmployeeCodeLength.HasValue ? (short)config.EmployeeCodeLength.Value : (short)1;
                            if (Len == 0) Len = 1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogIt("error", "DbFunctions | GetEmployeeCode() | " + ex.Message);
                    // When the configuration cannot be read, an empty string is returned instead
                    // of a code built from the defaults.
                    return "";
                }
            }
            return Prefix + Functions.AddPrefix("0", Id.ToString(), Len) + Suffix;
        }
    }
}
