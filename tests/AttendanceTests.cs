/*
 * Checks two attendance helpers against a new company. The first test turns one day's punches into
 * time slots for each employee. The second checks that IsWeekOff answers from the days set for a
 * location. Each test first calls Company.Create, which points the program at a new temporary data
 * folder, so no test sees rows left by another.
 */
using System;
using System.Linq;
using lorvonex.Classes;
using lorvonex.Models;
using Xunit;

namespace lorvonex.Tests
{
    public class AttendanceTests
    {
        [Fact]
        public void PunchesOfADayBecomeSlotsPerEmployee()
        {
            Company.Create();
            var day = new DateTime(2024, 4, 2);
            using (var app = new AppDbContext())
            {
                foreach (var (emp, hh, mm) in new[] { (1, 9, 0), (1, 13, 0), (1, 14, 0), (1, 18, 30), (2, 8, 0), (2, 16, 0) })
                    app.AttendancePunches.Add(new AttendancePunch { EmployeeId = emp, TimeStamp = day.AddHours(hh).AddMinutes(mm) });
                // This punch falls on the day after the one passed to
                // GenerateAttendancePunchSlots, and no slot in the expected list comes from it.
                app.AttendancePunches.Add(new AttendancePunch { EmployeeId = 1, TimeStamp = day.AddDays(1).AddHours(9) });
                app.SaveChanges();
            }

            Assert.True(DbFunctions.GenerateAttendancePunchSlots(day));

            using (var app = new AppDbContext())
            {
                var slots = app.AttendancePunchSlots.OrderBy(a => a.EmployeeId).ThenBy(a => a.Start).ToList()
                    .Select(a => (a.EmployeeId, a.Start.ToString("HH:mm"), a.End.ToString("HH:mm"), a.Minutes)).ToList();
                // Each slot runs from one punch to the next. Employee 1's four punches give three
                // back-to-back slots: 240, 60 and 270 minutes (09:00 to 13:00, 13:00 to 14:00,
                // 14:00 to 18:30). Employee 2's two punches give a single slot of 480 minutes.
                Assert.Equal(new[] { (1, "09:00", "13:00", 240), (1, "13:00", "14:00", 60), (1, "14:00", "18:30", 270), (2, "08:00", "16:00", 480) }, slots);
            }
        }

        [Fact]
        public void WeekOffFollowsTheLocationsOwnDays()
        {
            Company.Create();
            int locationId;
            using (var app = new AppDbContext())
            {
                var location = app.Locations.Add(new Location { Name = "Mysuru", StateName = "Karnataka" });
                app.SaveChanges();
                locationId = location.Id;
                // Friday is the only day set for this location; the location is saved first so
                // that its generated Id exists for the WeekOff row.
                app.WeekOffs.Add(new WeekOff { LocationId = locationId, Fri = true });
                app.SaveChanges();
            }

            // 5 April 2024 is a Friday, so it is a week off; 7 April 2024 is a Sunday, which is
            // not set here.
            Assert.True(DbFunctions.IsWeekOff(locationId, new DateTime(2024, 4, 5)));
            Assert.False(DbFunctions.IsWeekOff(locationId, new DateTime(2024, 4, 7)));
        }
    }
}
