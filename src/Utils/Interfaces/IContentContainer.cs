/*
 * Generic holder that returns its content of type ContentType.
 */
namespace Assets.Code.Utils.Interfaces
{
    public interface IContentContainer<ContentType>
    {
        ContentType GetContent();
    }
}
