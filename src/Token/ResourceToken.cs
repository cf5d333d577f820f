/*
 * ScriptableObject asset holding a token's presentation data: icon and variant sprites, source
 * highlight and spawn flags, material property overrides with their priority, VFX spawn data, a
 * pop text prefab, and audio events for being added, consumed and lost. Through
 * IPopTextPrefabSource it exposes the pop text prefab for reading and replacing.
 */
using Assets.Code.CommonLogic;
using Assets.Code.Gfx;
using Assets.Code.Rendering;
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Token
{
    [CreateAssetMenu( fileName = "Token", menuName = "TalbeVik/Resources/Token" )]
    public class ResourceToken : ScriptableObject, IPopTextPrefabSource
    {
        [Header( "UI" )]
        public Sprite               m_TokenSprite;
        public bool                 m_HighlightSourceActor;
        public bool                 m_SpawnMatchingTokenOnSource;

        [Tooltip("How should these be sorted with other overrides? Higher will have more priority.")]
        public uint                 m_AppliedPropertyOverridePriority = 10;


        [Header( "PopText" )]
        public GameObject           m_ApplyPopTextPrefab;

        [Header( "VFX" )]
        [Tooltip("If the character has multiple tokens, which one is priority? High values is higher priority.")]
        public int                  m_TokenPriority;

        [Tooltip("Which material property setting should be applied when a character has a token?")]
        public MaterialPropertySettings m_AppliedMaterialPropertySettings;
        public List<Sprite>         m_variantSprites = new List<Sprite>();
        /// <summary>
        /// Defaults to an empty array rather than null when the asset lists no VFX.
        /// </summary>
        public SpawnVfxData[]       m_SpawnVfxData = new SpawnVfxData[ 0 ];

        [Header( "Audio" )]
        [Tooltip( "When the token is added to the hero (play either in the token icon tray or actor's pop text, whichever is relevant)." )]
        public EventReference       m_AddedAudioEventRef;

        [Tooltip( "When the token is consumed (daze, etc.)." )]
        public EventReference       m_ConsumedAudioEventRef;

        [Tooltip( "When the token plays its lost animation." )]
        public EventReference       m_LostAudioEventRef;

        public GameObject PopTextPrefab
        {
            get
            {
                return m_ApplyPopTextPrefab;
            }
            set
            {
                m_ApplyPopTextPrefab = value;
            }
        }

        /// <summary>
        /// True only when a pop text prefab is assigned; per the added-audio tooltip, this is what
        /// decides whether that sound belongs to the pop text or to the token icon tray.
        /// </summary>
        public bool IsAudioOnPopText
        {
            get
            {
                return m_ApplyPopTextPrefab != null;

            }
        }
    }
}
