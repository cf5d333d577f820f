/*
 * Builds a row of affinity pips for one connection between two actors. The row shows the leaning
 * before a change plus the pips that the change adds or removes, and only the changed pips are
 * animated. Play looks up both actors, sets their portraits and recycles the pips from the last
 * call. It then picks a colour, a pip count and a fill or remove timeline from three things:
 * whether a relationship exists, the sign of the previous leaning and the sign of the change.
 * Unchanged pips come from one pool and changed pips from another. The changed pips are posed at
 * the first frame of their timeline and only start playing when OnPlayPipSignal runs, which a
 * Timeline control track triggers through OnControlTimeStart.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Locale;
using Assets.Code.Tests;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Map;

namespace Assets.Code.Affinity.Presentation
{
    /// <summary>
    /// Play writes portraits and the relationship label to this required DataContextBhv, and each
    /// pooled pip carries its own DataContextBhv for its sprite and colour.
    /// </summary>
    [RequireComponent(typeof(DataContextBhv))]
    public class AffinityPipPresentationBhv : MonoBehaviour, IMonobehaviourValidationTest, ITimeControl
    {
        /// <summary>
        /// Records which case the last Play chose: gaining or losing pips, on the positive or the
        /// negative side.
        /// </summary>
        private enum PipChangeType
        {
            GainingPositive,
            GainingNegative,
            LosingPositive,
            LosingNegative
        }
        
        /// <summary>
        /// Negative spacing in the layout group makes pips overlap, and this value packs them
        /// tighter than the relationship spacing.
        /// </summary>
        [SerializeField] [Tooltip("Spacing to use before a Relationship is Formed")]
        private int m_UnattachedSpacing = -40;
        
        [SerializeField] [Tooltip("Spacing to use if the Hero is in a Relationship")]
        private int m_RelationshipSpacing = -20;

        [Header("Sprite Data")] 
        [SerializeField]
        private Color m_NeutralTint;
        /// <summary>
        /// An index into this list is drawn from the UI random stream for every pip, but it is only
        /// used when the connection has a relationship.
        /// </summary>
        [SerializeField] 
        private List<Sprite> m_PipSprites;  
        /// <summary>
        /// Used for every pip, changed or not, while no relationship exists.
        /// </summary>
        [SerializeField] 
        private Sprite m_NonRelationshipPipSprite;
        
        /// <summary>
        /// Fill timelines play on pips being gained and remove timelines on pips being lost, with
        /// one pair for each side.
        /// </summary>
        [Header("Timelines")]
        [SerializeField]
        private TimelineAsset m_PipNegativeFillTimeline;
        [SerializeField]
        private TimelineAsset m_PipNegativeRemoveTimeline;
        [SerializeField]
        private TimelineAsset m_PipPositiveFillTimeline;
        [SerializeField]
        private TimelineAsset m_PipPositiveRemoveTimeline;

        [Header("Layout")]
        [SerializeField] private HorizontalOrVerticalLayoutGroup m_PipContainer;
        
        /// <summary>
        /// True when the change moves pips into the filled state: a gain on the side the pips sit
        /// on, or any change from a leaning of zero.
        /// </summary>
        private bool m_IsPipFilling;

        /// <summary>
        /// True once Initialize has cached the DataContextBhv.
        /// </summary>
        private bool IsInitialize
        {
            get { return m_DataContextBhv != null; }
        }

        /// <summary>
        /// A leaning change of zero counts as negative, so it takes the negative-side branches.
        /// </summary>
        private bool IsPositiveChange
        {
            get { return (m_CurrentLeaningChange > 0); }
        }

        private DataContextBhv m_DataContextBhv;
        private int m_CurrentLeaningChange;
        private PipChangeType m_PipChangeType;
        private bool m_WillPlayRelationshipTest;
        /// <summary>
        /// Pips spawned by the last Play, kept so that ClearPips can return them to their pools on
        /// the next call.
        /// </summary>
        private List<GameObject> m_AffectedPipsAdded = new List<GameObject>();
        private List<GameObject> m_PipsAdded = new List<GameObject>();
        
        /// <summary>
        /// previousLeaning is signed, and the size of leaningChange is the number of animated pips.
        /// If either actor is missing from the actor library, the method returns after storing the
        /// change, and the previous call's pips stay in place.
        /// </summary>
        public void Play(AffinityConnection connection, uint primaryActorGuid, uint secondaryActorGuid, int previousLeaning, int leaningChange, 
            GameObjectPoolBhv pipPool, GameObjectPoolBhv affectedPipPool, bool shouldPlayPipSfx)
        {
            Initialize();
            m_CurrentLeaningChange = leaningChange;

            var primaryActor = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(primaryActorGuid);
            var secondaryActor = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(secondaryActorGuid);
            if (primaryActor == null || secondaryActor == null)
            {
                return;
            }

            var primaryActorDefinition = Singleton<ResourceDatabaseActors>.Instance.GetResource(primaryActor.ActorDataId).GetTopMostParent();
            var secondaryActorDefinition = Singleton<ResourceDatabaseActors>.Instance.GetResource(secondaryActor.ActorDataId).GetTopMostParent();

            // The actor with the higher team position is drawn on the left.
            bool primaryIsLeft = primaryActor.TeamPosition > secondaryActor.TeamPosition;
            Sprite leftPortrait = primaryIsLeft ? primaryActorDefinition.m_CombatBarPortrait : secondaryActorDefinition.m_CombatBarPortrait;
            Sprite rightPortrait = primaryIsLeft ? secondaryActorDefinition.m_CombatBarPortrait : primaryActorDefinition.m_CombatBarPortrait;
            m_DataContextBhv.SetSpriteValue("left_portrait", leftPortrait);
            m_DataContextBhv.SetSpriteValue("right_portrait", rightPortrait);

            // Recycled before building so that repeated calls do not stack pips in the container.
            ClearPips();

            AffinityRelationshipDefinition relationship = connection.GetCurrentRelationship();

            Color pipColour = m_NeutralTint;
            Color positiveDarkColour = CommonUiBhv.Instance.PositiveDarkColour;
            Color negativeDarkColour = CommonUiBhv.Instance.NegativeDarkColour;
            
            // Both values are magnitudes: leaningCount becomes the number of coloured unchanged
            // pips and leaningAddition the number of animated pips.
            int leaningCount = Mathf.Abs(previousLeaning);
            int leaningAddition = Mathf.Abs(leaningChange);
            
            // Number of unchanged pips. Together with the animated pips it adds up to the full
            // span of the side, which is GetLeaningMax or minus GetLeaningMin.
            int pipCount = 0;
            TimelineAsset powerAsset = null;

            m_DataContextBhv.SetStringValue("relationship_label", "");
            bool hasRelationship = relationship != null;
            Color affectedPipColour = Color.white;
            
            if (hasRelationship)
            {
                m_PipContainer.spacing = m_RelationshipSpacing;
                m_DataContextBhv.SetStringValue("relationship_label", Singleton<Localization>.Instance.GetString(relationship.m_Id));
                m_DataContextBhv.SetColorValue("relationship_label_colour", m_NeutralTint);
                
                // A leaning minimum of zero puts the pips on the positive side, from 0 to
                // GetLeaningMax; any other minimum puts them on the negative side.
                if (connection.GetLeaningMin() == 0)
                {
                    pipColour = positiveDarkColour;
                    // Example: with max 5, previous 3 and change +1, pipCount is 4, with 3
                    // coloured and 1 neutral, plus 1 animated pip that fills in at index 3. If the
                    // change is larger than the span, pipCount drops to zero or below and no
                    // unchanged pips are added.
                    pipCount = connection.GetLeaningMax() - leaningAddition;
                    m_IsPipFilling = IsPositiveChange;

                    if (IsPositiveChange)
                    {
                        m_PipChangeType = PipChangeType.GainingPositive;
                        powerAsset = m_PipPositiveFillTimeline;
                        affectedPipColour = m_NeutralTint;
                    }
                    else
                    {
                        // Lost pips are drawn as animated pips, so they come out of the coloured
                        // count. With previous 3, change -2 and max 5 the row is 1 coloured, 2
                        // animated and 2 neutral pips. Reaching 0 swaps in the exit label.
                        leaningCount -= leaningAddition;
                        m_PipChangeType = PipChangeType.LosingPositive;
                        powerAsset = m_PipPositiveRemoveTimeline;
                        affectedPipColour = positiveDarkColour;

                        if (leaningCount == 0)
                        {
                            m_DataContextBhv.SetStringValue("relationship_label", Singleton<Localization>.Instance.GetString("affinity_tick_relationship_exit_label"));
                            m_DataContextBhv.SetColorValue("relationship_label_colour", negativeDarkColour);
                        }
                    }
                }
                else
                {
                    pipColour = negativeDarkColour;
                    // The negative span is the size of GetLeaningMin, with the animated pips taken
                    // off.
                    pipCount = -connection.GetLeaningMin() - leaningAddition;
                    m_IsPipFilling = !IsPositiveChange;

                    if (IsPositiveChange)
                    {
                        leaningCount -= leaningAddition;
                        m_PipChangeType = PipChangeType.LosingNegative;
                        powerAsset = m_PipNegativeRemoveTimeline;
                        affectedPipColour = negativeDarkColour;

                        if (leaningCount == 0)
                        {
                            m_DataContextBhv.SetStringValue("relationship_label", Singleton<Localization>.Instance.GetString("affinity_tick_relationship_exit_label"));
                            m_DataContextBhv.SetColorValue("relationship_label_colour", positiveDarkColour);
                        }
                    }
                    else
                    {
                        m_PipChangeType = PipChangeType.GainingNegative;
                        powerAsset = m_PipNegativeFillTimeline;
                        affectedPipColour = m_NeutralTint;
                    }
                }
            }
            else
            {
                m_PipContainer.spacing = m_UnattachedSpacing;
                
                // Without a relationship, the sign of the previous leaning picks the side.
                if (previousLeaning > 0)
                {
                    pipColour = positiveDarkColour;
                    pipCount = connection.GetLeaningMax() - leaningAddition;
                    m_IsPipFilling = IsPositiveChange;

                    if (IsPositiveChange)
                    {
                        m_PipChangeType = PipChangeType.GainingPositive;
                        powerAsset = m_PipPositiveFillTimeline;
                        affectedPipColour = m_NeutralTint;
                        
                        // This is true when the change reaches the maximum. With max 5, previous 3
                        // and change +2, pipCount and leaningCount are both 3, so the enter label
                        // shows.
                        if (leaningCount == pipCount)
                        {
                            m_DataContextBhv.SetStringValue("relationship_label", Singleton<Localization>.Instance.GetString("affinity_tick_relationship_enter_label"));
                            m_DataContextBhv.SetColorValue("relationship_label_colour", positiveDarkColour);
                        }
                    }
                    else
                    {
                        leaningCount -= leaningAddition;
                        m_PipChangeType = PipChangeType.LosingPositive;
                        powerAsset = m_PipPositiveRemoveTimeline;
                        affectedPipColour = positiveDarkColour;
                    }
                }
                else if (previousLeaning < 0)
                {
                    pipColour = negativeDarkColour;
                    pipCount = -connection.GetLeaningMin() - leaningAddition;
                    m_IsPipFilling = !IsPositiveChange;

                    if (IsPositiveChange)
                    {
                        leaningCount -= leaningAddition;
                        m_PipChangeType = PipChangeType.LosingNegative;
                        powerAsset = m_PipNegativeRemoveTimeline;
                        affectedPipColour = negativeDarkColour;
                    }
                    else
                    {
                        m_PipChangeType = PipChangeType.GainingNegative;
                        powerAsset = m_PipNegativeFillTimeline;
                        affectedPipColour = m_NeutralTint;

                        // This mirrors the positive case: the enter label shows when the gain
                        // reaches the magnitude of GetLeaningMin.
                        if (leaningCount == pipCount)
                        {
                            m_DataContextBhv.SetStringValue("relationship_label", Singleton<Localization>.Instance.GetString("affinity_tick_relationship_enter_label"));
                            m_DataContextBhv.SetColorValue("relationship_label_colour", negativeDarkColour);
                        }
                    }
                }
                else if (previousLeaning == 0)
                {
                    // Starting from zero, every changed pip is a gain, so the sign of the change
                    // alone picks the side.
                    affectedPipColour = m_NeutralTint;
                    m_IsPipFilling = true;
                    if (IsPositiveChange)
                    {
                        pipColour = positiveDarkColour;
                        pipCount = connection.GetLeaningMax() - leaningAddition;
                        m_PipChangeType = PipChangeType.GainingPositive;
                        powerAsset = m_PipPositiveFillTimeline;
                    }
                    else
                    {
                        pipColour = negativeDarkColour;
                        pipCount = -connection.GetLeaningMin() - leaningAddition;
                        m_PipChangeType = PipChangeType.GainingNegative;
                        powerAsset = m_PipNegativeFillTimeline;
                    }
                }
            }
            
            //Add Pips not being affected
            for ( int i = 0; i < pipCount; ++i )
            {
                // Forces the chosen side colour to full opacity, whatever alpha the source colour
                // had.
                pipColour.a = 1;
                GameObject pip = pipPool.Spawn( m_PipContainer.transform );
                m_PipsAdded.Add( pip );
                int randomIndex = RandomContainer.Range(RandomIdentifier.UI, 0, m_PipSprites.Count );
                
                DataContextBhv dataContext = pip.GetComponent<DataContextBhv>();

                if (hasRelationship)
                {
                    dataContext.SetSpriteValue("pip_sprite", m_PipSprites[randomIndex]);
                }
                else
                {
                    dataContext.SetSpriteValue("pip_sprite", m_NonRelationshipPipSprite);
                }

                // The first leaningCount pips take the side colour and the rest take the neutral
                // tint.
                if (leaningCount > 0 && i < leaningCount)
                {
                    dataContext.SetColorValue("pip_colour", pipColour);
                }
                else
                {
                    dataContext.SetColorValue( "pip_colour", m_NeutralTint );
                }
            }

            //Add Pips being affected
            for ( int i = 0; i < leaningAddition; ++i )
            {
                GameObject pip = affectedPipPool.Spawn( m_PipContainer.transform );
                m_AffectedPipsAdded.Add( pip );
                
                DataContextBhv dataContext = pip.GetComponent<DataContextBhv>();
                // Gained pips start in the neutral tint and lost pips in the side colour; their
                // timeline then animates them.
                dataContext.SetColorValue( "pip_colour", affectedPipColour );

                int randomIndex = RandomContainer.Range(RandomIdentifier.UI, 0, m_PipSprites.Count );
                DataContextBhv pipDataContext = pip.GetComponent<DataContextBhv>();

                if (hasRelationship)
                {
                    pipDataContext.SetSpriteValue("pip_sprite", m_PipSprites[randomIndex]);
                }
                else
                {
                    pipDataContext.SetSpriteValue("pip_sprite", m_NonRelationshipPipSprite);
                }

                // Each animated pip goes in at the same index, pushing the earlier ones back. This
                // keeps the animated run between the coloured pips and the neutral pips.
                pip.transform.SetSiblingIndex(leaningCount);
                
                // Binds the chosen timeline and evaluates it at time 0 so the pip shows its first
                // frame now; playback waits for OnPlayPipSignal.
                PlayableDirector director = pip.GetComponent<PlayableDirector>();
                director.playableAsset = powerAsset;
                director.time = 0;
                director.Evaluate();
            }
        }

        /// <summary>
        /// Returns every pip from the last Play to its pool through its PoolTagBhv, then empties
        /// both lists so that no pip is recycled twice.
        /// </summary>
        private void ClearPips()
        {
            foreach (var affectedPip in m_PipsAdded)
            {
                PoolTagBhv poolTag = affectedPip.GetComponent<PoolTagBhv>();
                poolTag.Recycle();
            }

            foreach (var pip in m_AffectedPipsAdded)
            {
                PoolTagBhv poolTag = pip.GetComponent<PoolTagBhv>();
                poolTag.Recycle();
            }
            
            m_PipsAdded.Clear();
            m_AffectedPipsAdded.Clear();
        }

        /// <summary>
        /// Fetches the DataContextBhv on first use; Play calls this before touching it.
        /// </summary>
        void Initialize()
        {
            if ( IsInitialize )
            {
                return;
            }
            m_DataContextBhv = GetComponent<DataContextBhv>();
        }

        /// <summary>
        /// Starts the timeline bound in Play on each animated pip, and does nothing when Play added
        /// none.
        /// </summary>
        public void OnPlayPipSignal()
        {
            foreach (var pip in m_AffectedPipsAdded)
            {                
                PlayableDirector director = pip.GetComponent<PlayableDirector>();
                director.Play();
            }
        }
        
        public void SerializedFieldValidationTest()
        {
        }
        
        public void SetTime(double time)
        {
        }

        /// <summary>
        /// Unity Timeline calls this when the controlling clip begins. SetTime and
        /// OnControlTimeStop do nothing, so the pips then run on their own directors.
        /// </summary>
        public void OnControlTimeStart()
        {
            OnPlayPipSignal();
        }

        public void OnControlTimeStop()
        {
        }
    }
}
