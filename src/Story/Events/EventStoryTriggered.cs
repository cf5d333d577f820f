/*
 * An event holding what is needed to present a triggered story: its type, two tag lists, a
 * background scene name, a battle configuration table id, a sprite, a title localization key, a
 * StoryStateMachine result delegate and a tint colour. The constructor is private, so Trigger is
 * the only way to build one, and it passes the event straight to EventManager. Lists and the
 * delegate are stored by reference.
 */
using System.Collections.Generic;
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Story.Events
{
    public class EventStoryTriggered : EventBase
    {
        public readonly StoryType m_StoryType;
        public readonly IReadOnlyList<string> m_DrawTags;
        public readonly IReadOnlyList<string> m_AnyTags;
        public readonly string m_BackgroundScene;
        public readonly string m_BattleConfigurationTableId;
        public readonly Sprite m_ArtAsset;
        public readonly string m_TitleLocKey;
        /// <summary>
        /// Stored as given, so listeners receive the same delegate instance the caller passed in.
        /// </summary>
        public readonly StoryStateMachine.ShowResultDelegate m_ShowResultDelegate;
        public readonly Color m_TintColor;

        EventStoryTriggered(StoryType storyType, IReadOnlyList<string> drawTags, IReadOnlyList<string> anyTags, 
                            string backgroundScene, string battleConfigurationTableId, Sprite texture, string titleLoc, 
                            StoryStateMachine.ShowResultDelegate showResultDelegate, Color tintColor) : base()
        {
            m_StoryType = storyType;
            m_DrawTags = drawTags;
            m_AnyTags = anyTags;
            m_BackgroundScene = backgroundScene;
            m_BattleConfigurationTableId = battleConfigurationTableId;
            // The parameter is named texture but holds a Sprite, and it is stored as the art
            // asset.
            m_ArtAsset = texture;
            m_TitleLocKey = titleLoc;
            m_ShowResultDelegate = showResultDelegate;
            m_TintColor = tintColor;
        }
        
        public static void Trigger(StoryType storyType, IReadOnlyList<string> drawTags, IReadOnlyList<string> anyTags, 
                                   string backgroundScene, string battleConfigurationTableId, Sprite texture, string titleLoc, 
                                   StoryStateMachine.ShowResultDelegate showResultDelegate, Color tintColor)
        {
            EventManager.TriggerEvent(new EventStoryTriggered(storyType, drawTags, anyTags, backgroundScene, battleConfigurationTableId, texture, titleLoc, showResultDelegate, tintColor));
        }
    }
}
