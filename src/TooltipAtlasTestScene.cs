/*
 * Builds a debug screen with a UI entry for every quirk, item, roster skill and path definition,
 * plus a text block showing every sprite in a TMP sprite atlas. Everything is created once in
 * OnScenesLoadedStart, which reads the singleton libraries and the actor resource database. After
 * that, only the item list is rebuilt, through OnInventoryFilterPressed and PopulateItems. Each
 * prefab is expected to carry the component its section calls, so a prefab without it would throw
 * at its first entry.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loading;
using Assets.Code.Locale;
using Assets.Code.Quirk;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Utility scene for loading and displaying every tooltiplink to track down errors
/// </summary>
public class TooltipAtlasTestScene : MonoBehaviour, IScenesLoadedStart
{
    /// <summary>
    /// Prefabs and the containers they are instantiated under; quirks are split across two parents
    /// to form two columns.
    /// </summary>
    [Header("Object Pools")]
    [SerializeField] private GameObject m_quirkObj;
    [SerializeField] private GameObject m_itemObj;
    [SerializeField] private GameObject m_skillsObj;
    [SerializeField] private GameObject m_pathObj;
    [SerializeField] private Transform m_pathParent;
    [SerializeField] private Transform m_quirkParentLeft;
    [SerializeField] private Transform m_quirkParentRight;
    [SerializeField] private Transform m_itemParent;
    [SerializeField] private Transform m_skillsParent;

    /// <summary>
    /// The target text and the atlas whose sprite table is listed into it.
    /// </summary>
    [Header("Sprite Atlas")]
    [SerializeField] private TextMeshProUGUI m_spriteAtlasText;
    [SerializeField] private TMP_SpriteAsset m_spriteAtlas;

    /// <summary>
    /// Rebuilds the item column, keeping only definitions the filter accepts. Unity's Destroy takes
    /// effect at the end of the frame, so old and new entries briefly coexist under m_itemParent.
    /// </summary>
    private void PopulateItems(InventoryFilterBhv filterBhv)
    {
        foreach (Transform child in m_itemParent)
        {
            Destroy(child.gameObject);
        }

        IReadOnlyList<ItemDefinition> itemDefinitions = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElements();
        foreach (ItemDefinition itemDefinition in itemDefinitions)
        {
            if (filterBhv.GetIsItemFiltered(itemDefinition))
            { 
                GameObject itemInstance = Instantiate(m_itemObj, m_itemParent);
                itemInstance.GetComponent<UninteractableRewardItemBhv>().Init(itemDefinition, true);
            }
        }
    }

    /// <summary>
    /// Runs once the scenes have loaded and builds all sections in this order: quirks, items,
    /// sprite atlas, skills, paths. It then scrolls every child ScrollRect to the top.
    /// </summary>
    public void OnScenesLoadedStart()
    {
        IReadOnlyList<QuirkDefinition> quirkDefinitions = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElements();
        int count = 0;
        foreach (QuirkDefinition quirkDefinition in quirkDefinitions)
        {
            count++;
            // The first Count / 2 quirks (integer division) go left and the rest go right; with 7
            // quirks, 3 go left and 4 go right.
            var parent = count <= (quirkDefinitions.Count / 2) ? m_quirkParentLeft : m_quirkParentRight;
            GameObject quirkInstance = Instantiate(m_quirkObj, parent);
            quirkInstance.GetComponent<CharacterSheetQuirkBhv>().PopulateDebug(quirkDefinition);
        }

        // The initial fill shows all items unfiltered; PopulateItems later replaces these.
        IReadOnlyList<ItemDefinition> itemDefinitions = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElements();
        foreach (ItemDefinition itemDefinition in itemDefinitions)
        {
            GameObject itemInstance = Instantiate(m_itemObj, m_itemParent);
            itemInstance.GetComponent<UninteractableRewardItemBhv>().Init(itemDefinition, true);
        }

        string spriteAtlasText = string.Empty;
        int i = 0;
        // Each sprite is emitted as an inline sprite tag followed by its name.
        foreach (TMP_SpriteCharacter sprite in m_spriteAtlas.spriteCharacterTable)
        {
            string name = sprite.name;
            string text = "<sprite name=\"" + name + "\">" + name;
            spriteAtlasText += text;
            i++;
            // Inserts a line break after every third sprite, so 7 sprites produce rows of 3, 3 and
            // 1.
            if (i >= 3 && i % 3 == 0)
            {
                spriteAtlasText += "\n";
            }
        }

        m_spriteAtlasText.text = spriteAtlasText;

        // Only actor classes flagged for the roster contribute skills; a skill shared by several
        // classes gets one button per class.
        var allActorDataClasses = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElementKeys(actorDataClass => actorDataClass.IsPopulateInRoster);
        foreach (string actorDataClassId in allActorDataClasses)
        {
            var resActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorDataClassId);
            // Starting and additional skills are handled identically, and move and pass skills are
            // skipped. The library lookup result is used without a null check, so every skill id
            // must exist in the ActorDataSkill library.
            foreach (ResourceSkillBase skillBase in resActor.m_StartingCombatSkills)
            {
                ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillBase.GetSkillId());
                if (!actorDataSkill.IsMoveSkill && !actorDataSkill.IsPassSkill)
                {
                    GameObject skillInstance = Instantiate(m_skillsObj, m_skillsParent);
                    skillInstance.GetComponent<CharacterSheetSkillButtonBhv>().PopulateDebug(skillBase.GetSkillId(), skillBase, resActor);
                }
            }
            foreach (ResourceSkillBase resourceSkillBase in resActor.m_AdditionalCombatSkills)
            {
                ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(resourceSkillBase.GetSkillId());
                if (!actorDataSkill.IsMoveSkill && !actorDataSkill.IsPassSkill)
                {
                    GameObject skillInstance = Instantiate(m_skillsObj, m_skillsParent);
                    skillInstance.GetComponent<CharacterSheetSkillButtonBhv>().PopulateDebug(resourceSkillBase.GetSkillId(), resourceSkillBase, resActor);
                }
            }
        }

        IReadOnlyList<ActorDataPath> json4PathDatas = SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance.GetLibraryElements();
        foreach (ActorDataPath json4Path in json4PathDatas)
        {
            // The name and tooltip strings are loop-local, so each callback closes over its own
            // path's values.
            GameObject go = Instantiate(m_pathObj, m_pathParent);
            string name = ActorPathDescription.GetNameWithIconString(json4Path, "");
            string tooltipString = ActorPathDescription.GetDescriptionString(json4Path, null, true);
            go.GetComponent<DataContextBhv>().SetStringValue("path_name", name);
            // The tooltip is filled only after TextTooltipBhv has started, through its post-start
            // callback.
            go.GetComponent<TextTooltipBhv>().AddPostStartCallback(delegate ()
            {
                go.GetComponent<TextTooltipBhv>().Populate(tooltipString);
            });
        }

        ScrollRect[] scrollRects = GetComponentsInChildren<ScrollRect>();
        foreach (ScrollRect scrollRect in scrollRects)
        {
            // A normalized vertical position of 1 is the top of the scroll content.
            scrollRect.verticalNormalizedPosition = 1f;
        }
    }

    /// <summary>
    /// Rebuilds the item section with the given filter; no other section reacts to filtering.
    /// </summary>
    public void OnInventoryFilterPressed(InventoryFilterBhv filterBhv)
    {
        PopulateItems(filterBhv);
    }
}
