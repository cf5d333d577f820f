/*
 * Reorders a team's actors so that locked actors keep their slots while the rest are placed by
 * target team position. It also writes positions and ranks back to the actors. The sort uses
 * temporary sort fields on each actor. First it gives every unlocked actor a sort index, then it
 * adjusts target offsets for locked slots and for other actors in a mover's path. It then sorts,
 * fills the free slots, and clears each sort index as the actor is placed. SetActorTeamPositions
 * can apply a resulting order, and ClearActorTargetTeamPositions resets every actor's target.
 */
using System.Collections.Generic;
using Assets.Code.Math;
using Assets.Code.Skill;
using Assets.Code.Utils;

namespace Assets.Code.Actor
{
    public static class ActorTeamPositionCalculation
    {
        public static List<ActorInstance> SortActorsByTargetTeamPositions(
            IReadOnlyList<ActorInstance> sourceActors)
        {
            // Actors with no team position set sort before those that have one. When two actors
            // share a sort target and both or neither carry an offset, the lower sort position
            // comes first. When only one of them moved, it goes after the other if it moved to a
            // higher index and before it if it moved lower. Example: A at sort 0 targeting 2,
            // compared with B targeting 2 with no offset, gives 2 - 0 = 2, so A sorts after B.
            int CompareTeamPositions(ActorInstance actorA, ActorInstance actorB)
            {
                int comparisonResult = 0;

                if (actorA.GetIsTeamPositionSet() &&
                    actorB.GetIsTeamPositionSet())
                {
                    if (actorA.SortTargetTeamPosition == actorB.SortTargetTeamPosition)
                    {
                        if (actorA.GetHasSortTargetTeamPositionOffset() == actorB.GetHasSortTargetTeamPositionOffset())
                        {
                            comparisonResult = actorA.SortTeamPosition - actorB.SortTeamPosition;
                        }
                        else if (actorA.GetHasSortTargetTeamPositionOffset())
                        {
                            comparisonResult = actorA.SortTargetTeamPosition - actorA.SortTeamPosition;
                        }
                        else if (actorB.GetHasSortTargetTeamPositionOffset())
                        {
                            comparisonResult = actorB.SortTeamPosition - actorB.SortTargetTeamPosition;
                        }
                    }
                    else
                    {
                        comparisonResult = actorA.SortTargetTeamPosition - actorB.SortTargetTeamPosition;
                    }
                }
                else
                {
                    if (actorA.GetIsTeamPositionSet())
                    {
                        comparisonResult = 1;
                    }
                    else if (actorB.GetIsTeamPositionSet())
                    {
                        comparisonResult = -1;
                    }
                }

                return comparisonResult;
            }

            List<ActorInstance> result = new List<ActorInstance>();
            // Set up result so it has an entry for every position (may be null)

            List<ActorInstance> tempActors = new List<ActorInstance>();
                        
            foreach (ActorInstance actor in sourceActors)
            {
                // Locked actors take their index in result directly. Each unlocked actor leaves a
                // null slot and gets a sort index equal to its order among the unlocked actors.
                // For example, [locked, free, free] gives the two free actors sort indices 0 and
                // 1.
                if (actor.GetIsLockedTeamPosition())
                {
                    result.Add(actor);
                }
                else
                {
                    actor.SetSortTeamPosition(tempActors.Count);
                    tempActors.Add(actor);
                    result.Add(null);
                }
            }

            // Calculate any adjustments needed (hasTargetTeamPositionOffset) due to locked team positions
            foreach (ActorInstance actor in tempActors)
            {
                if (actor.GetHasTargetTeamPositionOffset())
                {
                    // This step uses the actor's real team position and target, and counts the
                    // locked actors (non-null result entries) strictly between them. Each one
                    // passed lowers the offset when moving forward and raises it when moving back.
                    // Example: an actor at 1 targeting 4, with locked actors at 2 and 3, gets an
                    // offset of -2.
                    int minIndex = actor.TeamPosition;
                    int maxIndex = actor.TargetTeamPosition;

                    bool isForward = actor.TargetTeamPositionOffset > 0;
                    int offset = 0;

                    if (isForward)
                    {
                        // The loop also stops at the length of result, so a target past the end of
                        // the team only scans up to the last slot.
                        for (int i = minIndex + 1; i < maxIndex && i < result.Count; i++)
                        {
                            if (i < result.Count &&
                                result[i] != null)
                            {
                                offset--;
                            }
                        }
                    }
                    else
                    {
                        for (int i = minIndex - 1; i > maxIndex && i >= 0; i--)
                        {
                            if (i < result.Count &&
                                result[i] != null)
                            {
                                offset++;
                            }
                        }
                    }

                    if (offset != 0)
                    {
                        actor.SetSortTargetTeamPositionOffset(offset);
                    }
                }
            }

            // Check actors with a target team position
            for (int i = 0; i < tempActors.Count; i++)
            {
                ActorInstance actor = tempActors[i];

                if (actor.GetHasTargetTeamPositionOffset())
                {
                    // The range includes both ends, so another actor whose sort target equals
                    // either end is counted.
                    int minIndex = MathUtils.Min(actor.SortTeamPosition, actor.SortTargetTeamPosition);
                    int maxIndex = MathUtils.Max(actor.SortTeamPosition, actor.SortTargetTeamPosition);

                    // For all other team positions that are between this actors current and target position, and do not have a target team offset,
                    // increase or decrease this actors target team position again.
                    for (int j = 0; j < tempActors.Count; j++)
                    {
                        if (i != j)
                        {
                            ActorInstance otherActor = tempActors[j];

                            if (!otherActor.GetHasTargetTeamPositionOffset() &&
                                otherActor.SortTargetTeamPosition >= minIndex &&
                                otherActor.SortTargetTeamPosition <= maxIndex)
                            {
                                // Each counted actor has no offset of its own. When this actor
                                // moves to a higher index, their sort offset is decremented; when
                                // it moves lower, it is incremented. Either way they shift the
                                // opposite way to the mover.
                                if (actor.SortTargetTeamPosition > actor.SortTeamPosition)
                                {
                                    otherActor.DecrementSortTargetTeamPositionOffset();
                                }
                                else
                                {
                                    otherActor.IncrementSortTargetTeamPositionOffset();
                                }
                            }
                        }
                    }
                }
            }

            // Sort the actors and add them to the right index if not locked
            tempActors.Sort(CompareTeamPositions);

            foreach (ActorInstance actor in tempActors)
            {
                // The sorted actors fill the null slots from left to right, skipping locked
                // entries, and each actor's sort index is cleared as it is placed.
                actor.ClearSortTeamPosition();

                for (int i = 0; i < result.Count; i++)
                {
                    if (result[i] == null)
                    {
                        result[i] = actor;
                        break;
                    }
                }
            }

            return result;
        }

        public static void SetActorTeamPositions(
            IReadOnlyList<ActorInstance> actors,
            bool resetTargetTeamPositionOffsets,
            bool isMoveEffectsValid)
        {
            // Front ranks accumulate: each actor starts one past the previous actor's back rank.
            // If actor 0 reports back rank 1, actor 1 starts at rank 2.
            int rank = 0;
            for (int i = 0, count = actors.Count; i < count; ++i)
            {
                ActorInstance newInstance = actors[i];
                // The team position is the actor's index in the list. Stats are refreshed only
                // after the position and front rank are set.
                newInstance.SetTeamPosition(i, resetTargetTeamPositionOffsets, isMoveEffectsValid);
                newInstance.SetFrontRank(rank);
                newInstance.RefreshStats();
                rank = newInstance.GetBackRank() + 1;
            }
        }

        public static void ClearActorTargetTeamPositions(IReadOnlyList<ActorInstance> actors)
        {
            foreach (ActorInstance actor in actors)
            {
                actor.ClearTargetTeamPosition();
            }
        }
    }
}
