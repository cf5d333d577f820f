/*
 * Three possible outcomes of a route choice: positive, neutral or negative.
 */
namespace Assets.Code.Map.Generation.Row
{
    public enum RouteChoiceResult
    {
        POSITIVE,
        NEUTRAL,
        NEGATIVE
    }
}
