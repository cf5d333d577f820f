/*
 * An editor-creatable asset holding a preview sprite and four boolean flags for a story choice
 * preview. This class holds data only.
 */
using UnityEngine;

namespace Assets.Code.Story
{
    [CreateAssetMenu(fileName = "StoryChoicePreview", menuName = "TalbeVik/Resources/Story Choice Preview")]
    public class ResourceStoryChoicePreview : ScriptableObject
    {
        public Sprite m_PreviewSprite;
        public bool m_AlwaysNeutral;
        public bool m_AlwaysPositive;
        public bool m_AlwaysNegative;
        public bool m_ReverseLogic;
    }
}
