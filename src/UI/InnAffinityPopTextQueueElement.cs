/*
 * Queue entry for inn affinity pop text that merges later entries into itself: the first number
 * becomes its NumberData and every later one is added to NumbersHistory.
 */
using Assets.Code.Actor;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.UI
{
    public class InnAffinityPopTextQueueElement : PopTextQueueElement
    {
        public List<float> NumbersHistory;

        public InnAffinityPopTextQueueElement(uint actorGuid, EffectDisplayType effectDisplayType, bool combinable = true)
            : base(actorGuid, effectDisplayType, combinable)
        { }

        public override void Combine(PopTextQueueElement other)
        {
            // Combining numbers
            if (NumberData != null)
            {
                // A missing number on the other entry is stored as 0.
                NumbersHistory.Add(other.NumberData.GetValueOrDefault());
            }
            else
            {
                NumberData = other.NumberData.GetValueOrDefault();    
            }
        }
    }
}
