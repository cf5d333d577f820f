/*
 * Sets up one selectable path entry for an actor and lets callers toggle a notification marker on
 * it. Init records the path id, highlights the entry when it is the actor's current path, and
 * builds a label from the path name plus candle icons for the path's run goals. It also builds a
 * description string and hands it to the tooltip through a post-start callback.
 */
using Assets.Code.Actor;
using Assets.Code.Source;
using Assets.Code.ui;
using Assets.Code.UI.Tooltips;
using TMPro;
using UnityEngine;

namespace Assets.Code.UI
{
    public class ActorPathSelectBhv : MonoBehaviour
    {
        public string PathId { get { return m_pathId; } }

        [SerializeField]
        private GameObject m_notificationObj;

        private string m_pathId;

        public void Init(ActorDataPath path, ActorInstance actor)
        {
            m_pathId = path.Id;
            // Both branches call the button, so calling Init again also clears a highlight left
            // from an earlier call.
            if (path.Id == actor.ActorDataPath.Id)
            {
                GetComponent<HighlightableIconButtonBhv>().Select();
            }
            else
            {
                GetComponent<HighlightableIconButtonBhv>().Deselect();
            }

            string pathName = ActorPathDescription.GetNameWithIconString(path, actor.ActorDataClass.m_LocalizationGender);
            // With no run goals the label is only the name and icon string.
            if (path.ActorDataRunGoals != null)
            {
                foreach (SourceDefinition<Run.RunGoalDefinition> sourceRunGoal in path.ActorDataRunGoals.SourceRunGoals)
                {
                    // Each goal adds one candle per score point; goals scoring 2 and 1 append
                    // three space-separated candle icons.
                    for (int i = 0; i < sourceRunGoal.Definition.m_Score; ++i)
                    {
                        pathName += " " + Utils.Singleton<Locale.Localization>.Instance.GetString("candle_icon", true);
                    }
                }
            }
            string pathTooltip = ActorPathDescription.GetDescriptionString(path, actor, true);
            ((TextMeshProUGUI)GetComponentInChildren<TextMeshProUGUI>()).text = pathName;
            TextTooltipBhv tooltip = GetComponent<TextTooltipBhv>();
            // The tooltip text is built now and captured, and Populate runs only after the
            // tooltip's own start.
            tooltip.AddPostStartCallback(() =>
            {
                tooltip.Populate(pathTooltip);
            });
        }

        public void SetNotificationActive(bool active)
        {
            m_notificationObj.SetActive(active);
        }
    }
}
