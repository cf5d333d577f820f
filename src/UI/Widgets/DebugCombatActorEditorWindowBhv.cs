/*
 * Builds a debug editor that targets one combat actor and changes its health, stress, tokens,
 * damage-over-time effects, buffs, quirks, combat items and affinities. On screen open, each
 * dropdown is filled so that option index i matches element i of its backing list or library. The
 * selection handlers store the chosen guid or definition in fields, and the button handlers act on
 * those fields. Health and stress changes go straight to the actor instance. Every other change is
 * raised as a debug event carrying the selected actor guid, and closing the screen clears the
 * options so the next open can rebuild them.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.Affinity;
using Assets.Code.Buff;
using Assets.Code.Campaign;
using Assets.Code.Dot;
using Assets.Code.Item;
using static Assets.Code.Item.LibraryItem;
using Assets.Code.Library;
using Assets.Code.Quirk;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using RedExternal;
using TMPro;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
    /// <summary>
    /// Debug screen widget for editing a single actor. Any action taken here applies to the actor
    /// chosen in the actor dropdown.
    /// </summary>
    public class DebugCombatActorEditorWindowBhv : UiScreenWidgetBhv
    {
        [SerializeField]
        private TMP_Dropdown m_actorDropdown;

        [SerializeField]
        private TMP_Dropdown m_tokenDropdown;

        [SerializeField]
        private TMP_Dropdown m_dotDropdown;

        [SerializeField]
        private TMP_Dropdown m_buffDropdown;
        
        [SerializeField]
        private TMP_Dropdown m_quirkDropdown;

        [SerializeField]
        private TMP_Dropdown m_combatItemDropdown;

        /// <summary>
        /// Pool of affinity input rows. PopulateAffinities shows one row per affinity connection
        /// that involves the selected actor, filling rows in order, and hides the rest.
        /// </summary>
        [SerializeField]
        private List<GameObject> m_affinities;

        [SerializeField]
        private TextMeshProUGUI m_healthModLabel;

        [SerializeField]
        private TextMeshProUGUI m_stressModLabel;

        /// <summary>
        /// Checks every row in the pool, hidden ones included, and returns true as soon as any
        /// affinity input reports that it is being edited.
        /// </summary>
        public bool IsInputting
        {
            get
            {
                foreach (GameObject affinity in m_affinities)
                {
                    if (affinity.GetComponent<DebugActorEditorAffinityInputBhv>().IsInputting)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Guid of the target actor. It is read from m_actorGuids at the dropdown index and passed
        /// to every damage, heal and event call.
        /// </summary>
        private uint m_selectedActorGuid;
        private TokenDefinition m_selectedToken;
        private DotDefinition m_selectedDot;
        private BuffDefinition m_selectedBuff;
        private QuirkDefinition m_selectedQuirk;
        private string m_selectedCombatItemId;
        /// <summary>
        /// Amount that the damage and heal buttons apply. The arrow buttons keep it within 0 to
        /// m_maxHealthVal.
        /// </summary>
        private int m_activeHealthModifier = 0;
        private int m_activeStressModifier = 0;
        /// <summary>
        /// Upper bounds for the two modifiers. They are captured from the actor when it is selected
        /// and are not refreshed if its maximums change later.
        /// </summary>
        private int m_maxHealthVal;
        private int m_maxStressVal;
        /// <summary>
        /// Parallel to the options of m_actorDropdown: option i shows the actor whose guid is
        /// m_actorGuids[i]. Both are filled together on open and cleared together on close.
        /// </summary>
        private List<uint> m_actorGuids = new List<uint>();

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();
            // Queries teams 0 and 1 in turn. The actor dropdown therefore lists all of team 0
            // first and then all of team 1, and each guid is appended to the list alongside its
            // option.
            for (int i = 0; i < 2; i++)
            {
                var teamActors = QueryTeamActors.Trigger(i, true);
                foreach (var actor in teamActors.m_TeamActorGuids)
                {
                    m_actorGuids.Add(actor);

                    var actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actor);
                    // The option text joins the actor name, guid and data id with " - "
                    // separators.
                    string actorPrintout = $"{actorInstance.ActorName} - {actorInstance.ActorGuid} - {actorInstance.ActorDataId}";
                    m_actorDropdown.options.Add(new TMP_Dropdown.OptionData(actorPrintout));
                }
            }
            
            // Only when neither team returned an actor does the list fall back to the campaign
            // roster's party actors. Their order in the dropdown follows GetPartyActors.
            if(m_actorGuids.Count == 0)
            {
                var actors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
                foreach (var actor in actors)
                {
                    m_actorGuids.Add(actor.ActorGuid);
                    string actorPrintout = $"{actor.ActorName} - {actor.ActorGuid} - {actor.ActorDataId}";
                    m_actorDropdown.options.Add(new TMP_Dropdown.OptionData(actorPrintout));
                }
            }

            // Selects the first actor so that the target guid, modifier labels and maximums are
            // set before any button is used. This call reads m_actorGuids[0].
            OnActorSelectionChanged(0);
            m_actorDropdown.value = 0; // Reset value so that this function is called

            // Option i is library element i. Because OnTokenSelectionChanged looks up the element
            // by the same index, the two must stay in this order.
            for (int i = 0; i < SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetNumberOfLibraryElements(); i++)
            {
                // A null id still adds an option, shown as empty text, so the option indices stay
                // aligned with the library indices.
                string token = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElementAtIndex(i).m_Id ?? "";

                m_tokenDropdown.options.Add(new TMP_Dropdown.OptionData(token));
            }

            OnTokenSelectionChanged(0);
            m_tokenDropdown.value = 0; // Reset value so that this function is called

            // Same index-aligned fill as the token dropdown, here for damage-over-time
            // definitions.
            for (int i = 0; i < SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetNumberOfLibraryElements(); i++)
            {
                string dotId = SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetLibraryElementAtIndex(i).m_Id ?? "";

                m_dotDropdown.options.Add(new TMP_Dropdown.OptionData(dotId));
            }

            OnDotSelectionChanged(0);
            m_dotDropdown.value = 0; // Reset value so that this function is called

            // Same index-aligned fill, for buff definitions.
            for (int i = 0; i < SingletonMonoBehaviour<Library<string, BuffDefinition>>.Instance.GetNumberOfLibraryElements(); i++)
            {
                string buffId = SingletonMonoBehaviour<Library<string, BuffDefinition>>.Instance.GetLibraryElementAtIndex(i).m_Id ?? "";
                m_buffDropdown.options.Add(new TMP_Dropdown.OptionData(buffId));
            }

            OnBuffSelectionChanged(0);
            m_buffDropdown.value = 0; // Reset value so that this function is called
            
            // Same index-aligned fill, for quirk definitions.
            for (int i = 0; i < SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetNumberOfLibraryElements(); i++)
            {
                string quirkId = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElementAtIndex(i).m_Id ?? "";
                m_quirkDropdown.options.Add(new TMP_Dropdown.OptionData(quirkId));
            }

            OnQuirkSelectionChanged(0);
            m_quirkDropdown.value = 0; // Reset value so that this function is called

            // Items are listed in AllItemSkillIds order, so OnCombatItemSelectionChanged can read
            // the id back by dropdown index.
            foreach (var combatItemId in LibraryItemInstance.AllItemSkillIds)
            {
                string actualItemId = combatItemId ?? "";
                m_combatItemDropdown.options.Add(new TMP_Dropdown.OptionData(actualItemId));
            }
            OnCombatItemSelectionChanged(0);
            m_combatItemDropdown.value = 0; // Reset value so that this function is called

            // Refreshes the affinity rows once the actor dropdown has been set up.
            PopulateAffinities();
        }

        public override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();

            // The guid list and the dropdown options added on open are both cleared here, so a
            // second open rebuilds them with indices that still line up with m_actorGuids.
            m_actorGuids.Clear();
            m_actorDropdown.ClearOptions();
            m_tokenDropdown.ClearOptions();
            m_dotDropdown.ClearOptions();
            m_buffDropdown.ClearOptions();
            m_quirkDropdown.ClearOptions();
            m_combatItemDropdown.ClearOptions();
        }

        public void OnHealthLeftPressed()
        {
            // Decrements the modifier and clamps it at zero. For example, pressing left at 0 gives
            // -1, which becomes 0.
            m_activeHealthModifier--;
            if (m_activeHealthModifier < 0)
            {
                m_activeHealthModifier = 0;
            }
            m_healthModLabel.text = m_activeHealthModifier.ToString();
        }

        public void OnHealthRightPressed()
        {
            // Increments the modifier and clamps it to the selected actor's maximum. For example,
            // with a maximum of 30, pressing right at 30 gives 31, which becomes 30.
            m_activeHealthModifier++;
            if (m_activeHealthModifier > m_maxHealthVal)
            {
                m_activeHealthModifier = m_maxHealthVal;
            }
            m_healthModLabel.text = m_activeHealthModifier.ToString();
        }

        public void OnHealthDamagePressed()
        {
            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_selectedActorGuid);
            // The actor is passed as its own damage source, and the death type and source type are
            // both marked DEBUG. A modifier of 0 is still passed through.
            actor.ApplyHealthDamage(m_activeHealthModifier, false, false, actor, DeathType.DEBUG, SourceType.DEBUG, null, false);
        }

        public void OnHealthHealPressed()
        {
            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_selectedActorGuid);
            // Heals by the current modifier, with DEBUG as the source type.
            actor.ApplyHealthHeal(m_activeHealthModifier, false, SourceType.DEBUG, false);
        }

        public void OnStressLeftPressed()
        {
            // Mirrors the health controls, keeping the stress modifier within 0 to m_maxStressVal.
            m_activeStressModifier--;
            if (m_activeStressModifier < 0)
            {
                m_activeStressModifier = 0;
            }
            m_stressModLabel.text = m_activeStressModifier.ToString();
        }

        public void OnStressRightPressed()
        {
            m_activeStressModifier++;
            if (m_activeStressModifier > m_maxStressVal)
            {
                m_activeStressModifier = m_maxStressVal;
            }
            m_stressModLabel.text = m_activeStressModifier.ToString();
        }

        public void OnStressDamagePressed()
        {
            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_selectedActorGuid);
            // Applies the stress modifier directly to the actor instance instead of raising an
            // event.
            actor.ApplyStressDamage(m_activeStressModifier, SourceType.DEBUG);
        }

        public void OnStressHealPressed()
        {
            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_selectedActorGuid);
            actor.ApplyStressHeal(m_activeStressModifier, SourceType.DEBUG);
        }

        /// <summary>
        /// Walks every affinity connection, skipping null ones, and assigns the next free row to
        /// each connection that contains the selected guid. For example, with 4 rows and 2 matching
        /// connections, rows 0 and 1 are populated and shown, while rows 2 and 3 are hidden. Rows
        /// are assigned by position, so the pool needs at least as many rows as there are matching
        /// connections.
        /// </summary>
        private void PopulateAffinities()
        {
            int validAffinities = 0;
            var runBhv = SingletonMonoBehaviour<RunBhv>.Instance;
            for (var i = 0; i < runBhv.AffinityManager.GetNumberOfConnections(); i++)
            {
                var connection = runBhv.AffinityManager.GetConnectionAtIndex(i);
                if (connection != null)
                {
                    if (ListUtils.Contains(connection.ActorGuids, m_selectedActorGuid))
                    {
                        connection.GetLeaning();
                        m_affinities[validAffinities].SetActive(true);
                        m_affinities[validAffinities].GetComponent<DebugActorEditorAffinityInputBhv>().Populate(connection);
                        validAffinities++;
                    }
                }
            }

            // Hides leftover rows so that rows populated for a previously selected actor do not
            // stay visible.
            if (validAffinities < m_affinities.Count)
            {
                for (int i = validAffinities; i < m_affinities.Count; i++)
                {
                    m_affinities[i].SetActive(false);
                }
            }
        }

        public void OnActorSelectionChanged(int index)
        {
            // Maps the dropdown index to a guid through the parallel list, then rebuilds the
            // affinity rows for the new target.
            m_selectedActorGuid = m_actorGuids[index];
            PopulateAffinities();
            // Both modifiers reset to zero on an actor change, because the old values could exceed
            // the new actor's maximums.
            m_activeHealthModifier = 0;
            m_activeStressModifier = 0;
            m_healthModLabel.text = m_activeHealthModifier.ToString();
            m_stressModLabel.text = m_activeStressModifier.ToString();
            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_selectedActorGuid);
            // Maximum HP and maximum stress are cast to int and stored as the bounds for the
            // right-arrow clamps.
            m_maxHealthVal = (int)actor.DisplayedHpMax;
            m_maxStressVal = (int)actor.StressMax;
        }

        /// <summary>
        /// Like the other definition handlers, this reads the library by the same index that was
        /// used to fill the dropdown.
        /// </summary>
        public void OnTokenSelectionChanged(int index)
        {
            m_selectedToken = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElementAtIndex(index);
        }

        public void OnDotSelectionChanged(int index)
        {
            m_selectedDot = SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetLibraryElementAtIndex(index);
        }

        public void OnBuffSelectionChanged(int index)
        {
            m_selectedBuff = SingletonMonoBehaviour<Library<string, BuffDefinition>>.Instance.GetLibraryElementAtIndex(index);
        }

        public void OnQuirkSelectionChanged(int index)
        {
            m_selectedQuirk = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElementAtIndex(index);
        }

        public void OnCombatItemSelectionChanged(int index)
        {
            // Stores the id, not the definition. OnAddCombatItem resolves the ItemDefinition when
            // the button is pressed.
            m_selectedCombatItemId = LibraryItemInstance.AllItemSkillIds[index];
        }

        public void OnAddToken()
        {
            // Does nothing while no token is selected. The selected actor is passed as both the
            // target and the source, and the team position is not locked.
            if (m_selectedToken != null)
                AddTokenInstance(m_selectedToken, false, m_selectedActorGuid);
        }

        public void OnRemoveToken()
        {
            if (m_selectedToken != null)
                RemoveTokenInstance(m_selectedToken);
        }

        public void OnAddDot()
        {
            // Adds the damage-over-time effect with the selected actor as its source, an unlocked
            // team position, and isCrit set to false.
            if (m_selectedDot != null)
                AddDotInstance(m_selectedDot, false, m_selectedActorGuid, false);
        }

        public void OnRemoveDot()
        {
            if (m_selectedDot != null)
                RemoveDotInstance(m_selectedDot);
        }

        public void OnAddBuff()
        {
            // Adds the buff with an unlocked team position.
            if (m_selectedBuff != null)
                AddBuffInstance(m_selectedBuff, false);
        }

        public void OnRemoveBuff()
        {
            if (m_selectedBuff != null)
                RemoveBuffInstance(m_selectedBuff);
        }

        public void OnAddQuirk()
        {
            if (m_selectedQuirk != null)
                AddQuirkInstance(m_selectedQuirk);
        }

        public void OnRemoveQuirk()
        {
            if (m_selectedQuirk != null)
                RemoveQuirkInstance(m_selectedQuirk);
        }

        public void OnAddCombatItem()
        {
            // Looks up the item definition by the stored skill id and raises the add event for the
            // selected actor. Unlike the other add handlers, this one has no null check.
            var item = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(m_selectedCombatItemId);
            EventDebugActorAddCombatItem.Trigger(m_selectedActorGuid, item);
        }

        /// <summary>
        /// The private add and remove helpers all target m_selectedActorGuid through a debug event.
        /// Whatever listens to these events makes the actual change to the actor.
        /// </summary>
        private void AddTokenInstance(TokenDefinition tokenDefinition, bool isLockedTeamPosition, uint sourceActorGuid)
        {
            EventDebugActorAddToken.Trigger(m_selectedActorGuid, tokenDefinition, isLockedTeamPosition, sourceActorGuid);
        }

        private void AddDotInstance(DotDefinition dotDefinition, bool isLockedTeamPosition, uint sourceActorGuid, bool isCrit)
        {
            EventDebugActorAddDot.Trigger(m_selectedActorGuid, dotDefinition, isLockedTeamPosition, sourceActorGuid, isCrit);
        }

        private void AddBuffInstance(BuffDefinition buffDefinition, bool isLockedTeamPosition)
        {
            EventDebugActorAddBuff.Trigger(m_selectedActorGuid, buffDefinition, isLockedTeamPosition);
        }

        private void AddQuirkInstance(QuirkDefinition quirkDefinition)
        {
            EventDebugActorAddQuirk.Trigger(m_selectedActorGuid, quirkDefinition);
        }

        private void RemoveTokenInstance(TokenDefinition tokenDefinition)
        {
            EventDebugActorRemoveToken.Trigger(m_selectedActorGuid, tokenDefinition);
        }

        private void RemoveDotInstance(DotDefinition dotDefinition)
        {
            EventDebugActorRemoveDot.Trigger(m_selectedActorGuid, dotDefinition);
        }

        private void RemoveBuffInstance(BuffDefinition buffDefinition)
        {
            EventDebugActorRemoveBuff.Trigger(m_selectedActorGuid, buffDefinition);
        }

        private void RemoveQuirkInstance(QuirkDefinition quirkDefinition)
        {
            EventDebugActorRemoveQuirk.Trigger(m_selectedActorGuid, quirkDefinition);
        }
    }
}
