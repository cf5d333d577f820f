/*
 * Scene singleton that finds the TeamLayout components under its hierarchy, including inactive
 * ones, and answers team and spacing lookups from them. When the combat game mode finishes
 * exiting, it cleans up every layout.
 */
using Assets.Code.Combat.Presentation;
using Assets.Code.Game;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Combat
{
    public class ArenaBhv : SingletonMonoBehaviour<ArenaBhv>, IGameModeExitComplete
    {
        private CombatPresentationBhv m_CombatPresentationBhv;

        private TeamLayout[] m_TeamLayouts;

        [ContextMenu("[DEBUG] Initialize")]
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            m_TeamLayouts = GetComponentsInChildren<TeamLayout>(true);
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.COMBAT)
            {
                EndCombat();
            }
        }

        private void EndCombat()
        {
            foreach (TeamLayout teamLayout in TeamLayouts)
            {
                teamLayout.CleanUp();
            }
        }

        public CombatPresentationBhv CombatPresentation
        {
            get
            {
                if (m_CombatPresentationBhv == null)
                {
                    // Looked up once and cached, and searched for again only while the cached
                    // value is null.
                    m_CombatPresentationBhv = GetComponentInChildren<CombatPresentationBhv>();
                }
                return m_CombatPresentationBhv;
            }
        }

        public int GetNumberOfTeams()
        {
            // Counts distinct team indexes, so layouts with indexes 0, 0 and 1 give 2 teams.
            SortedSet<int> teamIndexes = new SortedSet<int>();
            foreach (var teamLayout in TeamLayouts)
            {
                teamIndexes.Add(teamLayout.TeamIndex);
            }

            return teamIndexes.Count;
        }

        private TeamLayout[] TeamLayouts
        {
            get
            {
                // Re-scans the children when the cache is missing or empty, so layouts are found
                // even before Initialize has run.
                if(m_TeamLayouts == null || m_TeamLayouts.Length == 0)
                {
                    m_TeamLayouts = GetComponentsInChildren<TeamLayout>(true);
                }
                return m_TeamLayouts;
            }
        }

        public TeamLayout GetTeamLayout(int teamIndex)
        {
            // Reads m_TeamLayouts directly rather than through TeamLayouts, so it depends on the
            // cache already being filled. It returns the first layout with a matching index, or
            // null if there is none.
            int numTeamLayouts = m_TeamLayouts.Length;
            for(int i = 0; i < numTeamLayouts; ++i)
            {
                if(m_TeamLayouts[i].TeamIndex == teamIndex)
                {
                    return m_TeamLayouts[i];
                }
            }

            return null;
        }

        public ActorSpacingElement GetActorSpacing(CombatActorBhv actor, TeamLayout.PositionType positionType)
        {
            // Expects a layout to exist for the actor's team index.
            return GetTeamLayout(actor.ActorTeamIndex).GetElement(actor, positionType);
        }
    }
}
