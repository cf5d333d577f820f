/*
 * Holds one queued pop-text entry: the actor or transform it belongs to, its display type, and
 * optional number, string and sprite payloads. Equals matches entries of the same kind. Combine
 * sums their numbers. CanSpawn allows display only when an optional delegate agrees and the actor,
 * if any, is not hidden.
 */
using System;
using Assets.Code.Actor.Queries;
using Assets.Code.Audio.Sfx;
using UnityEngine;

namespace Assets.Code.UI
{
    public class PopTextQueueElement
    {
        public uint ActorGuid { get; }
        public EffectDisplayType EffectDisplayType { get; }
        public Vector3 TargetPosition { get; set; } = Vector3.zero;

        public string Id { get; set; }
        public string LocId { get; set; }
        public float? NumberData { get; set; }
        public string StringData { get; set; }
        public Sprite SpriteData { get; set; }
        public PopTextSfxAttempt SfxAttempt { get; set; }

        public Transform TargetTransform { get; set; }
        public bool Combinable { get; set; }
        public Func<bool> CanSpawnDelegate { get; set; }

        public PopTextQueueElement(
            uint actorGuid,
            EffectDisplayType effectDisplayType,
            bool combinable = true)
        {
            // Empty strings rather than null keep Equals consistent between elements that never
            // set LocId or StringData.
            ActorGuid = actorGuid;
            EffectDisplayType = effectDisplayType;
            Combinable = combinable;
            LocId = string.Empty;
            StringData = string.Empty;
            CanSpawnDelegate = null;
        }

        public PopTextQueueElement(
            Transform position,
            EffectDisplayType effectDisplayType,
            bool combinable = true)
        {
            // ActorGuid stays 0 on this path, so CanSpawn skips the actor visibility check for
            // transform-anchored elements.
            TargetTransform = position;
            EffectDisplayType = effectDisplayType;
            Combinable = combinable;
            LocId = string.Empty;
            StringData = string.Empty;
            CanSpawnDelegate = null;
        }

        public virtual void Combine(PopTextQueueElement other)
        {
            // A null amount counts as 0 on either side: 5 combined with null gives 5, null with 3
            // gives 3, and null with null gives 0.
            if (NumberData != null)
            {
                NumberData = NumberData + (other.NumberData ?? 0);
            }
            else
            {
                NumberData = other.NumberData ?? 0;
            }
        }

        /// <summary>
        /// Matches on display type, actor, LocId, StringData and Id. NumberData, sprites and
        /// targets are ignored, so elements that differ only in amount still match.
        /// </summary>
        public bool Equals(PopTextQueueElement other)
        {
            var typeCheck = other.EffectDisplayType.EnumValue == EffectDisplayType.EnumValue;
            var actorCheck = other.ActorGuid == ActorGuid;
            var locIdCheck = other.LocId == LocId;
            var stringDataCheck = other.StringData == StringData;
            var idCheck = other.Id == Id;
            return typeCheck &&
                   actorCheck &&
                   locIdCheck &&
                   stringDataCheck &&
                   idCheck;
        }

        public bool CanSpawn()
        {
            var check = true;
            if (CanSpawnDelegate != null)
            {
                check &= CanSpawnDelegate();
            }

            // An ActorGuid of 0 means no actor. Otherwise spawning is refused while the actor's
            // transform query reports HIDDEN.
            if (ActorGuid != 0)
            {
                var transformQueryResult = QueryActorTransform.Trigger(ActorGuid);
                var transformValid =
                    transformQueryResult.Result != QueryActorTransform.ResultType.HIDDEN;
                check &= transformValid;
            }

            return check;
        }
    }
}
