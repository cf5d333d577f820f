/*
 * Gives static access to the shared LightPositions asset instance.
 */
namespace Assets.Code
{
    public static class FXFacade
    {
        public static LightPositions LightPositionTypes => LightPositions.Instance;
    }
}
