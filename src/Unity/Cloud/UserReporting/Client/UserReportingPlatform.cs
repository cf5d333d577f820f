using System;
using System.Collections.Generic;

using Unity.Cloud.UserReporting.Plugin.SimpleJson;


namespace Unity.Cloud.UserReporting.Client
{
    /// <summary>
    /// Allows you to specify how a user report measures metrics.
    /// </summary>
    public enum MetricsGatheringMode
    {
        /// <summary>
        /// Metrics are automatically gathered from the control panel.
        /// </summary>
        Automatic = 0,

        /// <summary>
        /// Metrics are not automatically gathered from the control panel.
        /// </summary>
        Manual = 1,

        /// <summary>
        /// Metrics are disabled.
        /// </summary>
        Disabled = 2
    }

    /// <summary>
    /// Platform layer used by the reporting client for JSON, networking, screenshots and per-frame
    /// hooks.
    /// </summary>
    public interface IUserReportingPlatform
    {
        T DeserializeJson<T>(string json);
        IDictionary<string, string> GetDeviceMetadata();
        void ModifyUserReport(UserReport userReport);
        /// <summary>
        /// Called with the client at the end of a frame.
        /// </summary>
        void OnEndOfFrame(UserReportingClient client);
        /// <summary>
        /// progressCallback receives two float progress values, and callback receives a success
        /// flag and the response bytes.
        /// </summary>
        void Post(string endpoint, string contentType, byte[] content, Action<float, float> progressCallback, Action<bool, byte[]> callback);
        /// <summary>
        /// task's result is handed to callback.
        /// </summary>
        void RunTask(Func<object> task, Action<object> callback);
        void SendAnalyticsEvent(string eventName, Dictionary<string, object> eventData);
        string SerializeJson(object instance);
        /// <summary>
        /// Screenshots are limited to maximumWidth by maximumHeight, and the callback receives the
        /// frame number and the image bytes.
        /// </summary>
        void TakeScreenshot(int frameNumber, int maximumWidth, int maximumHeight, object source, Action<int, byte[]> callback);
        /// <summary>
        /// Called with the client on each update.
        /// </summary>
        void Update(UserReportingClient client);
    }
}
