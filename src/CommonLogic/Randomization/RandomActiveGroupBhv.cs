/*
 * On Start, hides every target, then picks a random count between the clamped min and max using
 * the RANDOM_GAMEOBJECT identifier. It then activates that many targets, each drawn from a DeckInt
 * built over their indices.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using UnityEngine;

namespace Assets.Code.CommonLogic.Randomization
{
    /// <summary>
    /// Using this controller will randomly choose and activate child items. 
    /// </summary>
    [AddComponentMenu("TalbeVik/Gameplay/Random Active Group")]
    public class RandomActiveGroupBhv : MonoBehaviour
    {
        [Header("Targets")]
        [SerializeField]
        [Tooltip("List of targets to randomize")]
        private List<Transform> m_targets;

        [Header("Random")]
        [SerializeField]
        [Tooltip("What is the minimum number of objects that should be active?")]
        private int m_MinActiveObjects = 1;

        [SerializeField]
        [Tooltip("What is the maximum number of objects that should be active?")]
        private int m_MaxActiveObjects = 2;

        void Start()
        {
            // An empty m_targets list makes the direct children of this transform the targets, and
            // GetTargetAtIndex follows the same rule.
            int totalObjs = (m_targets.Count == 0) ? transform.childCount : m_targets.Count;

            // Deactivate all child objects first
            List<int> indexList = new List<int>(totalObjs);

            for (int i = 0; i < totalObjs; i++)
            {
                // Every target stays inactive unless it is drawn below.
                GetTargetAtIndex( i ).gameObject.SetActive(false);
                indexList.Add(i);
            }

            DeckInt activeIndexDeck = new DeckInt(indexList);

            // Both bounds are clamped to the target count, so min 1 and max 2 with one target asks
            // Range for 1 to 1.
            int totalNumberOfActiveObjects = RandomContainer.Range(RandomIdentifier.RANDOM_GAMEOBJECT, Mathf.Min(m_MinActiveObjects, totalObjs), Mathf.Min(m_MaxActiveObjects, totalObjs));
            for (int i = 0; i < totalNumberOfActiveObjects; i++)
            {
                int activeIndex = activeIndexDeck.GetRandomValue(RandomIdentifier.RANDOM_GAMEOBJECT);

                // Activate one of the child objects
                GetTargetAtIndex(activeIndex).gameObject.SetActive(true);
            }
        }

        private Transform GetTargetAtIndex( int index )
        {
            if ( m_targets.Count == 0 )
            {
                return transform.GetChild( index );
            } else
            {
                return m_targets[index];
            }
        }
    }
}
