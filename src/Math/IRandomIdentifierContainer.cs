/*
 * Supplies a string identifier and a saved flag, and is passed into each GetRandomValue draw.
 */
namespace Assets.Code.Math
{
    public interface IRandomIdentifierContainer
    {
        string GetIdentifier();

        bool GetIsSaved();
    }
}
