/*
 * Shows one selection marker for an actor, chosen by indicator type (performer, friendly or enemy)
 * and by the actor's size, and drives a multi-hit marker shared with a second selection indicator.
 * SetActor must run first: it stores the actor guid and the multi-hit behaviour and points the
 * follow component at the actor's transform. Later calls use the guid to look up the actor's Size
 * in the library. SetMultiHitIndicatorActive links this indicator to another one and places the
 * multi-hit marker between their two active markers. The link is dropped when the type changes,
 * when SetActor runs, when the component is disabled, or when an event reports that the linked
 * actor's indicator was hidden.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.CommonLogic.Events;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.CommonLogic.Presentation
{
    [RequireComponent(typeof(UIFollowWorldTargetBhv))]
    public class ActorSelectionIndicatorBhv : MonoBehaviour
    {
        /// <summary>
        /// Enum values are cached once so the show and hide loops do not rebuild them; None is
        /// included, and its array is empty.
        /// </summary>
        private static readonly IndicatorType[] s_cachedIndicatorTypes = EnumUtils.GetValues<IndicatorType>();

        public enum IndicatorType
        {
            None = 0,
            Performer = 1,
            Friendly = 2,
            Enemy = 3,
        }

        [SerializeField]
        private UIFollowWorldTargetBhv m_followWorldTargetBhv;
        /// <summary>
        /// Each marker array holds one marker per actor size, at index Size - 1.
        /// </summary>
        [SerializeField]
        private GameObject[] m_performerIndicators;
        [SerializeField]
        private GameObject[] m_friendlyIndicators;
        [SerializeField]
        private GameObject[] m_enemyIndicators;
        [SerializeField]
        private Color m_enemyStealthColor;

        private ActorMultiHitIndicatorBhv m_multiHitIndicatorBhv;
        private ActorSelectionIndicatorBhv m_otherIndicatorBhv;
        /// <summary>
        /// Read in Awake from the image on the enemy marker for size 1, so SetEnemyTargetColor can
        /// restore it after SetEnemyStealthColor.
        /// </summary>
        private Color m_enemyTargetColor;

        public IndicatorType CurrentIndicatorType { get; private set; }
        public uint CurrentActorGuid { get; private set; }

        private void Awake()
        {
            CurrentActorGuid = 0;
            GameObject[] indicators = GetIndicatorArray(IndicatorType.Enemy);
            GameObject indicator = GetIndicator(indicators, 1);
            m_enemyTargetColor = indicator.GetComponentInChildren<Image>().color;
        }

        private void OnEnable()
        {
            AddListeners();
        }

        private void OnDisable()
        {
            // The multi-hit behaviour reference is cleared here, so SetActor must run again before
            // any method that reaches it.
            m_multiHitIndicatorBhv = null;
            m_otherIndicatorBhv = null;
            RemoveListeners();
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventActorIndicatorHidden>(HandleEventActorIndicatorHidden);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventActorIndicatorHidden>(HandleEventActorIndicatorHidden);
        }

        private void HandleEventActorIndicatorHidden(EventActorIndicatorHidden evt)
        {
            // Reacts only when the hidden indicator belongs to the actor this one is linked to,
            // since that indicator's marker was the multi-hit marker's second anchor.
            if (m_otherIndicatorBhv != null && m_otherIndicatorBhv.CurrentActorGuid == evt.m_actorGuid)
            {
                m_otherIndicatorBhv = null;
                HideMultiHitIndicators();
            }
        }

        private GameObject[] GetIndicatorArray(IndicatorType indicatorType)
        {
            // None maps to a new empty array, so loops over every type skip it; an undefined value
            // logs an error and returns null.
            switch (indicatorType)
            {
                case IndicatorType.None: return new GameObject[0];
                case IndicatorType.Performer: return m_performerIndicators;
                case IndicatorType.Friendly: return m_friendlyIndicators;
                case IndicatorType.Enemy: return m_enemyIndicators;

                default:
                    Debug.LogError($"{nameof(IndicatorType)} {indicatorType} not implemented.", gameObject);
                    return null;
            }
        }

        private GameObject GetIndicator(GameObject[] indicators, int slotSize)
        {
            // Sizes are 1-based: size 1 selects element 0 and size 2 selects element 1.
            int index = slotSize - 1;
            return indicators[index];
        }

        private GameObject GetActiveIndicator()
        {
            // Types are visited in declaration order (None, Performer, Friendly, Enemy), and the
            // first marker active in the hierarchy wins.
            foreach (IndicatorType indicatorType in s_cachedIndicatorTypes)
            {
                GameObject[] indicators = GetIndicatorArray(indicatorType);
                foreach (GameObject indicator in indicators)
                {
                    if (indicator.activeInHierarchy)
                        return indicator;
                }
            }

            return null;
        }

        private void HideSelectionIndicators()
        {
            foreach(IndicatorType indicatorType in s_cachedIndicatorTypes)
            {
                GameObject[] indicators = GetIndicatorArray(indicatorType);
                foreach(GameObject indicator in indicators)
                {
                    indicator.SetActive(false);
                }
            }
        }

        private void HideMultiHitIndicators()
        {
            m_multiHitIndicatorBhv.Hide();
        }

        private void HideAllIndicators()
        {
            HideSelectionIndicators();
            HideMultiHitIndicators();
        }

        public bool GetHasActiveIndicator()
        {
            return GetActiveIndicator() != null;
        }

        public void SetSelection(bool selected)
        {
            // The null-conditional calls cover markers that have no IndicatorAnimatorBhv.
            IndicatorAnimatorBhv activeIndicator = GetActiveIndicator().GetComponent<IndicatorAnimatorBhv>();
            if (selected)
            {
                activeIndicator?.OnSelected();
            }
            else
            {
                activeIndicator?.OnDeselected();
            }
        }

        public void SetEnemyTargetColor()
        {
            ActorInstance actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(CurrentActorGuid);
            GameObject[] indicators = GetIndicatorArray(IndicatorType.Enemy);
            // Only the enemy marker that matches the actor's current size is recoloured.
            Image targetImage = GetIndicator(indicators, actorInstance.Size).GetComponentInChildren<Image>();
            targetImage.color = m_enemyTargetColor;
        }

        public void SetEnemyStealthColor()
        {
            ActorInstance actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(CurrentActorGuid);
            GameObject[] indicators = GetIndicatorArray(IndicatorType.Enemy);
            // Uses the same size-based lookup as SetEnemyTargetColor, so the two methods switch
            // the colour of the same marker.
            Image targetImage = GetIndicator(indicators, actorInstance.Size).GetComponentInChildren<Image>();
            targetImage.color = m_enemyStealthColor;
        }

        public void SetIndicatorTypeActive(IndicatorType indicatorType)
        {
            // Asking for the current type again changes nothing, so the multi-hit link survives.
            if (CurrentIndicatorType == indicatorType)
                return;

            // Any real change hides every marker, including the multi-hit one. Example: going from
            // Friendly to Enemy for an actor of Size 2 hides everything, then shows
            // m_enemyIndicators[1].
            HideAllIndicators();

            if (indicatorType == IndicatorType.None)
            {
                CurrentIndicatorType = indicatorType;
                m_otherIndicatorBhv = null;
                return;
            }

            ActorInstance actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(CurrentActorGuid);
            GameObject[] indicators = GetIndicatorArray(indicatorType);
            GameObject indicator = GetIndicator(indicators, actorInstance.Size);
            
            indicator.SetActive(true);
            CurrentIndicatorType = indicatorType;
            m_otherIndicatorBhv = null;
        }

        public void SetMultiHitIndicatorActive(IndicatorType indicatorType, ActorSelectionIndicatorBhv otherIndicatorBhv)
        {
            HideMultiHitIndicators();

            ActorMultiHitIndicatorBhv.MultiHitIndicatorType multiHitIndicatorType;
            // Only Friendly and Enemy map to a multi-hit type; any other type logs an error and
            // leaves the multi-hit marker hidden.
            if (indicatorType == IndicatorType.Friendly)
            {
                multiHitIndicatorType = ActorMultiHitIndicatorBhv.MultiHitIndicatorType.Friendly;
            }
            else if (indicatorType == IndicatorType.Enemy)
            {
                multiHitIndicatorType = ActorMultiHitIndicatorBhv.MultiHitIndicatorType.Enemy;
            }
            else
            {
                Debug.LogError($"Unhandled {nameof(IndicatorType)} {indicatorType}.", gameObject);
                return;
            }

            // This indicator and the other one both need an active marker here, because those
            // markers' transforms are the two anchors.
            m_multiHitIndicatorBhv.SetIndicatorActive
            (
                multiHitIndicatorType,
                GetActiveIndicator().transform as RectTransform,
                otherIndicatorBhv.GetActiveIndicator().transform as RectTransform
            );

            // Kept so HandleEventActorIndicatorHidden can tell when the linked actor's indicator
            // goes away.
            m_otherIndicatorBhv = otherIndicatorBhv;
        }

        public void SetActor(uint actorGuid, ActorMultiHitIndicatorBhv multiHitIndicatorBhv)
        {
            CurrentActorGuid = actorGuid;
            m_multiHitIndicatorBhv = multiHitIndicatorBhv;
            m_otherIndicatorBhv = null;
            // The follow component now tracks whatever transform the query returns for this guid.
            QueryActorTransform queryActorTransform = QueryActorTransform.Trigger(actorGuid);
            m_followWorldTargetBhv.Target = queryActorTransform.Transform;
        }

        /// <summary>
        /// Restores the scale of each marker and its first child and resets any animator, but does
        /// not hide markers.
        /// </summary>
        public void ResetIndicators()
        {
            foreach(IndicatorType indicatorType in s_cachedIndicatorTypes)
            {
                GameObject[] indicator = GetIndicatorArray(indicatorType);

                foreach (GameObject go in indicator)
                {
                    go.transform.localScale = Vector3.one;

                    go.transform.GetChild(0).localScale = Vector3.one;

                    IndicatorAnimatorBhv animatorBhv = go.GetComponent<IndicatorAnimatorBhv>();
                    if(animatorBhv != null)
                    {
                        animatorBhv.Reset();
                    }
                }
            }

            // With the type set back to None, the next SetIndicatorTypeActive call with a non-None
            // type always passes its early-return check.
            CurrentIndicatorType = IndicatorType.None;
        }
    }
}
