/*
 * Debug input hook. Pressing U picks a random party member from the campaign roster and triggers a
 * health damage event on that actor, using the DEBUG source type.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Source;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Assets.Code.Debugging
{
    public class PopTextTestBhv : MonoBehaviour
    {
        private void Update()
        {
            if (Keyboard.current[Key.U].wasPressedThisFrame)
            {
                // Party guids are read again from the roster on every press, so changes to the
                // party apply at once.
                IReadOnlyList<uint> contenders = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);

                EventActorHealthDamage.Trigger(contenders[RandomContainer.Range(RandomIdentifier.POP_TEXT_TEST, 0, contenders.Count)], 0, 5f, false, false, null, SourceType.DEBUG, false);
            }
        }
    }
}
