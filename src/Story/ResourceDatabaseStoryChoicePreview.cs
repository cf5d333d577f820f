using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Story
{
    /// This class must match the name of the file it is contained in
    [CreateAssetMenu(fileName = "StoryChoicePreviewDatabase", menuName = "TalbeVik/ResourceDatabase/Story Choice Preview")]
    public class ResourceDatabaseStoryChoicePreview : ResourceDatabaseObject<ResourceStoryChoicePreview>
    {
    }
}
