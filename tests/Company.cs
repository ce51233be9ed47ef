using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using lorvonex.Classes;
using lorvonex.Models;
using Xunit;

// The tests share the program's static state (EnVar), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lorvonex.Tests
{
    /// <summary>Makes a company file in a new temporary data folder, as the program's "create company" does.</summary>
    public static class Company
    {
        public static void Create(string name = "Test Company")
        {
            EnVar.AppDataPath = Directory.CreateTempSubdirectory("lorvonex").FullName;
            EnVar.loginuser = new User { Username = "admin" };
            SynchronizationContext context = SynchronizationContext.Current;
            try
            {
                // Off xunit's synchronization context, which would wait for the async void GenerateListOfCompanies forever.
                // (Task.Run alone is not enough: a busy thread pool lets the wait run the task inline on this thread.)
                SynchronizationContext.SetSynchronizationContext(null);
                Assert.True(DbOperations.CreateNewCompany(name, "Line 1", "Line 2", "Bengaluru", "Karnataka",
                    new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), out string message), message);
            }
            // CreateNewCompany ends with GenerateListOfCompanies, whose error path names MessageBox: on Linux that
            // method cannot be compiled (no PresentationFramework) once the company file is already complete.
            catch (FileNotFoundException ex) when (ex.FileName != null && ex.FileName.StartsWith("PresentationFramework")) { }
            finally { SynchronizationContext.SetSynchronizationContext(context); }
        }
    }
}
