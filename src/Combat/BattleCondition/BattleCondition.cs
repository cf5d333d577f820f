/*
 * Battle end conditions evaluated against either the teams or the turn order. TeamsBattleCondition
 * and ITurnOrderBattleCondition each hold the source their subclasses need and ignore the other
 * setter. Their parameterless IsConditionMet returns false until that source has been set. The
 * team conditions scan every team and actor, treating a null slot as absent and an actor without
 * ActorDataClass as still in the battle. A team whose summon controller queues are not empty
 * counts as still having actors.
 */
namespace Assets.Code.Combat.BattleCondition
{
    /// <summary>
    /// Met when at least one team has every one of its stress-enabled actors at maximum stress.
    /// </summary>
    public class MaxStressTeamBattleCondition : TeamsBattleCondition
    {
        public MaxStressTeamBattleCondition() : base(-1)
        {
        }

        public MaxStressTeamBattleCondition(int specificTeamIndex) : base(specificTeamIndex)
        {
        }

        public override bool IsConditionMet(int specificTeamIndex, BattleTeams battleTeams)
        {
            int numFull = 0;
            int numTeams = battleTeams.GetNumberOfTeams();
            for(int i=0;i<numTeams;++i)
            {
                Team team = battleTeams.GetTeam(i);
                int numCountTowardsFull = 0;
                int numFullOnTeam = 0;
                int numActors = team.GetNumberOfActors();
                for (int j=0;j<numActors;++j)
                {
                    Assets.Code.Actor.ActorInstance actorInstance = team.GetActorAtIndex(j);
                    if (actorInstance != null && actorInstance.GetIsStressEnabled())
                    {
                        ++numCountTowardsFull;
                        if (actorInstance.IsAtStressMax)
                        {
                            ++numFullOnTeam;
                        }
                    }
                }

                // A team with no stress-enabled actors never counts as full. Example: three
                // stress-enabled actors with two at maximum do not count, while three at maximum
                // do.
                if (numCountTowardsFull > 0 && numCountTowardsFull == numFullOnTeam)
                {
                    ++numFull;
                }
            }

            return numFull > 0;
        }
    }

    /// <summary>
    /// Met when no team has an actor still in the battle or anything queued for summoning, for
    /// example when every side is out at once.
    /// </summary>
    class NoTeamBattleCondition : TeamsBattleCondition
    {
        public NoTeamBattleCondition() : base(-1)
        {
        }

        public override bool IsConditionMet(int specificTeamIndex, BattleTeams battleTeams)
        {
            int numWithActors = 0;
            int numTeams = battleTeams.GetNumberOfTeams();
            for(int i=0;i<numTeams;++i)
            {
                Team team = battleTeams.GetTeam(i);
                int numAlive = 0;
                int numActors = team.GetNumberOfActors();
                for (int j=0; j<numActors;++j)
                {
                    Assets.Code.Actor.ActorInstance actorInstance = team.GetActorAtIndex(j);
                    if (actorInstance != null)
                    {
                        if (actorInstance.ActorDataClass != null)
                        {
                            // An actor counts as alive unless its class data has
                            // m_IsBattleComplete set.
                            if (!actorInstance.ActorDataClass.m_IsBattleComplete)
                            {
                                ++numAlive;
                            }
                        }
                        else
                        {
                            ++numAlive;
                        }
                    }
                }

                if (numAlive > 0 || !team.IsSummonControllerQueuesEmpty())
                {
                    ++numWithActors;
                }
            }

            return numWithActors == 0;
        }
    }

    /// <summary>
    /// Met when at most one team is still in the battle and the specific team is not one of the
    /// teams that are out.
    /// </summary>
    public class OnlyTeamBattleCondition : TeamsBattleCondition
    {
        public OnlyTeamBattleCondition() : base(-1)
        {
        }

        public OnlyTeamBattleCondition(int specificTeamIndex) : base(specificTeamIndex)
        {
        }

        public override bool IsConditionMet(int specificTeamIndex, BattleTeams battleTeams)
        {
            int numWithActors = 0;
            bool isOurTeamWin = true;
            int numTeams = battleTeams.GetNumberOfTeams();
            for (int i = 0; i < numTeams; ++i)
            {
                Team team = battleTeams.GetTeam(i);
                int numAlive = 0;
                int numActors = team.GetNumberOfActors();
                for (int j = 0; j < numActors; ++j)
                {
                    Assets.Code.Actor.ActorInstance actorInstance = team.GetActorAtIndex(j);
                    if (actorInstance != null)
                    {
                        if (actorInstance.ActorDataClass != null)
                        {
                            if (!actorInstance.ActorDataClass.m_IsBattleComplete)
                            {
                                ++numAlive;
                            }
                        }
                        else
                        {
                            ++numAlive;
                        }
                    }
                }

                // A team still in the battle skips the check below, so isOurTeamWin turns false
                // only when the specific team is out.
                if (numAlive > 0 || !team.IsSummonControllerQueuesEmpty())
                {
                    ++numWithActors;
                    continue;
                }
                if (specificTeamIndex == i)
                {
                    isOurTeamWin = false;
                }
            }

            // Example with two teams and specific index 0: if team 1 is out and team 0 is in, the
            // result is true; if team 0 is out, it is false. With index -1 no team matches, so the
            // result is true once one or no teams remain.
            return numWithActors <= 1 && isOurTeamWin;
        }
    }
    
    /// <summary>
    /// Met once the turn order's round reaches m_MinRound. Example with m_MinRound 3: rounds 1 and
    /// 2 give false, and round 3 and later give true.
    /// </summary>
    public class RoundBattleCondition : ITurnOrderBattleCondition
    {
        public readonly int m_MinRound;
        public RoundBattleCondition(int minRound)
        {
            m_MinRound = minRound;
        }

        public override bool IsConditionMet(BattleTurnOrder battleTeams)
        {
            return battleTeams.GetRound() >= m_MinRound;
        }
    }

    /// <summary>
    /// Base for conditions that need the teams. It stores the specific team index given at
    /// construction and the teams set through SetTeams, then hands both to the subclass.
    /// </summary>
    public abstract class TeamsBattleCondition : IBattleCondition
    {
        private int m_SpecificTeamIndex;
        private BattleTeams m_BattleTeams;

        public abstract bool IsConditionMet(int specificTeamIndex, BattleTeams battleTeams);

        public TeamsBattleCondition(int specificTeamIndex)
        {
            m_SpecificTeamIndex = specificTeamIndex;
        }

        public void SetTeams(BattleTeams battleTeams)
        {
            m_BattleTeams = battleTeams;
        }

        public void SetTurnOrder(BattleTurnOrder battleTurnOrder)
        {
        }

        public bool IsConditionMet()
        {
            bool isConditionMet = false;
            if (m_BattleTeams != null)
            {
                isConditionMet = IsConditionMet(m_SpecificTeamIndex, m_BattleTeams);
            }
            return isConditionMet;
        }
    }

    /// <summary>
    /// Base for conditions that need the turn order, which is set through SetTurnOrder. The
    /// parameterless IsConditionMet delegates to the subclass once the turn order is set.
    /// </summary>
    public abstract class ITurnOrderBattleCondition : IBattleCondition
    {
        private BattleTurnOrder m_BattleTurnOrder;

        public abstract bool IsConditionMet(BattleTurnOrder battleTeams);

        public void SetTurnOrder(BattleTurnOrder battleTurnOrder)
        {
            m_BattleTurnOrder = battleTurnOrder;
        }

        public void SetTeams(BattleTeams battleTeams)
        {
        }

        public bool IsConditionMet()
        {
            bool isConditionMet = false;
            if (m_BattleTurnOrder != null)
            {
                isConditionMet = IsConditionMet(m_BattleTurnOrder);
            }
            return isConditionMet;
        }
    }

}
