using System;
using System.ComponentModel;

namespace Unity.Cloud.UserReporting
{
    /// <summary>
    /// A hint given to the user reporting dialog about the orientation and size of the screenshot. 
    /// </summary>
    [Serializable]
    public enum UserReportAppearanceHint
    {
        /// <summary>
        /// Displays the user report by default.
        /// </summary>
        [Description("Displays the user report by default.")]
        Normal,

        /// <summary>
        /// Preferred layout is landscape.
        /// </summary>
        [Description("Preferred layout is landscape.")]
        Landscape,

        /// <summary>
        /// Preferred layout is portrait.
        /// </summary>
        [Description("Preferred layout is portrait.")]
        Portrait,

        /// <summary>
        /// Preferred layout is large.
        /// </summary>
        [Description("Preferred layout is large.")]
        Large
    }
}
