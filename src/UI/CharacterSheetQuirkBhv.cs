/*
 * Shows one quirk entry on the character sheet: its name through the data context, a tooltip,
 * locked and new markers, and glow objects plus a timeline for RARE or EPIC rarity. Populate sets
 * the entry up from a quirk instance and an actor. It first switches the mask, sheen and font
 * material for fallback-font languages, and it remembers the instance so OnEnable can restart the
 * timeline when the entry reappears. PopulateDebug builds the same view from a bare definition
 * with no instance, with the markers hidden and the timeline not played. Hovering marks the
 * remembered quirk viewed and hides the new marker.
 */
using System.Collections.Generic;

using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Quirk;
using Assets.Code.UI.Events;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;

using TMPro;

using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{

public class CharacterSheetQuirkBhv : MonoBehaviour,
    IPointerEnterHandler
{
    /// <summary>
    /// Both keys are compared case-sensitively with a definition's m_Rarity and switch on the same
    /// glow objects.
    /// </summary>
    private const string RARE_RARITY_KEY = "RARE";
    private const string EPIC_RARITY_KEY = "EPIC";

    [SerializeField]
    private GameObject m_lockedIcon = null;
    [SerializeField]
    private GameObject m_notificationIcon = null;
    [SerializeField]
    private List<GameObject> m_rareGlowObjs = null;
    [SerializeField]
    private PlayableDirector m_director = null;

    [Header("CJK Component Fixes")]
    [SerializeField]
    private Mask m_textMask;
    [SerializeField]
    private GameObject m_sheenObject;
    [SerializeField]
    private TextMeshProUGUI m_textComponent;
    [SerializeField]
    private Material m_cjkMaterial;
    [SerializeField]
    private Material m_defaultMaterial;

    private QuirkInstance m_activeQuirk = null;

    /// <summary>
    /// Looked up with GetComponent on every access rather than cached.
    /// </summary>
    private DataContextBhv DataContext
    {
        get { return GetComponent<DataContextBhv>(); }
    }

    private QuirkTooltipBhv Tooltip
    {
        get { return GetComponent<QuirkTooltipBhv>(); }
    }

    private void Awake()
    {
    }

    public void PopulateDebug(QuirkDefinition quirkDef)
    {
        // All glow objects are reset first so a reused entry doesn't keep a previous quirk's glow.
        foreach(GameObject go in m_rareGlowObjs)
        {
            go.SetActive(false);
        }
        if(m_director != null)
        {
            // Rewinds and stops the timeline; unlike Populate, this path never plays it.
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director);
            m_director.Stop();
        }
        string nameString = QuirkDescription.GetNameString(quirkDef, gender: null);
        if(string.Compare(quirkDef.m_Rarity, RARE_RARITY_KEY) == 0)
        {
            foreach(GameObject go in m_rareGlowObjs)
            {
                go.SetActive(true);
            }
        }
        if(string.Compare(quirkDef.m_Rarity, EPIC_RARITY_KEY) == 0)
        {
            foreach(GameObject go in m_rareGlowObjs)
            {
                go.SetActive(true);
            }
        }
        if(m_lockedIcon != null)
        {
            m_lockedIcon.SetActive(false);
        }
        if(m_notificationIcon != null)
        {
            m_notificationIcon.SetActive(false);
        }
        DataContext.SetStringValue("quirk_name", nameString);
        // Filled only after the tooltip has started, here from the definition alone.
        Tooltip.AddPostStartCallback(() =>
        {
            Tooltip.Populate(quirkDef);
        });
    }

    private void OnEnable()
    {
        // Only a quirk set by Populate restarts the timeline, and rewinding, stopping and playing
        // makes it start from the beginning each time the entry is enabled.
        if(m_activeQuirk != null)
        {
            QuirkDefinition quirkDef = m_activeQuirk.Definition;
            if(string.Compare(quirkDef.m_Rarity, RARE_RARITY_KEY) == 0 ||
                string.Compare(quirkDef.m_Rarity, EPIC_RARITY_KEY) == 0)
            {
                if(m_director != null)
                {
                    PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director);
                    m_director.Stop();
                    m_director.Play();
                }
            }
        }
    }

    public void Populate(QuirkInstance quirkInst, ActorInstance actorInstance)
    {
        // Languages that rely on fallback fonts get the mask and sheen turned off and the
        // alternative font material; the sheen is touched only when a mask is assigned.
        bool fallBackfontLang = Singleton<Localization>.Instance.GetLanguage().IsFallbackReliant;
        if(m_textMask != null)
        {
            m_textMask.enabled = !fallBackfontLang;
            m_sheenObject.SetActive(!fallBackfontLang);
        }
        if(m_textComponent != null)
        {
            if(fallBackfontLang)
            {
                m_textComponent.fontMaterial = m_cjkMaterial;
            }
            else
            {
                m_textComponent.fontMaterial = m_defaultMaterial;
            }
        }

        QuirkDefinition quirkDef = quirkInst.Definition;
        foreach(GameObject go in m_rareGlowObjs)
        {
            go.SetActive(false);
        }
        // Remembered for OnEnable and OnPointerEnter.
        m_activeQuirk = quirkInst;
        if(m_director != null)
        {
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director);
            m_director.Stop();
        }
        string nameString = QuirkDescription.GetNameString(quirkDef, actorInstance);
        // RARE and EPIC take the same path: glow on and the timeline playing from the start, since
        // it was rewound and stopped just above.
        if(string.Compare(quirkDef.m_Rarity, RARE_RARITY_KEY) == 0)
        {
            foreach(GameObject go in m_rareGlowObjs)
            {
                go.SetActive(true);
            }
            if(m_director != null)
            {
                m_director.Play();
            }
        }
        if(string.Compare(quirkDef.m_Rarity, EPIC_RARITY_KEY) == 0)
        {
            foreach(GameObject go in m_rareGlowObjs)
            {
                go.SetActive(true);
            }
            if(m_director != null)
            {
                m_director.Play();
            }
        }
        if(m_lockedIcon != null)
        {
            // The locked and new markers follow the instance's current state; hovering hides the
            // new marker again.
            m_lockedIcon.SetActive(quirkInst.IsLocked());
        }
        if(m_notificationIcon != null)
        {
            m_notificationIcon.SetActive(quirkInst.IsNew());
        }
        DataContext.SetStringValue("quirk_name", nameString);
        Tooltip.AddPostStartCallback(() =>
        {
            // The tooltip also gets the actor's class data, captured together with the definition
            // until the tooltip has started.
            Tooltip.Populate(quirkDef, actorInstance.ActorDataClass);
        });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(m_activeQuirk != null)
        {
            // Calls View on the remembered quirk; after PopulateDebug there is none, so only the
            // marker is hidden.
            m_activeQuirk.View();
        }
        if(m_notificationIcon != null)
        {
            m_notificationIcon.SetActive(false);
        }
    }
}

}
