/*
 * Lists an actor's character-sheet conditions and run goal whenever the bound data-context value
 * changes. OnChange reads the value as an actor GUID and shows the goal line with progress text, a
 * strike-through when complete and a reward tooltip. It then gathers buffs into tuples: visible
 * external class buffs that aren't unlocked, plus the actor's buff instances flagged as
 * character-sheet conditions. BuffDescription turns these into label, description and new-flag
 * triples, each shown in a pooled entry. Entries from the previous change are recycled first, and
 * after display the conditions are marked viewed so the new marker clears next time.
 */
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Duration;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.UI.DataContext;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;

using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{

/// <summary>
/// Behaviour class that deals with displaying all character condtions
/// </summary>
public class CharacterSheetConditionsUiBhv : UiDisplayDataContextElement
{
[SerializeField]
private GameObjectPoolBhv m_objectPool = null;
[SerializeField]
private GameObject m_memoriesContainer = null; //Needed to disable extra space between goal and memories
[SerializeField]
private GameObject m_goalContainer = null;
[SerializeField]
private TextMeshProUGUI m_goalLabel = null;

/// <summary>
/// View model objects to add to ui
/// </summary>
private List<GameObject> m_objectsAdded = new List<GameObject>();

private uint m_curActorGuid = 0;

protected override void OnEnable()
{
    base.OnEnable();
}

protected override void OnChange(IReadDataContextValue value)
{
    // An unset value means no sheet is bound, so the current list is left as it was.
    if(value.CurrentDataType == DataContextValue.DataType.Unset)
    {
        // no current sheet so we return
        return;
    }
    else
    {
        // The int value carries the actor GUID; an invalid GUID also leaves the display untouched.
        uint actorGuid = (uint) value.IntValue;
        if(!ActorUtils.IsValid(actorGuid))
        {
            return;
        }
        else
        {
            m_curActorGuid = actorGuid;
            // Shown by default and hidden below only for hire classes.
            m_memoriesContainer.SetActive(true);
        }
        ActorInstance actorInst = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
        string gender = null;
        // Hidden until a run goal is found, so actors without one show no goal line.
        m_goalContainer.SetActive(false);
        if(actorInst != null)
        {
            if(actorInst.ActorDataClass != null)
            {
                gender = actorInst.ActorDataClass.m_LocalizationGender;
                m_memoriesContainer.SetActive(!actorInst.ActorDataClass.IsHireClass);
            }
            RunGoalDefinition runGoal = actorInst.RunGoal;
            if(runGoal != null)
            {
                m_goalContainer.SetActive(true);
                var progressString = RunGoalDescription.GetProgressFlavourString(runGoal);
                // Uses the flavour text when there is some, otherwise the plain description, and
                // the progress string is appended after a space.
                if(string.IsNullOrEmpty(progressString))
                {
                    progressString = RunGoalDescription.GetDescription(runGoal);
                }
                m_goalLabel.text = progressString + " " + RunGoalDescription.GetProgressString(runGoal, actorInst);
                if(actorInst.GetIsRunGoalComplete(runGoal))
                {
                    m_goalLabel.fontStyle = FontStyles.Strikethrough;
                }
                else
                {
                    m_goalLabel.fontStyle = FontStyles.Normal;
                }

                var objectiveTooltip = m_goalLabel.GetComponent<TextTooltipBhv>();
                // Runs once the tooltip has started; the closure captures runGoal and formats its
                // score into the localized reward text.
                objectiveTooltip.AddPostStartCallback(() =>
                {
                    objectiveTooltip.Populate(string.Format(Singleton<Localization>.Instance.GetString("goal_candle_reward_tooltip"), runGoal.m_Score));
                });
            }
        }

        ClearConditions();
        DataExternalBuffs externalBuffReg = actorInst.ActorDataClass.DataExternalBuffs;
        // Tuple fields are, in order: definition, source type, source id, duration amount,
        // duration type and viewed flag.
        List<System.Tuple<BuffDefinition, SourceType, string, int, DurationType, bool>> charSheetBuffsTupleList = new List<System.Tuple<BuffDefinition, SourceType, string, int, DurationType, bool>>();
        if(actorInst.ActorDataClass.DataExternalBuffs != null)
        {
            foreach(BuffDefinition def in externalBuffReg.GetBuffs())
            {
                // Only visible external buffs that aren't unlocked are listed here, with source
                // CLASS, the class id, an amount of -1, infinite duration, and passed as already
                // viewed.
                if(!def.GetHasUnlock() && def.m_IsVisible)
                {
                    // Not unlocked so we'll treat it like a class debuff that's not applied.
                    charSheetBuffsTupleList.Add(new System.Tuple<BuffDefinition, SourceType, string, int, DurationType, bool>(def, SourceType.CLASS, actorInst.ActorDataClass.Id, -1, DurationType.INFINITE, true));
                }
            }
        }

        IReadOnlyList<BuffInstance> actorBuffs = actorInst.ReadOnlyBuffContainer.GetInstances();
        foreach(BuffInstance instance in actorBuffs)
        { 
            // If this debuff is a valid CharacterSheetCondition then put it in the list, else skip it.
            if(instance.IsCharacterSheetCondition)
            {
                charSheetBuffsTupleList.Add(new System.Tuple<BuffDefinition, SourceType, string, int, DurationType, bool>(instance.Definition, instance.SourceType, instance.SourceId, instance.GetDurationAmount(), instance.GetDurationType(), instance.IsViewed()));
            }
        }

        // Gender from the class data, or null when there is none, is passed for the wording; each
        // result holds the label, the tooltip description and the new flag.
        List<System.Tuple<string, string, bool>> conditionsStringsTupleList = BuffDescription.GetConditionsStrings(charSheetBuffsTupleList, gender);
        foreach(System.Tuple<string, string, bool> buffStringTuple in conditionsStringsTupleList)
        {
            // Entries spawn under the pool's own transform, which is also the layout root rebuilt
            // below.
            GameObject addObject = m_objectPool.Spawn(m_objectPool.transform);

            string newLabel = buffStringTuple.Item1;
            addObject.GetComponentInChildren<TextMeshProUGUI>().text = newLabel;
            DataContextBhv dataContext = addObject.GetComponent<DataContextBhv>();
            dataContext.SetStringValue("condition_label", newLabel);
            TextTooltipBhv tooltipComponent = addObject.GetComponentInChildren<TextTooltipBhv>();
            // Captures this iteration's tuple so each tooltip gets its own description once it has
            // started.
            tooltipComponent.AddPostStartCallback(() => 
            {
                    var description = buffStringTuple.Item2;
                    tooltipComponent.Populate(description);
            });

            bool isNew = buffStringTuple.Item3;
            // The entry's first child serves as the new marker.
            GameObject notificationObj = addObject.transform.GetChild(0).gameObject;
            if(isNew)
            {
                notificationObj.SetActive(true);
            }
            else
            {
                notificationObj.SetActive(false);
            }

            // Tracked so ClearConditions can return the entry to the pool on the next change or on
            // destroy.
            m_objectsAdded.Add(addObject);
        }

        ScrollRect scroll = GetComponentInChildren<ScrollRect>();
        // Scrolls back to the top for the newly shown actor.
        scroll.verticalNormalizedPosition = 1.0f;

        LayoutRebuilder.ForceRebuildLayoutImmediate(m_objectPool.transform as RectTransform);

        //mark all the conditions as "viewed" so that New! won't show
        foreach(BuffInstance instance in actorBuffs)
        {
            // This runs after the strings were built, so the current display still shows the
            // marker and only later refreshes drop it.
            if(instance.IsCharacterSheetCondition)
            {
                //mark each debuff that's added to the current condition list as "viewed" so the "New!" indicator turns off
                instance.MarkViewed();
            }
        }
    }
}

/// <summary>
/// Returns every tracked entry to the pool and empties the list; with nothing tracked it does
/// nothing.
/// </summary>
private void ClearConditions()
{
    foreach (GameObject go in m_objectsAdded)
    {
        m_objectPool.Recycle(go);
    }
    m_objectsAdded.Clear();
}

private void OnDestroy()
{
    ClearConditions();
}
}

}
