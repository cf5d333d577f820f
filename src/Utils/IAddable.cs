/*
 * Object that can add another IAddable into itself.
 */
namespace Assets.Code.Utils
{
    public interface IAddable
    {
        void Add(IAddable addable);
    }
}
