/*
 * Read-only lowercase tag, a member that Unity's Component.tag already satisfies.
 */
namespace Assets.Code.Utils.Interfaces
{
    public interface ITagged
    {
        public string tag { get; }
    }
}
