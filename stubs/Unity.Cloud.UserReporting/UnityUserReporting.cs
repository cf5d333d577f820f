// Stand-in for Unity.Cloud.UserReporting: the plugin entry point holding the current client, and the updater
// coroutine the game restarts each frame (the local client finishes its work at once, so it has none).
using System.Collections;
using Unity.Cloud.UserReporting.Client;

namespace Unity.Cloud.UserReporting.Plugin
{
    public static class UnityUserReporting
    {
        static UserReportingClient s_Client;

        public static UserReportingClient CurrentClient
        {
            get
            {
                if (s_Client == null) Configure(new UserReportingClientConfiguration());
                return s_Client;
            }
        }

        public static void Configure(UserReportingClientConfiguration configuration) => Configure(null, configuration);

        /// <summary>platform is the game's IUserReportingPlatform; the local client keeps it but needs none.</summary>
        public static void Configure(object platform, UserReportingClientConfiguration configuration) =>
            s_Client = new UserReportingClient(configuration, platform);

        public static bool IsClientConfigured() => s_Client != null;
    }

    public class UnityUserReportingUpdater : IEnumerator
    {
        public object Current => null;
        public bool MoveNext() => false;
        public void Reset() { }
    }
}
