using System;


namespace Unity.Cloud.Authorization
{
    /// <summary>
    /// Defines the license that a user has, which can affect which features are available to them in a product. When a feature is
    /// free to use by all license levels, the license level is set to <see cref="F:Unity.Cloud.Authorization.LicenseLevel.None" />.
    /// </summary>
    [Serializable]
    public enum LicenseLevel
    {
        /// <summary>
        ///   <para>Default license level.</para>
        /// </summary>
        None = 0,
        /// <summary>
        ///   <para>The most basic license level.</para>
        /// </summary>
        Personal = 10,
        /// <summary>
        /// The levels are spaced by 10, so they can be compared in order and new levels can be
        /// inserted between them without renumbering.
        /// </summary>
        Plus = 20,
        /// <summary>
        /// Pro has the highest value of the levels defined here.
        /// </summary>
        Pro = 30,
    }
}
