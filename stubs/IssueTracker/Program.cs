// Stand-in for the issue tracker server, started as a program: `dotnet run --project stubs/IssueTracker -- <folder>` keeps the
// tickets in the folder, prints the address to set as USER_REPORT_TRACKER_URL and serves until stopped (Ctrl+C).
using System;
using System.Threading;

namespace IssueTracker
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: IssueTracker <folder>");
                return 2;
            }
            using var tracker = new TrackerServer(args[0]);
            Console.WriteLine(tracker.Address);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
