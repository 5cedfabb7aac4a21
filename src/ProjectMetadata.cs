/*
 * Holds a version string as a compile-time constant.
 */
namespace SolmeTix.Extended.Android
{
#pragma warning disable CA1707
    public static class ProjectMetadata
    {
        /// <summary>
        /// Being const, this value is copied into any assembly that references it when that
        /// assembly compiles.
        /// </summary>
        public const string Version = "2.11.0";
    }
#pragma warning restore CA1707
}
