/*
 * Fog modes to choose from, with NONE as the last member.
 */
namespace Assets.Code.Rendering.Lighting
{
    public enum FogType
    {
        LEGACY,
        UNITY,
        DD_FOG,
        NONE
    }
}
