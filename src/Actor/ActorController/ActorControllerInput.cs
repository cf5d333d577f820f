/*
 * Drives an actor from player input: it never skips a turn, always reports input as valid, and
 * selects no skill (null) and no target (0) on its own.
 */
using Assets.Code.Combat;
using UnityEngine;

namespace Assets.Code.Actor.ActorController
{
    class ActorControllerInput : ActorControllerBase
    {
        public ActorControllerInput(BattleTeams battleTeams) : base(ActorControllerType.INPUT, battleTeams) { }

        protected override bool CalculateIsSkip()
        {
            return false;
        }

        public override bool GetIsInputValid()
        {
            return true;
        }

        protected override string SelectSkilIId()
        {
            return null;
        }

        protected override uint SelectTargetGuid()
        {
            return 0;
        }
    }
}
