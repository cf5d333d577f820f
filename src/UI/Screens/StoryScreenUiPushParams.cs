/*
 * Bundles the values passed when a story screen is pushed: a story type, two tag lists, an art
 * sprite, a title localisation key and a tint colour. The constructor sets all of them, and only
 * the two tag list fields are readonly afterwards.
 */
using Assets.Code.Story;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.UI.Screens
{
  public class StoryScreenUiPushParams : UiScreenPushParams
  {
    public StoryType m_storyType;
    public readonly IReadOnlyList<string> m_AnyTags;
    public readonly IReadOnlyList<string> m_AllTags;
    public Sprite m_ArtAsset;
    public string m_TitleLocKey;
    public Color m_TintColour;

    public StoryScreenUiPushParams(StoryType storyType, IReadOnlyList<string> anyTags, IReadOnlyList<string> allTags, Sprite artAsset, string titleLoc, Color tintColour)
    {
      m_storyType = storyType;
      m_AnyTags = anyTags;
      m_AllTags = allTags;
      m_ArtAsset = artAsset;
      m_TitleLocKey = titleLoc;
      m_TintColour = tintColour;
    }
  }
}
