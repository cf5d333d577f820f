using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The tracker stand-in started as a program (the README's command runs it): it prints its address, and a ticket posted
    /// there is kept in the folder it was given.
    /// </summary>
    public class IssueTrackerStartTests
    {
        [Fact]
        public void TheTrackerProgramPrintsItsAddressAndKeepsATicketPostedThereInItsFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tracker-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "IssueTracker.dll"));
            start.ArgumentList.Add(folder);
            using Process tracker = Process.Start(start);
            try
            {
                string address = tracker.StandardOutput.ReadLine();
                const string ticket = "{\"fields\":{\"summary\":\"Car stalls\"}}";
                using var http = new HttpClient();
                HttpResponseMessage answer = http.PostAsync(address + "/rest/api/2/issue", new StringContent(ticket, Encoding.UTF8, "application/json")).Result;
                Assert.Equal("{\"id\":\"1\"}", answer.Content.ReadAsStringAsync().Result);
                Assert.Equal(ticket, File.ReadAllText(Path.Combine(folder, "1", "ticket.json")));
            }
            finally
            {
                tracker.Kill();
                tracker.WaitForExit();
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
