/*
 * Carries a list of loot table ids into a pushed screen; the list reference is stored as given.
 */
using System.Collections.Generic;
using Assets.Code.Campaign;
using Assets.Code.CommonLogic;

namespace Assets.Code.UI.Screens
{
    public class HospitalUiPushParams : UiScreenPushParams
    {
        public readonly List<string> m_lootTables;

        public HospitalUiPushParams(List<string> lootTables)
        {
            m_lootTables = lootTables;
        }
    }
}
