/*
 * Stores each log message as an unsynced AppLog row stamped with the current user and UTC time,
 * and swallows any failure so logging never throws to callers.
 */
using System;
using lorvonex.Models;

namespace lorvonex.Classes
{
    public class Logger
    {
        public static void LogIt(string logtype, string logdescription)
        {
            try
            {
                using var context = new AppDbContext();
                context.AppLogs.Add(new AppLog() { LogType = logtype, LogDescription = logdescription, Username = EnVar.loginuser.Username, Ts= DateTime.UtcNow, Synced = false });
                context.SaveChanges();
            }
            catch (Exception) { }
        }
    }
}
