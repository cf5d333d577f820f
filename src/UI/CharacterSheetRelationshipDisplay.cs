/*
 * Fills the character sheet's relationship panel for whichever actor guid its data context value
 * holds. OnChange finds the other actors in the run's affinity connection list, enables one child
 * data context per connection and writes name, guid, leaning and colour values into it. It then
 * calls Init on that context's CharacterSheetRelationshipActorUiBhv, and child contexts that are
 * not needed are hidden. The child entries call back OnActorHover and OnActorHoverExit, which
 * switch between default, positive and negative lighting and start an arc image fade that Update
 * advances every frame.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Run;
using Assets.Code.UI.DataContext;
using UnityEngine;
using UnityEngine.UI;

using Assets.Code.Campaign;

namespace Assets.Code.UI
{
    public class CharacterSheetRelationshipDisplay : UiDisplayDataContextElement
    {
        /// <summary>
        /// Band category, written by its lowercase name into the "affinity_leaning" value: neutral
        /// when no relationship is formed, and positive or negative according to the relationship
        /// resource.
        /// </summary>
        public enum AffinityLeaningType
        {
            neutral,
            positive,
            negative
        }

        /// <summary>
        /// Keys under which each child data context receives its values; bound UI elements must use
        /// the same strings.
        /// </summary>
        private const string DATA_KEY_ACTOR_GUID = "actor_guid";
        private const string DATA_KEY_ACTOR_NAME = "actor_name";
        private const string DATA_KEY_AFFINITY_NAME = "affinity_name";
        private const string DATA_KEY_AFFINITY_LEANING = "affinity_leaning";
        private const string DATA_KEY_AFFINITY_TICKS = "affinity_leaning_ticks";
        private const string DATA_KEY_AFFINITY_COLOUR_TINT = "affinity_tint";
        private const string DATA_KEY_AFFINITY_TICKS_VISIBLE = "affinity_leaning_ticks_visisble";
        private const string DATA_KEY_LEANING_SLIDER = "leaning_change";
        private const string DATA_KEY_LEANING_FILL = "fill_color";
        private const string DATA_KEY_SHOW_NOTIFICATION_ICON = "show_notification_icon";

        private const string QUIRK_DISEASE_TAG = "disease";

        [Header("Affinity Colours")]
        [SerializeField] private Color m_neutralTint = new Color(0.3f, 0.3f, 0.3f);
        [SerializeField] private Color m_positiveTint = new Color(0.7f, 0.55f, 0.3f);
        [SerializeField] private Color m_negativeTint = new Color(0.9f, 0, 0);
        /// <summary>
        /// Seconds the arc image takes to fade fully in or out.
        /// </summary>
        [SerializeField] private float m_fadeTime = 0.25f;

        [Header("Child Data Contexts")]
        [SerializeField]
        private List<DataContextBhv> m_TeamMateDataContexts = new List<DataContextBhv>();

        [Header("Actor Lighting")] 
        [SerializeField] private GameObject m_defaultLighting = null;
        [SerializeField] private GameObject m_positiveLighting = null;
        [SerializeField] private GameObject m_negativeLighting = null;
        [SerializeField] private Image m_arcImage = null;
        [SerializeField] private Sprite m_positiveArc = null;
        [SerializeField] private Sprite m_negativeArc = null;
        
        [Header("Data")]
        [SerializeField] private ResourceDatabaseAffinityRelationship m_AffinityRelationshipDatabase;

        /// <summary>
        /// Created in Awake, so Update and the hover methods depend on Awake having run first.
        /// </summary>
        private LerpedValue<float> m_arcAlpha = null;

        private bool CanPopulateData
        {
            get
            {
                // Data is filled only once a campaign singleton exists and reports that it is
                // initialised; before that, OnChange ignores changes.
                return SingletonMonoBehaviour<CampaignBhv>.HasInstance() && SingletonMonoBehaviour<CampaignBhv>.IsInitialized;
            }
        }

        public void OnActorHover(AffinityConnection connection)
        {
            // Both mood lights are switched off first so that at most one ends up active. With no
            // formed relationship, the default light is left as it was and the arc does not
            // change.
            m_positiveLighting.SetActive(false);
            m_negativeLighting.SetActive(false);
            
            AffinityRelationshipDefinition def = connection.GetCurrentRelationship();

            if (def != null)
            {
                if (m_AffinityRelationshipDatabase.GetResource(def.m_Id).IsPositive)
                {
                    m_defaultLighting.SetActive(false);
                    m_positiveLighting.SetActive(true);
                    m_arcImage.sprite = m_positiveArc;
                    // The fade starts from the current alpha rather than from 0, so hovering
                    // during a fade carries on from where it is.
                    m_arcAlpha.Reset(m_arcAlpha.GetValue(), 1, m_fadeTime);
                }
                else
                {
                    m_defaultLighting.SetActive(false);
                    m_negativeLighting.SetActive(true);
                    m_arcImage.sprite = m_negativeArc;
                    m_arcAlpha.Reset(m_arcAlpha.GetValue(), 1, m_fadeTime);
                }
            }
        }

        public void Awake()
        {
            m_arcAlpha = new LerpedValue<float>(0f, 0f, m_fadeTime);
        }

        private void Update()
        {
            // Advances the fade by the frame time and applies it to the arc image every frame,
            // even when no fade is running.
            m_arcAlpha.Update(Time.deltaTime);
            m_arcImage.SetAlpha(m_arcAlpha.GetValue());
        }

        public void OnActorHoverExit()
        {
            m_positiveLighting.SetActive(false);
            m_negativeLighting.SetActive(false);
            m_defaultLighting.SetActive(true);
            // Fades the arc back out from its current alpha instead of hiding it at once.
            m_arcAlpha.Reset(m_arcAlpha.GetValue(), 0, m_fadeTime);
        }

        protected override void OnChange(Assets.Code.Data.IReadDataContextValue value)
        {
            if (!CanPopulateData)
            {
                return;
            }
            
            // An unset value means no actor is chosen, so the panel keeps the entries it already
            // has.
            if (value.CurrentDataType == DataContextValue.DataType.Unset)
            {
                return;
            }
            
            // Which character was just selected?
            uint currentActorGuid = (uint)value.IntValue;
            // Every other guid in this list is later paired with the selected actor through
            // GetConnection, so each member is treated as connected to it.
            IReadOnlyList<uint> connectedActorGuids = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetConnectionActorGuids(true);

            bool hasRelationships = false;

            // Does the current character have any relationships?
            if (connectedActorGuids.Count > 0 && ListUtils.Contains(connectedActorGuids, currentActorGuid))
            {
                hasRelationships = true;
                
                // Filter this actor out of the connected actors
                uint[] filteredActorGuids = new uint[connectedActorGuids.Count - 1];
                // The array has Count - 1 slots for the list without the selected actor; for
                // example, guids {4, 7, 9} with 7 selected become {4, 9}.
                int filteredIndex = 0;
                for (int i = 0; i < connectedActorGuids.Count; ++i)
                {
                    if (connectedActorGuids[i] != currentActorGuid)
                    {
                        filteredActorGuids[filteredIndex] = connectedActorGuids[i];
                        filteredIndex++;
                    }
                }

                // Get the current actor instance
                ActorInstance connectedActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(currentActorGuid);

                for (int i = 0; i < m_TeamMateDataContexts.Count; ++i)
                {
                    // Only enable as many contexts as there are connections
                    if (i < filteredActorGuids.Length)
                    {
                        
                        // Enable the object up to the connections we have
                        m_TeamMateDataContexts[i].gameObject.SetActive(true);

                        // Get connection between two actors
                        AffinityConnection connection = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetConnection(currentActorGuid, filteredActorGuids[i]);

                        // Populate other information for affinity
                        PopulateContextFromAffinityConnection(m_TeamMateDataContexts[i], connection);
                        
                        // Each child context must carry a CharacterSheetRelationshipActorUiBhv.
                        CharacterSheetRelationshipActorUiBhv relationshipUi = m_TeamMateDataContexts[i].GetComponent<CharacterSheetRelationshipActorUiBhv>();
                        AffinityRelationshipDefinition def = connection.GetCurrentRelationship();

                        // The selected actor is passed as the active actor, so the entry's tooltip
                        // reads from its point of view and names the teammate as the other actor.
                        relationshipUi.Init(this, connection, m_AffinityRelationshipDatabase, connectedActor);

                        // Give the Data Context the information for the other actor's guid & name
                        m_TeamMateDataContexts[i].SetIntValue(DATA_KEY_ACTOR_GUID, (int)filteredActorGuids[i]);

                        // Give the Data Context the information for the other actor's guid & name
                        string actorName = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(filteredActorGuids[i]).ActorName;
                        m_TeamMateDataContexts[i].SetStringValue(DATA_KEY_ACTOR_NAME, actorName);

                        // The icon shows when this teammate is still in the selected actor's
                        // unviewed relationship set.
                        m_TeamMateDataContexts[i].SetBoolValue(DATA_KEY_SHOW_NOTIFICATION_ICON, connectedActor.UnviewedRelationshipGuids.Contains(filteredActorGuids[i]));
                    }
                    else // Disable extraneous connections
                    {
                        m_TeamMateDataContexts[i].gameObject.SetActive(false);
                    }
                }

                // Runs only after every entry has read its notification flag; moving it before the
                // loop would clear the icons before they are shown.
                connectedActor.SetCharacterSheetRelationshipViewed();
            }

            // Disable all contexts, the character has no relationships
            if (!hasRelationships)
            {
                for (int i = 0; i < m_TeamMateDataContexts.Count; ++i)
                {
                    m_TeamMateDataContexts[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Writes band, tint, name, tick and fill values for one connection into a child context. A
        /// formed relationship replaces the tick display with the relationship's own name.
        /// </summary>
        private void PopulateContextFromAffinityConnection(DataContextBhv dataContext, AffinityConnection connection)
        {
            AffinityRelationshipDefinition relationshipDefinition = connection.GetCurrentRelationship();
            AffinityLeaningType bandType = AffinityLeaningType.neutral;
            Color tintColor = m_neutralTint;

            if (relationshipDefinition != null)
            {
                ResourceAffinityRelationship resource = m_AffinityRelationshipDatabase.GetResource(relationshipDefinition.m_Id);
                if (resource.IsPositive)
                {
                    bandType = AffinityLeaningType.positive;
                    tintColor = m_positiveTint;
                }
                else
                {
                    bandType = AffinityLeaningType.negative;
                    tintColor = m_negativeTint;
                }

                // Ticks are unset and hidden so that a context reused from an earlier unformed
                // connection stops showing them.
                dataContext.UnsetValue(DATA_KEY_AFFINITY_TICKS);
                dataContext.SetBoolValue(DATA_KEY_AFFINITY_TICKS_VISIBLE, false);
                dataContext.SetStringValue(DATA_KEY_AFFINITY_NAME, resource.LocKey);
            }
            else
            {
                int leaning = connection.GetLeaning();
                // Without a formed relationship, the raw leaning, which may be negative, is shown
                // as ticks. If no leaning level is returned, the previous name value stays in
                // place.
                dataContext.SetIntValue(DATA_KEY_AFFINITY_TICKS, leaning);
                dataContext.SetBoolValue(DATA_KEY_AFFINITY_TICKS_VISIBLE, true);

                AffinityLeaningLevelDefinition affinityLevel = connection.GetAffinityLeaningLevel();
                if (affinityLevel != null)
                {
                    dataContext.SetStringValue(DATA_KEY_AFFINITY_NAME, "affinity_leaning_level_" + affinityLevel.m_Id);
                }
            }

            dataContext.SetStringValue(DATA_KEY_AFFINITY_LEANING, bandType.ToString());
            dataContext.SetColorValue(DATA_KEY_AFFINITY_COLOUR_TINT, tintColor);

            // The fill colour follows the sign of the leaning whether or not a relationship is
            // formed: -2 gives the negative tint and 0 gives the neutral tint.
            int currentLeaning = connection.GetLeaning();
            if (currentLeaning < 0)
            {
                dataContext.SetColorValue(DATA_KEY_LEANING_FILL, m_negativeTint);
            }
            else if (currentLeaning > 0)
            {
                dataContext.SetColorValue(DATA_KEY_LEANING_FILL, m_positiveTint);
            }
            else
            {
                dataContext.SetColorValue(DATA_KEY_LEANING_FILL, m_neutralTint);
            }
        }
    }
}
