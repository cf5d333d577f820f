// Stand-in for Unity.Cloud.UserReporting: what the local client reads of this machine.
using System;
using System.Collections.Generic;

namespace Unity.Cloud.UserReporting
{
    internal static class ReportingLocal
    {
        public static string DataPath() => UnityEngine.Application.persistentDataPath;

        public static void ScreenSize(out int width, out int height) { width = Math.Max(1, UnityEngine.Screen.width); height = Math.Max(1, UnityEngine.Screen.height); }

        public static IEnumerable<KeyValuePair<string, string>> DeviceMetadata()
        {
            yield return new KeyValuePair<string, string>("Platform", UnityEngine.Application.platform.ToString());
            yield return new KeyValuePair<string, string>("Version", UnityEngine.Application.version);
            yield return new KeyValuePair<string, string>("OperatingSystem", Environment.OSVersion.ToString());
            yield return new KeyValuePair<string, string>("DeviceName", Environment.MachineName);
            yield return new KeyValuePair<string, string>("ProcessorCount", Environment.ProcessorCount.ToString());
        }
    }
}
