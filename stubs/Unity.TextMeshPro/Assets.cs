// Stand-in for Unity.TextMeshPro: font and sprite assets and settings; they hold what is set on them.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        [SerializeField] private List<TMP_FontAsset> m_FallbackFontAssetTable = new List<TMP_FontAsset>();
        public List<TMP_FontAsset> fallbackFontAssetTable { get => m_FallbackFontAssetTable; set => m_FallbackFontAssetTable = value; }
    }

    public class TMP_SpriteCharacter
    {
        public TMP_SpriteCharacter() { }
        public string name { get; set; }
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        [SerializeField] private List<TMP_SpriteCharacter> m_SpriteCharacterTable = new List<TMP_SpriteCharacter>();
        public List<TMP_SpriteCharacter> spriteCharacterTable { get => m_SpriteCharacterTable; internal set => m_SpriteCharacterTable = value; }
    }

    public class TMP_Settings : ScriptableObject
    {
        /// <summary>
        /// A settable static with a fixed default here; TextMesh Pro reads this path from its
        /// settings asset.
        /// </summary>
        public static string defaultFontAssetPath { get; set; } = "Fonts & Materials/";
    }
}
