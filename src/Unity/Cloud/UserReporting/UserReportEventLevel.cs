using System;
using System.ComponentModel;

namespace Unity.Cloud.UserReporting
{
    /// <summary>
    /// Level of debug message recorded by the user reporting system.
    /// </summary>
    [Serializable]
    public enum UserReportEventLevel
    {
        /// <summary>
        /// Informational messages.
        /// </summary>
        [Description("Informational messages.")]
        Info,

        /// <summary>
        /// Success messages.
        /// </summary>
        [Description("Success messages.")]
        Success,

        /// <summary>
        /// Warning messages.
        /// </summary>
        [Description("Warnings messages.")]
        Warning,

        /// <summary>
        /// Error messages.
        /// </summary>
        [Description("Error messages.")]
        Error
    }
}
