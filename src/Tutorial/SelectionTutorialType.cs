/*
 * Holds a selected TutorialType that defaults to STAGECOACH_INTRO, converts implicitly from a bare
 * TutorialType, and is rebuilt from JSON through the name stored under SELECTED_NAME_ID.
 */
using Newtonsoft.Json.Linq;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Tutorial
{
    [System.Serializable]
    public class SelectionTutorialType : SelectionCustomEnum<TutorialType>
    {
        public SelectionTutorialType() : base(TutorialType.STAGECOACH_INTRO)
        {
        }

        public SelectionTutorialType(TutorialType type) : base(type)
        {
        }

        
        public static implicit operator SelectionTutorialType(TutorialType type)
        {
            return new SelectionTutorialType(type);
        }

        new public static SelectionTutorialType FromJson(JToken token)
        {
            TutorialType type = TutorialType.Cast(token[SELECTED_NAME_ID].Value<string>());
            // When Cast finds no tutorial matching the stored name and returns null, the default
            // is used, so the result is never null.
            if (type == null)
            {
                type = TutorialType.STAGECOACH_INTRO;

            }
            return new SelectionTutorialType(type);
        }
    }
}
