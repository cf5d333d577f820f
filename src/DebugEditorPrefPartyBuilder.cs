/*
 * Builds a four-hero test party in a debug screen and writes it to a text prefs file for a combat
 * test run. When the screen opens, it collects item, affinity, quirk, hero, path and skill ids
 * from the libraries into string lists. It then reads any saved prefs back into per-slot indices
 * and fills the dropdowns from the same lists, so a list position, a stored index and a dropdown
 * value all mean the same entry. The selection handlers write dropdown values into the slot picked
 * by the roster dropdown, and RefreshValues copies a slot back into the widgets. ExportParty
 * passes every slot through RefreshValues and turns the indices back into option texts.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Quirk;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;

/// <summary>
/// Screen widget with two panels: combat settings (health and stress ranges, stage coach trophy,
/// battle configuration id) and per-hero party settings. Every party value is kept as an index into
/// a string list built in OnScreenOpenStart, never as the id itself.
/// </summary>
public class DebugEditorPrefPartyBuilder : UiScreenWidgetBhv
{
    /// <summary>
    /// Only one of these panels is shown at a time. PushPartyConfigPanel and PopPartyConfigPanel
    /// swap them, and OnScreenOpenStart starts on the combat panel.
    /// </summary>
    [Header("Panels")]
    [SerializeField] private GameObject m_combatPanel;
    [SerializeField] private GameObject m_partyConfigPanel;
    
    [Header("Combat Panel")]
    [SerializeField] private TMP_InputField m_healthLowerRange;
    [SerializeField] private TMP_InputField m_healthUpperRange;
    [SerializeField] private TMP_InputField m_StressLowerRange;
    [SerializeField] private TMP_InputField m_StressUpperRange;
    [SerializeField] private TMP_Dropdown m_stageCoachTrophy;
    /// <summary>
    /// Free-text battle configuration id, checked against the configuration library by
    /// OnCombatConfigChanged. m_combatConfigError shows the rejection message.
    /// </summary>
    [SerializeField] private TMP_InputField m_combatConfig;
    [SerializeField] private TMP_Text m_combatConfigError;
    
    [Header("Party Config Dropdowns")]
    [SerializeField] private TMP_Dropdown m_rosterPositionDropdown;
    [SerializeField] private TMP_Dropdown m_heroClassDropdown;
    [SerializeField] private TMP_Dropdown m_heroPathDropdown;
    [SerializeField] private TMP_Dropdown m_trinketSlotOne;
    [SerializeField] private TMP_Dropdown m_trinketSlotTwo;
    [SerializeField] private TMP_Dropdown m_combatItemSlot;
    [SerializeField] private TMP_Dropdown m_skillSlotOne;
    [SerializeField] private TMP_Dropdown m_skillSlotTwo;
    [SerializeField] private TMP_Dropdown m_skillSlotThree;
    [SerializeField] private TMP_Dropdown m_skillSlotFour;
    [SerializeField] private TMP_Dropdown m_skillSlotFive;
    [SerializeField] private TMP_Dropdown m_relationshipSlotOne;
    [SerializeField] private TMP_Dropdown m_relationshipSlotTwo;
    [SerializeField] private TMP_Dropdown m_relationshipSlotThree;
    [SerializeField] private TMP_Dropdown m_positiveQuirkSlotOne;
    [SerializeField] private TMP_Dropdown m_positiveQuirkSlotTwo;
    [SerializeField] private TMP_Dropdown m_positiveQuirkSlotThree;
    [SerializeField] private TMP_Dropdown m_negativeQuirkSlotOne;
    [SerializeField] private TMP_Dropdown m_negativeQuirkSlotTwo;
    [SerializeField] private TMP_Dropdown m_negativeQuirkSlotThree;
    [SerializeField] private TMP_Dropdown m_diseaseSlot;

    /// <summary>
    /// ROSTER_MAX_SIZE sizes m_slots and sets how many heroes each exported line holds. QUIRKS_MAX
    /// is the count of positive and of negative quirks per hero, and DISEASE_MAX the count of
    /// diseases. Together they give 3*2+1 = 7 quirk entries per hero and 28 for a full roster.
    /// </summary>
    private static readonly int ROSTER_MAX_SIZE = 4;
    private static readonly int QUIRKS_MAX = 3;
    private static readonly int DISEASE_MAX = 1;
    /// <summary>
    /// Inserted at position 0 of every item, affinity and quirk list. A slot field left at its
    /// default 0 therefore selects "none" in those dropdowns.
    /// </summary>
    private static readonly string LIST_ITEM_NONE = "none";
    
    /// <summary>
    /// Per-hero selection, held entirely as indices. heroClass indexes allHeroes, heroPath indexes
    /// m_heroPaths of that hero, and the five skill fields index m_heroSkillsStrings of that hero.
    /// The other fields index the matching all...Strings list. As a struct, every int starts at 0.
    /// </summary>
    struct RosterSlot
    {
        public int heroClass;
        public int heroPath;
        public int trinketSlotOne;
        public int trinketSlotTwo;
        public int combatItemSlot;
        public int skillOne;
        public int skillTwo;
        public int skillThree;
        public int skillFour;
        public int skillFive;
        public int relationShipSlotOne;
        public int relationShipSlotTwo;
        public int relationShipSlotThree;
        /// <summary>
        /// Null until OnScreenOpenStart allocates them with QUIRKS_MAX entries. RefreshValues and
        /// ExportParty read positions 0..2 directly.
        /// </summary>
        public int[] positiveQuirks;
        public int[] negativeQuirks;
        public int disease;
    }

    /// <summary>
    /// Array of structs, so writes through m_slots[i].field change the stored slot in place. A
    /// local copy such as the one taken in ExportParty is only good for reading.
    /// </summary>
    private RosterSlot[] m_slots = new RosterSlot[ROSTER_MAX_SIZE];

    /// <summary>
    /// Each list begins with LIST_ITEM_NONE and then holds library ids in library order. The
    /// matching dropdowns receive their options in the same order, so positions line up.
    /// </summary>
    private List<string> allTrinketsStrings = new List<string>();
    private List<string> allCombatItemsStrings = new List<string>();
    private List<string> allStageCoachTrophiesStrings = new List<string>();
    private List<string> allAffinityStrings = new List<string>();
    private List<string> allPositiveQuirksStrings = new List<string>();
    private List<string> allNegativeQuirksStrings = new List<string>();
    private List<string> allDiseaseQuirksStrings = new List<string>();
    
    /// <summary>
    /// Per hero: the skill names offered in the five skill dropdowns, and the paths valid for the
    /// hero's class. RefreshValues swaps both option sets when the hero changes.
    /// </summary>
    private Dictionary<ResourceActor, List<string>> m_heroSkillsStrings = new Dictionary<ResourceActor, List<string>>();
    private Dictionary<ResourceActor, IReadOnlyList<ActorDataPath>>  m_heroPaths = new Dictionary<ResourceActor, IReadOnlyList<ActorDataPath>>();
    /// <summary>
    /// Slot that every selection handler writes to. The roster dropdown sets it, and so does the
    /// ExportParty loop, which leaves it at the last slot when it finishes.
    /// </summary>
    private int m_currentRosterIndex = 0;
    
    /// <summary>
    /// The order of this list defines the heroClass indices and the options of the hero class
    /// dropdown.
    /// </summary>
    private IReadOnlyList<ResourceActor> allHeroes;
    
    /// <summary>
    /// Runs in a fixed order: allocate the quirk arrays, build every string list, restore slot
    /// indices from the parsed prefs, clear the prefs, then fill the dropdowns. Restoring must come
    /// after the lists exist, because indices are found by searching those lists.
    /// </summary>
    public override void OnScreenOpenStart()
    {
        base.OnScreenOpenStart();

        // Allocated before the prefs restore below, which writes into these arrays by position.
        for (int i = 0; i < m_slots.Length; i++)
        {
            m_slots[i].positiveQuirks = new int[QUIRKS_MAX];
            m_slots[i].negativeQuirks = new int[QUIRKS_MAX];
        }

        m_combatPanel.SetActive(true);
        m_partyConfigPanel.SetActive(false);
        
        Library<string, ItemDefinition> instance = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance;
        // Trinkets and combat items are chosen by item type name; stage coach trophies are chosen
        // by slot type.
        IReadOnlyList<ItemDefinition> libraryElements = instance.GetLibraryElements((ItemDefinition t) =>  t.m_type.GetName() == "trinket");
        IReadOnlyList<ItemDefinition> libraryElements2 = instance.GetLibraryElements((ItemDefinition t) =>  t.m_type.GetName() == "combat");
        IReadOnlyList<ItemDefinition> libraryElements3 = instance.GetLibraryElements((ItemDefinition t) =>  t.m_slot == ItemSlotType.TROPHY);

        // Only classes flagged IsPopulateInRoster become selectable heroes. Their keys are
        // resolved to actor resources, with a null second argument.
        IReadOnlyList<string> libraryElementKeys = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElementKeys((ActorDataClass actorDataClass) => actorDataClass.IsPopulateInRoster);
        allHeroes = ResourceDatabaseActors.Instance.GetResourcesFromResourceIds(libraryElementKeys, null);
        
        // The "none" entry goes in first so that index 0 always means no selection for this
        // dropdown.
        allTrinketsStrings.Add(LIST_ITEM_NONE);
        foreach (ItemDefinition itemDefinition2 in libraryElements)
        {
            allTrinketsStrings.Add(itemDefinition2.m_id);
        }

        allCombatItemsStrings.Add(LIST_ITEM_NONE);
        foreach (ItemDefinition itemDefinition in libraryElements2)
        {
            allCombatItemsStrings.Add(itemDefinition.m_id);
        }

        allStageCoachTrophiesStrings.Add(LIST_ITEM_NONE);
        foreach (ItemDefinition itemDefinition in libraryElements3)
        {
            allStageCoachTrophiesStrings.Add(itemDefinition.m_id);
        }

        IReadOnlyList<AffinityRelationshipDefinition> libraryElements4 = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElements();
        allAffinityStrings.Add(LIST_ITEM_NONE);
        foreach (AffinityRelationshipDefinition relationshipDefinition in libraryElements4)
        {
            allAffinityStrings.Add(relationshipDefinition.m_Id);
        }

        Library<string, QuirkDefinition> instanceQuirks = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance;
        // Quirks are split by tag. A quirk carrying more than one of these tags appears in more
        // than one list.
        IReadOnlyList<QuirkDefinition> libraryElementsPositive = instanceQuirks.GetLibraryElements((QuirkDefinition q) =>  q.Tags.Contains("positive"));
        IReadOnlyList<QuirkDefinition> libraryElementsNegative = instanceQuirks.GetLibraryElements((QuirkDefinition q) =>  q.Tags.Contains("negative"));
        IReadOnlyList<QuirkDefinition> libraryElementsDisease = instanceQuirks.GetLibraryElements((QuirkDefinition q) =>  q.Tags.Contains("disease"));
        
        allPositiveQuirksStrings.Add(LIST_ITEM_NONE);
        foreach (QuirkDefinition q in libraryElementsPositive)
        {
            allPositiveQuirksStrings.Add(q.Id);
        }

        allNegativeQuirksStrings.Add(LIST_ITEM_NONE);
        foreach (QuirkDefinition q in libraryElementsNegative)
        {
            allNegativeQuirksStrings.Add(q.Id);
        }

        allDiseaseQuirksStrings.Add(LIST_ITEM_NONE);
        foreach (QuirkDefinition q in libraryElementsDisease)
        {
            allDiseaseQuirksStrings.Add(q.Id);
        }
        
        foreach (ResourceActor hero in allHeroes)
        {
            // Each hero gets the paths that report themselves valid for its class id. The list's
            // position order is what heroPath indexes.
            IReadOnlyList<ActorDataPath> paths = SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance.GetLibraryElements((ActorDataPath p) => p.GetIsValidForActorClassId(hero.DataClassId));
            m_heroPaths.Add(hero, paths);
            
            List<ResourceSkillBase> startingCombatSkills = hero.m_StartingCombatSkills;
            List<ResourceSkillBase> additionalCombatSkills = hero.m_AdditionalCombatSkills;

            List<string> allSkillStrings = new List<string>();
            // Each of the first five starting skills adds its name and then the name with "_u",
            // followed by every additional skill in the same pairs. For starting skills A..E and
            // one extra skill F, the list is A, A_u, B, B_u, C, C_u, D, D_u, E, E_u, F, F_u, so
            // F_u has index 11. Indexing 0..4 requires at least five starting skills, or the list
            // indexer throws.
            for (int i = 0; i < 5; i++)
            {
                allSkillStrings.Add(startingCombatSkills[i].name);
                allSkillStrings.Add(startingCombatSkills[i].name + "_u");
            }
            
            foreach (ResourceSkillBase resourceSkillBase in additionalCombatSkills)
            {
                allSkillStrings.Add(resourceSkillBase.name);
                allSkillStrings.Add(resourceSkillBase.name + "_u");
            }
            m_heroSkillsStrings.Add(hero, allSkillStrings);
        }
        
        // Loads the saved prefs so the last exported party reappears. The loop below converts each
        // stored id back into a list position for slot i.
        TextBasedEditorPrefs.ParseDemoBuildEditorPrefs();
        
        for (int i = 0; i < m_slots.Length; i++)
        {
            // During the class scan, targetHero is assigned on every step, so after a match it
            // holds the matched hero. The path and skill matching below use it as their dictionary
            // key.
            ResourceActor targetHero = null;

            //match heroes
            string[] stringArray = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.BATTLE_TEST_TEAM_0);
            // One class id per hero. Slot i reads entry i, and a slot with no entry keeps
            // heroClass at its default 0.
            if (stringArray != null && stringArray.Length > 0 && i < stringArray.Length)
            {
                string heroId = stringArray[i];

                for (int j = 0; j < allHeroes.Count; j++)
                {
                    targetHero = allHeroes[j];
                    if (heroId == targetHero.DataClassId)
                    {
                        m_slots[i].heroClass = j;
                        break;
                    }
                }
            }
        
            //match paths
            stringArray = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_PATHS);
            // Compared against each path's ToString(). Without a break, the last matching path's
            // position is the one stored.
            if (stringArray != null && stringArray.Length > 0 && i < stringArray.Length)
            {
                string heroPath = stringArray[i];
                if (m_heroPaths.TryGetValue(targetHero, out var heroPaths))
                {
                    int index = 0;
                    foreach (ActorDataPath path in heroPaths)
                    {
                        if (path.ToString() == heroPath)
                        {
                            m_slots[i].heroPath = index;
                        }
                        index++;
                    }
                }
            }
        
            //match trinkets
            int trinketsPerPerson = 2;
            // Trinkets are stored two per hero in one flat list. Slot i reads entries 2i and 2i+1;
            // for example, slot 2 reads entries 4 and 5. Both entries must exist, or this slot's
            // trinkets are left unchanged.
            int originIndex = i * trinketsPerPerson;
            int offsetIndex = originIndex + 1;
            stringArray = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_START_TRINKETS);
            if (stringArray != null && stringArray.Length > 0 && originIndex < stringArray.Length && offsetIndex < stringArray.Length)
            {
                string targetTrinketSlot0 = stringArray[originIndex];
                string targetTrinketSlot1 = stringArray[offsetIndex];

                int index = 0;
                foreach (string trinketString in allTrinketsStrings)
                {
                    if (trinketString == targetTrinketSlot0)
                    {
                        m_slots[i].trinketSlotOne = index;
                    }
                    else if (trinketString == targetTrinketSlot1)
                    {
                        m_slots[i].trinketSlotTwo = index;
                    }
                    index++;
                }
            }
        
            //match combat item
            stringArray = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_START_COMBAT_ITEM);
            // One combat item per hero. The first list entry equal to entry i wins.
            if (stringArray != null && stringArray.Length > 0 && i < stringArray.Length)
            {
                string targetCombatItem = stringArray[i];

                int index = 0;
                foreach (string combatItemString in allCombatItemsStrings)
                {
                    if (combatItemString == targetCombatItem)
                    {
                        m_slots[i].combatItemSlot = index;
                        break;
                    }
                    index++;
                }
            }
        
            //match skills
            int skillsPerPerson = 5;
            // Five skills per hero in one flat list. Slot i reads entries 5i through 5i+4; for
            // example, slot 1 reads 5..9, so entry 9 must exist before any are read.
            originIndex = i * skillsPerPerson;
            offsetIndex = originIndex + (skillsPerPerson - 1);
            stringArray = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_START_SKILLS);
            if (stringArray != null && stringArray.Length > 0 && originIndex < stringArray.Length && offsetIndex < stringArray.Length)
            {
                if (m_heroSkillsStrings.TryGetValue(targetHero, out var combatSkills))
                {
                    // Each pass searches the hero's skill list for the entry at originIndex and
                    // stores its position in the next skill field. It then advances originIndex
                    // and skillCounter and decrements the remaining count. The loop ends after
                    // five matches or at the first entry not in the hero's list, and the fields
                    // after that keep their previous values.
                    int skillCounter = 1;
                    while (skillsPerPerson > 0)
                    {
                        int index = 0;
                        bool skillFound = false;
                        foreach (var combatSkillString in combatSkills)
                        {
                            string targetSkill = stringArray[originIndex];
                            if (combatSkillString == targetSkill)
                            {
                                switch (skillCounter)
                                {
                                    case 1:
                                        m_slots[i].skillOne = index;
                                        break;
                                    case 2:
                                        m_slots[i].skillTwo = index;
                                        break;
                                    case 3:
                                        m_slots[i].skillThree = index;
                                        break;
                                    case 4:
                                        m_slots[i].skillFour = index;
                                        break;
                                    case 5:
                                        m_slots[i].skillFive = index;
                                        break;
                                }

                                originIndex++;
                                skillCounter++;
                                skillsPerPerson--;
                                skillFound = true;
                                break;
                            }
                            index++;
                        }

                        if (!skillFound)
                        {
                            break;
                        }
                    }
                }
            }

            //match affinities
            stringArray = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.AFFINITY_TEST_HERO_RELATIONSHIPS);
            // The relationship entry is only read when it holds exactly six values, which are
            // shared out by slot. Slot 0 takes values 0 and 1, slot 1 takes value 2, slot 3 takes
            // values 3, 4 and 5, and slot 2 takes none. This follows the row layout in
            // RefreshValues and the order ExportParty writes.
            if (stringArray != null && stringArray.Length == 6)
            {
                if (i == 0)
                {
                    string targetAffinity1 = stringArray[0];
                    string targetAffinity2 = stringArray[1];

                    int index = 0;
                    foreach (string affinityString in allAffinityStrings)
                    {
                        if (affinityString == targetAffinity1)
                        {
                            m_slots[i].relationShipSlotOne = index;
                        }

                        if (affinityString == targetAffinity2)
                        {
                            m_slots[i].relationShipSlotTwo = index;
                        }
                        index++;
                    }
                }
                else if (i == 1)
                {
                    string targetAffinity1 = stringArray[2];

                    int index = 0;
                    foreach (string affinityString in allAffinityStrings)
                    {
                        if (affinityString == targetAffinity1)
                        {
                            m_slots[i].relationShipSlotOne = index;
                        }
                        index++;
                    }
                }
                else if (i == 3)
                {
                    string targetAffinity1 = stringArray[3];
                    string targetAffinity2 = stringArray[4];
                    string targetAffinity3 = stringArray[5];

                    int index = 0;
                    foreach (string affinityString in allAffinityStrings)
                    {
                        if (affinityString == targetAffinity1)
                        {
                            m_slots[i].relationShipSlotOne = index;
                        }

                        if (affinityString == targetAffinity2)
                        {
                            m_slots[i].relationShipSlotTwo = index;
                        }
                        
                        if (affinityString == targetAffinity3)
                        {
                            m_slots[i].relationShipSlotThree = index;
                        }
                        index++;
                    }
                }
            }
        
            //match quirks
            stringArray = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_QUIRKS_PER_HERO);
            // Seven quirk entries per hero: three positive, three negative, one disease. Slot i
            // starts at entry 7i; for example, slot 2 starts at 14. The list must hold exactly 7*4
            // = 28 entries or no quirks are restored.
            int quirksPerPerson = QUIRKS_MAX * 2 + DISEASE_MAX;
            int currentIndex = i * quirksPerPerson;
            int quirkCounter = 0;
            if (stringArray != null && stringArray.Length > 0 && stringArray.Length == quirksPerPerson * ROSTER_MAX_SIZE)
            {
                int negativeQuirksCounter = 0;
                int positiveQuirksCounter = 0;
                // quirkCounter 0..2 search the positive list, 3..5 the negative list and 6 the
                // disease list. currentIndex only advances when an entry is found in the list
                // being searched.
                for (; quirkCounter < quirksPerPerson; quirkCounter++)
                {
                    int index = 0;
                    if (quirkCounter < QUIRKS_MAX)
                    {
                        foreach (string quirk in allPositiveQuirksStrings)
                        {
                            if (stringArray[currentIndex] == quirk)
                            {
                                m_slots[i].positiveQuirks[positiveQuirksCounter++] = index;
                                currentIndex++;
                                break;
                            }
                            index++;
                        }
                    }
                    else if (quirkCounter < QUIRKS_MAX * 2)
                    {
                        foreach (string quirk in allNegativeQuirksStrings)
                        {
                            if (stringArray[currentIndex] == quirk)
                            {
                                m_slots[i].negativeQuirks[negativeQuirksCounter++] = index;
                                currentIndex++;
                                break;
                            }
                            index++;
                        }
                    }
                    else
                    {
                        foreach (string quirk in allDiseaseQuirksStrings)
                        {
                            if (stringArray[currentIndex] == quirk)
                            {
                                m_slots[i].disease = index;
                                break;
                            }
                            index++;
                        }
                    }
                }
            }
        }
        // Prefs are cleared once every slot has been restored, so nothing below reads them again.
        TextBasedEditorPrefs.ClearDemoBuildEditorPrefs();
        
        //fill dropdowns
        foreach (string stageCoachTrophiesString in allStageCoachTrophiesStrings)
        {
            m_stageCoachTrophy.options.Add(new TMP_Dropdown.OptionData(stageCoachTrophiesString));
        }
        
        // Labels run from 1 to ROSTER_MAX_SIZE. Label "1" has value 0, which selects m_slots[0].
        for (int i = 1; i < ROSTER_MAX_SIZE + 1; i++)
        {
            m_rosterPositionDropdown.options.Add(new TMP_Dropdown.OptionData(i.ToString()));
        }
        
        foreach (ResourceActor hero in allHeroes)
        {
            // The option text is the class id, which RefreshValues later passes back to the actor
            // database to find the hero.
            m_heroClassDropdown.options.Add(new TMP_Dropdown.OptionData(hero.DataClassId));
        }
        
        foreach (string trinketsAllItem in allTrinketsStrings)
        {
            m_trinketSlotOne.options.Add(new TMP_Dropdown.OptionData(trinketsAllItem)); 
            m_trinketSlotTwo.options.Add(new TMP_Dropdown.OptionData(trinketsAllItem)); 
            
        }
        
        foreach (var combatAllItem in allCombatItemsStrings)
        {
            m_combatItemSlot.options.Add(new TMP_Dropdown.OptionData(combatAllItem));
        }
        
        foreach (var affinityString in allAffinityStrings)
        {
            m_relationshipSlotOne.options.Add(new TMP_Dropdown.OptionData(affinityString));
            m_relationshipSlotTwo.options.Add(new TMP_Dropdown.OptionData(affinityString));
            m_relationshipSlotThree.options.Add(new TMP_Dropdown.OptionData(affinityString));
        }
        
        foreach (string positiveQuirkString in allPositiveQuirksStrings)
        { 
            m_positiveQuirkSlotOne.options.Add(new TMP_Dropdown.OptionData(positiveQuirkString)); 
            m_positiveQuirkSlotTwo.options.Add(new TMP_Dropdown.OptionData(positiveQuirkString)); 
            m_positiveQuirkSlotThree.options.Add(new TMP_Dropdown.OptionData(positiveQuirkString)); 
        }
        
        foreach (string negativeQuirkString in allNegativeQuirksStrings)
        { 
            m_negativeQuirkSlotOne.options.Add(new TMP_Dropdown.OptionData(negativeQuirkString)); 
            m_negativeQuirkSlotTwo.options.Add(new TMP_Dropdown.OptionData(negativeQuirkString)); 
            m_negativeQuirkSlotThree.options.Add(new TMP_Dropdown.OptionData(negativeQuirkString)); 
        }

        foreach (string diseaseQuirkString in allDiseaseQuirksStrings)
        { 
            m_diseaseSlot.options.Add(new TMP_Dropdown.OptionData(diseaseQuirkString)); 
        }
    }

    /// <summary>
    /// Rebuilds the path and skill options for the hero named in the class dropdown, then pushes
    /// every stored index of the current slot into its dropdown and refreshes the caption. The
    /// class is read from the dropdown's current value before that value is set from the slot, so
    /// the path and skill options come from the hero shown at the moment of the call.
    /// </summary>
    public void RefreshValues()
    {
        m_skillSlotOne.options.Clear();
        m_skillSlotTwo.options.Clear();
        m_skillSlotThree.options.Clear();
        m_skillSlotFour.options.Clear();
        m_skillSlotFive.options.Clear();
        m_heroPathDropdown.options.Clear();

        string heroClass = m_heroClassDropdown.options[m_heroClassDropdown.value].text;
        // Looks the hero up by the class id text. If no actor is returned, the method returns
        // without clearing or setting anything else, leaving the path and skill dropdowns empty.
        var actor = ResourceDatabaseActors.Instance.GetResource(heroClass, true, null);
        if (actor)
        {
            if (m_heroPaths.TryGetValue(actor, out var heroPaths))
            {
                foreach (ActorDataPath heroPath in heroPaths)
                {
                    m_heroPathDropdown.options.Add(new TMP_Dropdown.OptionData(heroPath.Id));
                }
            }
            
            if (m_heroSkillsStrings.TryGetValue(actor, out var combatSkills))
            {
                foreach (string combatSkillString in combatSkills)
                {
                    m_skillSlotOne.options.Add(new TMP_Dropdown.OptionData(combatSkillString)); 
                    m_skillSlotTwo.options.Add(new TMP_Dropdown.OptionData(combatSkillString)); 
                    m_skillSlotThree.options.Add(new TMP_Dropdown.OptionData(combatSkillString)); 
                    m_skillSlotFour.options.Add(new TMP_Dropdown.OptionData(combatSkillString));
                    m_skillSlotFive.options.Add(new TMP_Dropdown.OptionData(combatSkillString)); 
                }
            }
            
            // Assigning value only changes the selection. RefreshShownValue redraws the caption to
            // match it.
            m_heroClassDropdown.value = (m_slots[m_currentRosterIndex].heroClass);
            m_heroClassDropdown.RefreshShownValue();
            
            m_heroPathDropdown.value = (m_slots[m_currentRosterIndex].heroPath);
            m_heroPathDropdown.RefreshShownValue();

            m_skillSlotOne.value = (m_slots[m_currentRosterIndex].skillOne);
            m_skillSlotTwo.value = (m_slots[m_currentRosterIndex].skillTwo);
            m_skillSlotThree.value = (m_slots[m_currentRosterIndex].skillThree);
            m_skillSlotFour.value = (m_slots[m_currentRosterIndex].skillFour);
            m_skillSlotFive.value = (m_slots[m_currentRosterIndex].skillFive);
            
            m_skillSlotOne.RefreshShownValue();
            m_skillSlotTwo.RefreshShownValue();
            m_skillSlotThree.RefreshShownValue();
            m_skillSlotFour.RefreshShownValue();
            m_skillSlotFive.RefreshShownValue();
            
            m_trinketSlotOne.value = (m_slots[m_currentRosterIndex].trinketSlotOne);
            m_trinketSlotTwo.value = (m_slots[m_currentRosterIndex].trinketSlotTwo);
            m_trinketSlotOne.RefreshShownValue();
            m_trinketSlotTwo.RefreshShownValue();
            
            m_combatItemSlot.value = (m_slots[m_currentRosterIndex].combatItemSlot);
            m_combatItemSlot.RefreshShownValue();

            // All relationship rows are hidden first and then reshown by slot: two rows for slot
            // 0, one for slot 1, three for slot 3 and none for slot 2. Each shown row's label
            // names the roster position it refers to.
            m_relationshipSlotOne.transform.parent.gameObject.SetActive(false);
            m_relationshipSlotTwo.transform.parent.gameObject.SetActive(false);
            m_relationshipSlotThree.transform.parent.gameObject.SetActive(false);

            if (m_currentRosterIndex == 0)
            {
                m_relationshipSlotOne.transform.parent.gameObject.SetActive(true);
                m_relationshipSlotOne.GetComponentInParent<TextMeshProUGUI>().text = "Affinity with Roster 2";
                m_relationshipSlotTwo.transform.parent.gameObject.SetActive(true);
                m_relationshipSlotTwo.GetComponentInParent<TextMeshProUGUI>().text = "Affinity with Roster 3";
            }
            else if (m_currentRosterIndex == 1)
            {
                m_relationshipSlotOne.transform.parent.gameObject.SetActive(true);
                m_relationshipSlotOne.GetComponentInParent<TextMeshProUGUI>().text = "Affinity with Roster 3";
            }
            else if (m_currentRosterIndex == 3)
            {
                m_relationshipSlotOne.transform.parent.gameObject.SetActive(true);
                m_relationshipSlotOne.GetComponentInParent<TextMeshProUGUI>().text = "Affinity with Roster 1";
                m_relationshipSlotTwo.transform.parent.gameObject.SetActive(true);
                m_relationshipSlotTwo.GetComponentInParent<TextMeshProUGUI>().text = "Affinity with Roster 2";
                m_relationshipSlotThree.transform.parent.gameObject.SetActive(true);
                m_relationshipSlotThree.GetComponentInParent<TextMeshProUGUI>().text = "Affinity with Roster 3";
            }
            
            // Values are assigned to all three relationship dropdowns, including hidden ones, so
            // hidden rows still hold the slot's stored index.
            m_relationshipSlotOne.value = m_slots[m_currentRosterIndex].relationShipSlotOne;
            m_relationshipSlotTwo.value = m_slots[m_currentRosterIndex].relationShipSlotTwo;
            m_relationshipSlotThree.value = m_slots[m_currentRosterIndex].relationShipSlotThree;
            m_relationshipSlotOne.RefreshShownValue();
            m_relationshipSlotTwo.RefreshShownValue();
            m_relationshipSlotThree.RefreshShownValue();
            
            m_positiveQuirkSlotOne.value = m_slots[m_currentRosterIndex].positiveQuirks[0];
            m_positiveQuirkSlotTwo.value = m_slots[m_currentRosterIndex].positiveQuirks[1];
            m_positiveQuirkSlotThree.value = m_slots[m_currentRosterIndex].positiveQuirks[2];
            m_positiveQuirkSlotOne.RefreshShownValue();
            m_positiveQuirkSlotTwo.RefreshShownValue();
            m_positiveQuirkSlotThree.RefreshShownValue();
            
            m_negativeQuirkSlotOne.value = m_slots[m_currentRosterIndex].negativeQuirks[0];
            m_negativeQuirkSlotTwo.value = m_slots[m_currentRosterIndex].negativeQuirks[1];
            m_negativeQuirkSlotThree.value = m_slots[m_currentRosterIndex].negativeQuirks[2];
            m_negativeQuirkSlotOne.RefreshShownValue();
            m_negativeQuirkSlotTwo.RefreshShownValue();
            m_negativeQuirkSlotThree.RefreshShownValue();
            
            m_diseaseSlot.value = m_slots[m_currentRosterIndex].disease;
            m_diseaseSlot.RefreshShownValue();
        }
    }

    /// <summary>
    /// The index argument is not used; the roster dropdown's value is read instead. RefreshValues
    /// then loads that slot into every widget.
    /// </summary>
    public void OnRosterSelectionChange(int index)
    {
        m_currentRosterIndex = m_rosterPositionDropdown.value;
        RefreshValues();
    }
    
    /// <summary>
    /// Stores the new hero index and rebuilds the path and skill options for it. The slot's stored
    /// path and skill indices are not reset, so they now point at positions in the new hero's
    /// lists.
    /// </summary>
    public void OnHeroClassSelectionChange(int index)
    {
        int targetIUsed = m_heroClassDropdown.value;
        m_slots[m_currentRosterIndex].heroClass = targetIUsed;
      
        RefreshValues();
    }

    /// <summary>
    /// This handler and the trinket, combat item, skill and relationship handlers below copy their
    /// dropdown's value into the current slot without changing other fields. Their index argument
    /// is not used.
    /// </summary>
    public void OnHeroPathSelectionChange(int index)
    {
        int targetIUsed = m_heroPathDropdown.value;
        m_slots[m_currentRosterIndex].heroPath = targetIUsed;
    }
    
    public void OnTrinketSlotOneSelectionChange(int index)
    {
        int targetIUsed = m_trinketSlotOne.value;
        m_slots[m_currentRosterIndex].trinketSlotOne = targetIUsed;
    }
    
    public void OnTrinketSlotTwoSelectionChange(int index)
    {
        int targetIUsed = m_trinketSlotTwo.value;
        m_slots[m_currentRosterIndex].trinketSlotTwo = targetIUsed;
    }
    
    public void OnCombatItemSelectionChange(int index)
    {
        int targetIUsed = m_combatItemSlot.value;
        m_slots[m_currentRosterIndex].combatItemSlot = targetIUsed;
    }
    
    public void OnSkillOneSelectionChange(int index)
    {
        int targetIUsed = m_skillSlotOne.value;
        m_slots[m_currentRosterIndex].skillOne = targetIUsed;
    } 
    
    public void OnSkillTwoSelectionChange(int index)
    {
        int targetIUsed = m_skillSlotTwo.value;
        m_slots[m_currentRosterIndex].skillTwo = targetIUsed;
    }
    
    public void OnSkillThreeSelectionChange(int index)
    {
        int targetIUsed = m_skillSlotThree.value;
        m_slots[m_currentRosterIndex].skillThree = targetIUsed;
    }
    
    public void OnSkillFourSelectionChange(int index)
    {
        int targetIUsed = m_skillSlotFour.value;
        m_slots[m_currentRosterIndex].skillFour = targetIUsed;
    }
    
    public void OnSkillFiveSelectionChange(int index)
    {
        int targetIUsed = m_skillSlotFive.value;
        m_slots[m_currentRosterIndex].skillFive = targetIUsed;
    }
    
    public void OnRelationshipOneSelectionChange(int index)
    {
        int targetIUsed = m_relationshipSlotOne.value;
        m_slots[m_currentRosterIndex].relationShipSlotOne = targetIUsed;
    }
    
    public void OnRelationshipTwoSelectionChange(int index)
    {
        int targetIUsed = m_relationshipSlotTwo.value;
        m_slots[m_currentRosterIndex].relationShipSlotTwo = targetIUsed;
    }
    
    public void OnRelationshipThreeSelectionChange(int index)
    {
        int targetIUsed = m_relationshipSlotThree.value;
        m_slots[m_currentRosterIndex].relationShipSlotThree = targetIUsed;
    }

    /// <summary>
    /// Here the index argument selects the quirk position: 1 reads the second dropdown, 2 the
    /// third, and anything else the first. The same index then sets the array position, so it must
    /// be 0, 1 or 2.
    /// </summary>
    public void OnPositiveQuirkChanged(int index)
    {
        int targetIUsed = m_positiveQuirkSlotOne.value;
        if (index == 1)
        {
            targetIUsed = m_positiveQuirkSlotTwo.value;

        }else if (index == 2)
        {
            targetIUsed = m_positiveQuirkSlotThree.value;
        }
        m_slots[m_currentRosterIndex].positiveQuirks[index] = targetIUsed;
    }
    
    /// <summary>
    /// Same position rule as the positive handler: index 1 or 2 picks the second or third negative
    /// dropdown, any other value the first, and the index must be 0..2 for the array write.
    /// </summary>
    public void OnNegativeQuirkChanged(int index)
    {
        int targetIUsed = m_negativeQuirkSlotOne.value;
        if (index == 1)
        {
            targetIUsed = m_negativeQuirkSlotTwo.value;

        }else if (index == 2)
        {
            targetIUsed = m_negativeQuirkSlotThree.value;
        }
        m_slots[m_currentRosterIndex].negativeQuirks[index] = targetIUsed;
    }
    
    /// <summary>
    /// A hero has a single disease, so the argument is not needed and the dropdown value is stored
    /// directly.
    /// </summary>
    public void OnDiseaseQuirkChanged(int index)
    {
        var targetIndex = m_diseaseSlot.value;
        m_slots[m_currentRosterIndex].disease = targetIndex;
    }

    /// <summary>
    /// Shows the party panel and loads the slot for the roster dropdown's current value. The 0
    /// passed here is ignored by OnRosterSelectionChange.
    /// </summary>
    public void PushPartyConfigPanel()
    {
        m_partyConfigPanel.SetActive(true);
        m_combatPanel.SetActive(false);
        
        OnRosterSelectionChange(0);
    }

    public void PopPartyConfigPanel()
    {
        m_partyConfigPanel.SetActive(false);
        m_combatPanel.SetActive(true);
    }
    
    /// <summary>
    /// Parses the field, clamps it to 0..100 and writes it back. For example, "150" becomes "100"
    /// and "-5" becomes "0".
    /// </summary>
    public void OnStartingHealthLowerChanged(string value)
    {
        int upper = StringUtils.ToInt(m_healthLowerRange.text);
        upper = Mathf.Clamp(upper, 0 ,100);
        m_healthLowerRange.text = upper.ToString();
    }
    
    public void OnStartingHealthUpperChaged(string value)
    {
        int upper = StringUtils.ToInt(m_healthUpperRange.text);
        upper = Mathf.Clamp(upper, 0 ,100);
        m_healthUpperRange.text = upper.ToString();
    }
    
    
    /// <summary>
    /// Same parse-and-clamp as the health fields, with a range of 0..10, so "12" becomes "10".
    /// </summary>
    public void OnStartingStressLowerChanged(string value)
    {
        int upper = StringUtils.ToInt(m_StressLowerRange.text);
        upper = Mathf.Clamp(upper, 0 ,10);
        m_StressLowerRange.text = upper.ToString();
    }
    
    public void OnStartingStressUpperChaged(string value)
    {
        int upper = StringUtils.ToInt(m_StressUpperRange.text);
        upper = Mathf.Clamp(upper, 0 ,10);
        m_StressUpperRange.text = upper.ToString();
    }

    /// <summary>
    /// Accepts the text only if the battle configuration library has an element with that id.
    /// Otherwise it shows "&lt;text&gt; is not a valid combat config.", replaces the input with
    /// "mountain_boss_arms" and leaves the error visible.
    /// </summary>
    public void OnCombatConfigChanged(string value)
    {
        if (SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition>>.Instance.GetLibraryElement(m_combatConfig.text) == null)
        {
            m_combatConfigError.gameObject.SetActive(true);
            m_combatConfigError.text = m_combatConfig.text + " is not a valid combat config.";
            m_combatConfig.text = "mountain_boss_arms";
            return;
        }
        m_combatConfigError.gameObject.SetActive(false);
    }

    /// <summary>
    /// Writes one "key-value" line per setting, with values for the four heroes separated by
    /// commas. The hero, path, combat item, trinket and skill lines put commas between heroes but
    /// not after the last one.
    /// </summary>
    public void ExportParty()
    {
        var fileContents = new System.Text.StringBuilder();
        
        //heroes
        string heroes = "battle_test_team_0-";
        //heroPaths
        string heroPaths = "hero_test_paths-";
        //combat item
        string combatItem = "hero_test_start_combat_item-";
        //trinkets
        string trinkets = "hero_test_start_trinkets-";
        //skills
        string skills = "hero_test_start_skills-";
        //affinity
        string affinity = "affinity_test_hero_relationships-";
        //health range
        string healthRange = "hero_test_party_start_health_range-";
        //stress range
        string stressRange = "hero_test_party_start_stress_range-";
        //quirks
        string quirks = "hero_quirks_per_hero-";
        
        // The party panel is switched on for the loop and off again afterwards. Each RefreshValues
        // call refills the path and skill dropdowns for that slot's hero, so options[index] below
        // resolves against that hero's own lists.
        m_partyConfigPanel.SetActive(true);
        for (int i = 0; i < ROSTER_MAX_SIZE; i++)
        {
            m_currentRosterIndex = i;
            RefreshValues();

            // Read-only copy of the slot. The lines below turn each stored index into its option
            // text; for example, four hero indices produce "battle_test_team_0-a,b,c,d" with no
            // trailing comma.
            var slot = m_slots[m_currentRosterIndex];
            
            //heroes
            heroes += m_heroClassDropdown.options[slot.heroClass].text + (i != ROSTER_MAX_SIZE - 1 ? "," : "");
            //heroPaths
            heroPaths += m_heroPathDropdown.options[slot.heroPath].text + (i != ROSTER_MAX_SIZE - 1 ? "," : "");
            //combat item
            combatItem += m_combatItemSlot.options[slot.combatItemSlot].text + (i != ROSTER_MAX_SIZE - 1 ? "," : "");
            //trinkets
            trinkets += m_trinketSlotOne.options[slot.trinketSlotOne].text + ",";
            // Both trinkets of each hero are written one after another, giving eight entries in
            // slot order. This is the 2i and 2i+1 layout read at screen open.
            trinkets += m_trinketSlotTwo.options[slot.trinketSlotTwo].text + (i != ROSTER_MAX_SIZE - 1 ? "," : "");
            //skills
            skills += m_skillSlotOne.options[slot.skillOne].text + ",";
            // Five skills per hero, giving twenty entries, matching the 5i..5i+4 layout read at
            // screen open.
            skills += m_skillSlotTwo.options[slot.skillTwo].text + ",";
            skills += m_skillSlotThree.options[slot.skillThree].text + ",";
            skills += m_skillSlotFour.options[slot.skillFour].text + ",";
            skills += m_skillSlotFive.options[slot.skillFive].text + (i != ROSTER_MAX_SIZE - 1 ? "," : "");
            
            //affinity
            if (m_currentRosterIndex == 0)
            {
                // Slot 0 adds two values, slot 1 one, slot 2 none and slot 3 three, the last
                // without a comma. The total of six is the length the restore step requires.
                affinity += m_relationshipSlotOne.options[slot.relationShipSlotOne].text + ",";
                affinity += m_relationshipSlotTwo.options[slot.relationShipSlotTwo].text + ",";
            }
            else if (m_currentRosterIndex == 1)
            {
                affinity += m_relationshipSlotOne.options[slot.relationShipSlotOne].text + ",";
            }
            else if (m_currentRosterIndex == 3)
            {
                affinity += m_relationshipSlotOne.options[slot.relationShipSlotOne].text + ",";
                affinity += m_relationshipSlotTwo.options[slot.relationShipSlotTwo].text + ",";
                affinity += m_relationshipSlotThree.options[slot.relationShipSlotThree].text;
            }

            //quirks
            for (int quirkCount = 0; quirkCount < QUIRKS_MAX; quirkCount++)
            {
                if (quirkCount == 0)
                {
                    // Each hero appends three positive quirks and then three negative ones, each
                    // followed by a comma, and finally the disease. That gives seven entries per
                    // hero and 28 in all, the count the restore step checks.
                    quirks += m_positiveQuirkSlotOne.options[slot.positiveQuirks[quirkCount]].text;
                }else if (quirkCount == 1)
                {
                    quirks += m_positiveQuirkSlotTwo.options[slot.positiveQuirks[quirkCount]].text;
                }else if (quirkCount == 2)
                {
                    quirks += m_positiveQuirkSlotThree.options[slot.positiveQuirks[quirkCount]].text;
                }
                quirks += ",";
            }
            
            for (int quirkCount = 0; quirkCount < QUIRKS_MAX; quirkCount++)
            {
                if (quirkCount == 0)
                {
                    quirks += m_negativeQuirkSlotOne.options[slot.negativeQuirks[quirkCount]].text;
                }else if (quirkCount == 1)
                {
                    quirks += m_negativeQuirkSlotTwo.options[slot.negativeQuirks[quirkCount]].text;
                }else if (quirkCount == 2)
                {
                    quirks += m_negativeQuirkSlotThree.options[slot.negativeQuirks[quirkCount]].text;
                }
                quirks += ",";
            }
            quirks += m_diseaseSlot.options[slot.disease].text + (i != ROSTER_MAX_SIZE - 1 ? "," : "");
        }
        m_partyConfigPanel.SetActive(false);

        // Fixed header lines turn on demo build mode, turn off profile loading and saving, select
        // combat test mode, and name the battle configuration currently in the input.
        fileContents.AppendLine("demo_build-True");
        fileContents.AppendLine("disable_load_profile-True");
        fileContents.AppendLine("disable_save_profile-True");
        fileContents.AppendLine("run_test_game_mode-combat");
        fileContents.AppendLine("battle_test_battle_configuration-" + m_combatConfig.text);
        
        fileContents.AppendLine(heroes);
        fileContents.AppendLine(heroPaths);
        fileContents.AppendLine(combatItem);
        fileContents.AppendLine(trinkets);
        fileContents.AppendLine(skills);
        fileContents.AppendLine(affinity);
        // The two range fields are joined with a dash after the key; for example, lower 20 and
        // upper 80 give "hero_test_party_start_health_range-20-80".
        fileContents.AppendLine(healthRange + m_healthLowerRange.text + "-" + m_healthUpperRange.text);
        fileContents.AppendLine(stressRange + m_StressLowerRange.text + "-" + m_StressUpperRange.text);
        fileContents.AppendLine("stage_coach_test_start_stage_coach_upgrades-" + m_stageCoachTrophy.options[m_stageCoachTrophy.value].text);
        fileContents.AppendLine(quirks);
        
        // In the editor the file is written under Assets/Editor; otherwise it goes to the
        // streaming assets folder. In both cases the file name is demo_editor_prefs.txt.
        string filepath = Application.streamingAssetsPath;
        if (Application.isEditor)
        {
            filepath = "Assets/Editor";
        }
        FileUtils.SaveTextToFile(filepath + "/demo_editor_prefs.txt", fileContents.ToString());
    }
}
