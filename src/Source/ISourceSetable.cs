
/*
 * Assigns a source by its type and a string id.
 */
namespace Assets.Code.Source
{
    public interface ISourceSetable
    {
        void SetSource(SourceType sourceType, string sourceId);
    }
}
