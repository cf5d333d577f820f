/*
 * Carries the arguments used when pushing the character sheet screen: the tab to open, the actor's
 * GUID and three flags. The constructor sets every field once, and all of them stay readonly
 * afterwards.
 */
using Assets.Code.UI.Screens;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
    public class CharacterSheetUiPushParams : UiScreenPushParams
    {
        public readonly CharacterSheetUiBhv.Tab m_tab;
        public readonly uint m_actorGuid;

        public readonly bool m_isEditable;
        public readonly bool m_autoselectTrinket;
        public readonly bool m_heroSelectFilterParty;

        public CharacterSheetUiPushParams(CharacterSheetUiBhv.Tab tab, uint actorGuid, bool isEditable, bool autoselectTrinket, bool heroSelectFilterParty)
        {
            m_tab = tab;
            m_actorGuid = actorGuid;
            m_isEditable = isEditable;
            m_autoselectTrinket = autoselectTrinket;
            m_heroSelectFilterParty = heroSelectFilterParty;
        }
    }
}
