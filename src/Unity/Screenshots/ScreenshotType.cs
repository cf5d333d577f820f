/*
 * Screenshot output formats: raw or PNG.
 */
namespace Unity.Screenshots
{
    public enum ScreenshotType
    {
        Raw,
        Png
    }
}
