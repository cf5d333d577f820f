/*
 * Holds the authored data for one combat actor as a Unity ScriptableObject: prefab and portrait
 * references, FMOD sound and narration switches, skill lists, death, spawn and combat-end
 * timelines, and links to parent, subclass, conjoined and death-class actors. Other code reads
 * most fields directly. The methods add lookups on top of those fields: portrait selection by
 * enum, tagged timeline lookup with an optional default, a skill membership check and a walk up
 * the parent chain. OnEnable moves the obsolete large flag into the framing-size selection
 * whenever the object is enabled. ReleaseAssetReferences removes this actor's preload entry and
 * releases its story portrait loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.AI;
using Assets.Code.Resource;
using Assets.Code.Utils.Interfaces;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

namespace Assets.Code.Actor
{
    /// <summary>
    /// An order of -10 places this entry above items with the default order in the Create Asset
    /// menu.
    /// </summary>
    [CreateAssetMenu(menuName="TalbeVik/Resources/Actor", order=-10)]
    public class ResourceActor : ScriptableObject, IResourceActorArt, INamedResourceActor, IResourceActorAccessor,
        IResourceReleaseAssetRef
    {
        /// <summary>
        /// Pairs a timeline with a tag so that GetTimelineByTag can find it. It is serializable so
        /// that arrays of it can be edited on the asset, and its fields are exposed only through
        /// getters, so callers cannot change them through this class.
        /// </summary>
        [Serializable]
        public class TaggedTimelineData : ITagged
        {
            [SerializeField] private string m_tag;
            /// <summary>
            /// FormerlySerializedAs lets Unity load values saved under the old field name into this
            /// field, so assets saved before the rename keep their timeline.
            /// </summary>
            [SerializeField, FormerlySerializedAs("m_deathTimeline")] private TimelineAsset m_timeline;

            [SerializeField, Tooltip("Should we wait for other timelines to finish before playing the end timeline?")]
            private bool m_waitForOtherTimelines;

            public string tag
            {
                get { return this.m_tag; }
            }

            public TimelineAsset Timeline
            {
                get { return this.m_timeline; }
            }

            public bool WaitForOtherTimelines
            {
                get { return this.m_waitForOtherTimelines; }
            }
        }
        
        [Header("ART")]
        [SerializeField]
        private AssetReferenceGameObject m_PrefabReference;
        
        /// <summary>
        /// Values stored as m_Size load into this field. CameraFramingSize converts this selection
        /// to ActorArtSize, and OnEnable can overwrite it from m_isLarge.
        /// </summary>
        [SerializeField, Tooltip("Is this actor considered large or small for the purpose of camera framing?"), FormerlySerializedAs("m_Size")]
        public SelectionActorArtSize m_CameraFramingSize = new SelectionActorArtSize(ActorArtSize.Medium);
        public bool m_StartAnimationRandomOffset;

        [InspectorHelpBox("Mapped to Actor Data Class in CSV Data, Defines Visual Data.")]
        [Header("AUTOMATED ACTOR TESTING")]
        public bool m_IncludeInAutomatedTests = true; // opt out just for problematic situations

        /// <summary>
        /// Holds an Animator state name. DefaultAnimatorStateOverrideId hashes it, and an empty
        /// value means there is no override.
        /// </summary>
        [SerializeField]
        private string m_DefaultAnimatorStateOverride = string.Empty;

        public bool m_DisplayCombinedHp;

        /// <summary>
        /// Only OnEnable reads this field: it moves a true value into m_CameraFramingSize and then
        /// clears it. HideInInspector keeps the field out of the editor.
        /// </summary>
        [SerializeField, HideInInspector]
        [Obsolete("This has been replaced with m_Size")]
        private bool m_isLarge;

        [Header("Audio")]
        [SerializeField, Tooltip("Points to the base actor if this is an elite actor (i.e. fanatic_immolatist_b) or actor variant (i.e. flagellant story Death, body boss spectre) that needs to reference base actor SFX since this actor doesn't have their own SFX.")]
        public ResourceActor m_overrideSfxSubpathResourceActor;
        
        [SerializeField, Tooltip("Played when this actor's spawn timeline plays with actor_spawn_start signal (intended for Death boss because we can't rely on wave spawn trigger always happening).")]
        public FMODUnity.EventReference m_spawnTimelineSfxEventRef;
        [SerializeField, Tooltip("Played when this actor's death timeline plays with actor_death_start signal (intended for Death boss, also used with CRU1 crops and DUL1 victory. The lungs boss uses actor_death_start but not this event ref because it needs death chain logic).")]
        public FMODUnity.EventReference m_deathTimelineSfxEventRef;
        [SerializeField, Tooltip("Played when this actor's death timeline plays with actor_death_start signal. Replaces m_deathTimelineSfxEventRef (intended for CRU1 crop that dies last).")]
        public FMODUnity.EventReference m_deathTimelineLastAliveSfxEventRef;
        [SerializeField, Tooltip("Played when an actor changes to THIS actor resource (intended for corpses like MAA story tombstones, and vestal story window).")]
        public FMODUnity.EventReference m_classChangeSfxEventRef;
        [SerializeField, Tooltip("Same as m_classChangeSfxEventRef but for inline presentation (intended for arms boss phase 2->3). Note that the regular class change SFX is fine for most cases; this inline variant is more of an override.")]
        public FMODUnity.EventReference m_classChangeInlineSfxEventRef;
        [SerializeField, Tooltip("Overrides the default actor switch position SFX (used with jester story notes).")]
        public FMODUnity.EventReference m_switchPositionOverrideSfxEventRef;
        [SerializeField, Tooltip("Whether this actor's default wave spawn (or wave spawn override) SFX is disabled (used with Death boss to keep from conflicting with timeline audio because the wave spawn code doesn't happen in all cases, like with flagellant hero story).")]
        public bool m_disableWaveSpawnSfx;
        [SerializeField, Tooltip("Whether this actor's vo_death should play on their death (used with duelist mentor spectre in body boss fight so we don't play the long outro SFX.")]
        public bool m_disableVoDeathSfx;
        
        [SerializeField, Tooltip("Overrides the default wave spawn SFX (used with eye boss spawn. Not used with Death boss since it'd conflict with the timeline audio).")]
        public FMODUnity.EventReference m_waveSpawnOverrideSfxEventRef;
        [SerializeField, Tooltip("Whether to ignore stopping this actor's skill antic SFX because another antic or use SFX started (used with leviathan boss and hand since the water/splashing sounds are very drawn out. The animation controller m_stopAtExit values for foley_recovery, etc. are separate and should be modified accordingly).")]
        public bool m_ignoreAnticSfxStop;
        [SerializeField, Tooltip("Whether the spawning of this actor through their spawn timeline will play final biome combat music (intended for Death boss).")]
        public bool m_playFinalBiomeCombatMusicOnSpawn;
        [SerializeField, Tooltip("Should this actor be treated like a hero for their actor path generation (used with body boss Flagellant spectre)? Meant for enemies that are a copy of a hero.")]
        public bool m_alwaysUseHeroSfxPath;
        
        [Header("Narration")]
        [Tooltip("If set, attempts to play boss appear narration at combat intro or wave spawn with this tag.")]
        public string m_bossAppearNarrationTag;
        [SerializeField, Tooltip("Whether narration for this actor should NOT play on their death, even if valid otherwise (used with actors that are part of a greater whole, like leviathan hand and lungs boss lungs). Chose not to use avoid tags with this since it affected too many narration types/entries.")]
        public bool m_disableDeathNarration;
        [SerializeField, Tooltip("Whether narration for this actor should NOT play on wave spawn (used with Death boss because we want CombatPresentationState.Intro to handle it at the end of the spawn animation instead).")]
        public bool m_disableWaveSpawnNarration;
        [SerializeField, Tooltip("Whether narration for this actor should NOT play on post-combat-intro (used with Collector boss since they might spawn in right at combat start which doubles up with their spawn end timeline signal).")]
        public bool m_disablePostCombatIntroNarration;
        [SerializeField, Tooltip("Whether Academic View narration for this actor should NOT play (intended for body boss since it is too powerful to treat like a regular enemy).")]
        public bool m_disableAcademicViewNarration;
        
        [SerializeField, Tooltip("Whether this actor has monster kill narration that overrides regular monster kill narration. It passes the actor's data ID as the narration tag.")]
        public bool m_hasUniqueMonsterDeathNarration;
        [SerializeField, Tooltip("The hero ResourceActor that needs to be alive for this unique monster kill narration to play (used with flagellant since thematically he needs to survive Death).")]
        public ResourceActor m_uniqueMonsterDeathRequiredLivingHero;

        [InspectorButton("Update", "UpdateSubclasses")]
        public ResourceActor[] m_SubClasses = new ResourceActor[0];

        /// <summary>
        /// GetTopMostParent walks this link, and a null value marks the root of the chain.
        /// </summary>
        [Header("SUBCLASSES")]
        public ResourceActor m_ParentClass;

        /// <summary>
        /// Both former names are listed, so assets saved under either name load into this list.
        /// </summary>
        [Header("SKILLS")]
        [FormerlySerializedAs("m_Skills"), FormerlySerializedAs("m_CombatSkills")]
        public List<ResourceSkillBase> m_StartingCombatSkills = new List<ResourceSkillBase>();
        public List<ResourceSkillBase> m_AdditionalCombatSkills = new List<ResourceSkillBase>();
        [FormerlySerializedAs("m_TestSkills")]
        public List<ResourceSkillBase> m_TestCombatSkills = new List<ResourceSkillBase>();
        
        public List<ResourceZoomInSkill> m_ActOutSkills = new List<ResourceZoomInSkill>();
        public ResourceZoomInSkill m_RiposteSkill;
        public Sprite m_SkillIconBG;
        
        /// <summary>
        /// Exposed only through AddConjoinedToZoomIn, and true on newly created assets.
        /// </summary>
        [SerializeField, Tooltip("Does this get added to this character's Zoom In?")]
        private bool m_AddConjoinedToZoomIn = true;

        [Header("Other Actors")]
        [SerializeField, Tooltip("Is this Actor a Proxy? Meaning it will send it's animation events to another actor")]
        private bool m_IsProxy;

        /// <summary>
        /// Read through ProxyAnimationPrefix, which substitutes the asset name when this is empty.
        /// </summary>
        [SerializeField, Tooltip("Animation parameters from this actor will be prefixed with this instead of the full actor name")]
        private string m_ProxyAnimatorPrefix;

        /// <summary>
        /// Starts as the shared empty array, so ConjoinedActors can be iterated without a null
        /// check on a new asset.
        /// </summary>
        [Tooltip("Actors that need to share data")]
        public ResourceActor[] m_ConjoinedActors = Array.Empty<ResourceActor>();

        
        [Header("DEATH")]
        [SerializeField]
        public ResourceActor m_DeathClassResource;

        [SerializeField]
        private TimelineAsset m_DeathTimeline;

        /// <summary>
        /// GetDeathTimelineByTag searches this array before it falls back to m_DeathTimeline. It
        /// defaults to empty, so a lookup on an asset with no entries finds nothing instead of
        /// failing.
        /// </summary>
        [SerializeField]
        private TaggedTimelineData[] m_AdditionalDeathTimelines = Array.Empty<TaggedTimelineData>();

        [SerializeField]
        public bool m_IsDeathBlowValid;

        [SerializeField, Tooltip("This needs to be in sync with the design data which can be dynamic")]
        public bool m_IsDeathsDoorPossible;

        /// <summary>
        /// GetCombatEndTimelineByTag searches this array, and GetCombatEndTimelineTags exposes it
        /// as tags.
        /// </summary>
        [SerializeField]
        private TaggedTimelineData[] m_CombatEndTimelines = Array.Empty<TaggedTimelineData>();

        [SerializeField, Tooltip("Does this actor Zoom In when they die in line?")]
        public bool m_SupportsInLineDeathZoomIn;
        
        [Header("AI")]
        public AiGraph m_AiGraph;

        [Header("PORTRAITS")]
        public Sprite m_PortraitIcon;
        public Sprite m_CombatBarPortrait;
        public Sprite m_CharSheetPortrait;
        public Sprite m_StoryPortrait;
        public Sprite m_BWPortrait;
        public Sprite m_ColorPortrait;

        public Sprite m_ClassAltarPortrait;
        public Sprite m_ClassAltarPortraitBW;

        public Sprite m_NormalIcon;

        // used as a large portrait in journal editor dialogue
        [SerializeField]
        private AssetReferenceSprite m_StoryPortraitReferenceSprite;

        // this is for when a portrait has a glow on it that might lag behind the portrait during an animated switch
        [SerializeField]
        private AssetReferenceSprite m_StoryPortraitGlowReferenceSprite;

        // this is for when a portrait is marked as an option in a stat check
        [SerializeField]
        private AssetReferenceSprite m_StoryPortraitHighlightReferenceSprite;

        [Header("Hero Stories")]
        public AssetReferenceSprite m_HeroStoryPortrait;

        [Header("Combat")]
        public Material m_CombatEnemyFontMaterialOverride;
        
        [SerializeField]
        private bool m_DoesPlaySpawnOnCombatStart;
        /// <summary>
        /// Keeps data that was saved under the name m_SpawnTimeline.
        /// </summary>
        [FormerlySerializedAs("m_SpawnTimeline")]
        public TimelineAsset m_SpawnOnCreateTimeline;
        public TimelineAsset m_SpawnOnClassChangeTimeline;
        
        public GameObject m_CombatEnemyNameVfxSpawn;
        public GameObject m_TokenViewEnemyNameVfxSpawn;

        public AssetReferenceGameObject PrefabReference
        {
            get { return m_PrefabReference; }
        }

        public AssetReferenceSprite StoryPortraitSpriteReference
        {
            get { return m_StoryPortraitReferenceSprite; }
        }

        public AssetReferenceSprite StoryPortraitGlowSpriteReference
        {
            get { return m_StoryPortraitGlowReferenceSprite; }
        }

        public AssetReferenceSprite StoryPortraitHighlightSpriteReference
        {
            get { return m_StoryPortraitHighlightReferenceSprite; }
        }

        /// <summary>
        /// Returns this asset's own name. Skins and weapon kits return their base actor's name
        /// here, so an actor asset named X and a skin of it both report X.
        /// </summary>
        public string DataClassId
        {
            get { return this.name; }
        }

        /// <summary>
        /// This explicit implementation makes the interface's name member resolve to the Unity
        /// object name.
        /// </summary>
        string INamedResourceActor.name
        {
            get { return this.name; }
        }

        /// <summary>
        /// This is a constant for every plain actor. Weapon kits return the same constant, while
        /// skins return their own asset name instead.
        /// </summary>
        public string TimelineMutingSuffix
        {
            get { return "default"; }
        }

        /// <summary>
        /// Returns null when no state name is set. Otherwise it returns Animator.StringToHash of
        /// that name, which is the same int the Animator uses for that state, so it can be compared
        /// with runtime state hashes.
        /// </summary>
        public int? DefaultAnimatorStateOverrideId
        {
            get
            {
                if (string.IsNullOrEmpty(this.m_DefaultAnimatorStateOverride))
                {
                    return null;
                }
                else
                {
                    return Animator.StringToHash(this.m_DefaultAnimatorStateOverride);
                }
            }
        }

        /// <summary>
        /// A plain actor is its own base. Cosmetics resolve DataClassId and
        /// DefaultAnimatorStateOverrideId through their own BaseResourceActor instead.
        /// </summary>
        public ResourceActor BaseResourceActor
        {
            get { return this; }
        }

        /// <summary>
        /// Converts the serialized selection through the explicit cast of SelectionActorArtSize on
        /// every read.
        /// </summary>
        public ActorArtSize CameraFramingSize
        {
            get
            {
                return (ActorArtSize)m_CameraFramingSize;
            }
        }

        public bool DoesPlaySpawnOnCombatStart
        {
            get { return m_DoesPlaySpawnOnCombatStart; }
        }

        /// <summary>
        /// A true obsolete flag sets the selection to Large and then clears the flag, so later
        /// enables of the same loaded object do not apply it again.
        /// </summary>
        private void OnEnable()
        {
            if (m_isLarge)
            {
                m_CameraFramingSize.SetSelection(ActorArtSize.Large);
                m_isLarge = false;
            }
        }

        private void OnDisable() { }

        private void Reset() { }

        public enum PortraitIconType
        {
            Portrait,
            CombatBar,
            CharSheet,
            BlackAndWhite,
        }

        public enum AttitudeIconType
        {
            Normal
        }

        /// <summary>
        /// Only Normal has an icon. Any other value, such as an int cast to the enum, returns null.
        /// </summary>
        public Sprite GetAttitudeIcon(AttitudeIconType attitude)
        {
            switch (attitude)
            {
                case AttitudeIconType.Normal:
                    return m_NormalIcon;

                default:
                    return null;
            }
        }

        public ResourceActor[] ConjoinedActors
        {
            get { return this.m_ConjoinedActors; }
        }

        public bool IsProxy
        {
            get { return this.m_IsProxy; }
        }

        public bool AddConjoinedToZoomIn
        {
            get { return this.m_AddConjoinedToZoomIn; }
        }

        /// <summary>
        /// Falls back to the asset name when no prefix is set. For example, an empty prefix on an
        /// asset named A gives A.
        /// </summary>
        public string ProxyAnimationPrefix
        {
            get
            {
                if (!string.IsNullOrEmpty(this.m_ProxyAnimatorPrefix))
                {
                    return this.m_ProxyAnimatorPrefix;
                }

                return this.name;
            }
        }

        /// <summary>
        /// Maps four of the portrait sprites. The story, color, class altar and normal sprites have
        /// no value here and cannot be reached through this method. Values outside the enum return
        /// null.
        /// </summary>
        public Sprite GetPortraitIconByType(PortraitIconType portraitIconType)
        {
            switch (portraitIconType)
            {
                case PortraitIconType.Portrait: return m_PortraitIcon;
                case PortraitIconType.CharSheet: return m_CharSheetPortrait;
                case PortraitIconType.CombatBar: return m_CombatBarPortrait;
                case PortraitIconType.BlackAndWhite: return m_BWPortrait;

                default: return null;
            }
        }

        public TimelineAsset GetDefaultDeathTimeline()
        {
            return this.m_DeathTimeline;
        }

        /// <summary>
        /// Searches the tagged list first with a case-insensitive match, so the tag "fire" finds an
        /// entry tagged "Fire". With no match, it returns m_DeathTimeline only when
        /// allowReturnDefault is true, and null otherwise. A matching entry that has no timeline
        /// assigned still wins and yields null rather than the default.
        /// </summary>
        public TimelineAsset GetDeathTimelineByTag(string tag, bool allowReturnDefault)
        {
            var deathTimelineData = GetTimelineByTag(this.m_AdditionalDeathTimelines, tag);
            if (deathTimelineData != null)
            {
                return deathTimelineData.Timeline;
            }

            if (allowReturnDefault)
            {
                return this.m_DeathTimeline;
            }

            return null;
        }

        /// <summary>
        /// Returns the whole entry so callers also get WaitForOtherTimelines. Returns null when no
        /// tag matches.
        /// </summary>
        public TaggedTimelineData GetCombatEndTimelineByTag(string tag)
        {
            return GetTimelineByTag(this.m_CombatEndTimelines, tag);
        }

        /// <summary>
        /// Recurses through m_ParentClass until it reaches an actor with no parent. For example, C
        /// with parent B with parent A returns A, and an actor with no parent returns itself. The
        /// parent links must not form a loop, because each step recurses.
        /// </summary>
        public ResourceActor GetTopMostParent()
        {
            ResourceActor topMostParent = null;
            if (this.m_ParentClass != null)
            {
                topMostParent = this.m_ParentClass.GetTopMostParent();
            }
            else
            {
                topMostParent = this;
            }
            return topMostParent;
        }

        /// <summary>
        /// First removes this actor's preload entry through the object-creation singleton, then
        /// releases the three story portrait sprite references through
        /// AddressableUtils.SafeRelease.
        /// </summary>
        public void ReleaseAssetReferences()
        {
            SingletonMonoBehaviour<ActorCreateGameObjectBhv>.Instance.RemovePreloadForActor(this);
            AddressableUtils.SafeRelease(m_StoryPortraitReferenceSprite);
            AddressableUtils.SafeRelease(m_StoryPortraitGlowReferenceSprite);
            AddressableUtils.SafeRelease(m_StoryPortraitHighlightReferenceSprite);
        }

        /// <summary>
        /// Compares by Unity object equality against the starting, act-out, additional and test
        /// lists in that order, then the riposte slot, and returns on the first hit. A null
        /// argument returns true when m_RiposteSkill is unassigned or when any list holds a null
        /// entry, because two nulls compare equal.
        /// </summary>
        public bool IsSkillRegistered(ResourceSkillBase resourceSkill)
        {
            foreach (var skill in this.m_StartingCombatSkills)
            {
                if (resourceSkill == skill)
                {
                    return true;
                }
            }

            foreach (var skill in this.m_ActOutSkills)
            {
                if (resourceSkill == skill)
                {
                    return true;
                }
            }

            foreach (var skill in this.m_AdditionalCombatSkills)
            {
                if (resourceSkill == skill)
                {
                    return true;
                }
            }

            foreach (var skill in this.m_TestCombatSkills)
            {
                if (resourceSkill == skill)
                {
                    return true;
                }
            }

            if (this.m_RiposteSkill == resourceSkill)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the serialized array itself, typed as a read-only list of ITagged. Arrays
        /// implement IReadOnlyList and reference arrays are covariant, so no copy is made.
        /// </summary>
        public IReadOnlyList<ITagged> GetCombatEndTimelineTags()
        {
            return this.m_CombatEndTimelines;
        }

        /// <summary>
        /// Scans the array in order using an ordinal, case-insensitive comparison. If tags repeat,
        /// the first matching entry wins. A null result means no entry matched.
        /// </summary>
        private TaggedTimelineData GetTimelineByTag(TaggedTimelineData[] taggedTimelineData, string tag)
        {
            foreach (var deathTimeline in taggedTimelineData)
            {
                if (string.Compare(deathTimeline.tag, tag, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return deathTimeline;
                }
            }

            return null;
        }
    }
}
