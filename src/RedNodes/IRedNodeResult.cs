/*
 * Result that exposes its data as a single string.
 */
namespace Assets.Code.RedNodes
{
    public interface IRedNodeResult
    {
        string Data { get; }
    }
}
