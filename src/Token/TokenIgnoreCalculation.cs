/*
 * Decides which token-ignore rules apply to a performer and a target for one skill use, and
 * records them on each actor's token container. It also defines the ignore rule loaded from CSV.
 * AddIgnoredFromSkill applies the skill's own rules, then the persistent rules carried by either
 * actor's containers. The multi-hit variant applies only the skill's shared rules. Each rule's
 * all- and any-conditions are checked against one ConditionCalculation.Input built from performer,
 * target and skill. Met rules are added, and unmet rules are either removed or left in place,
 * depending on the caller.
 */
using Assets.Code.Condition;
using System.Collections.Generic;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Actor;

namespace Assets.Code.Token
{
    public static class TokenIgnoreCalculation
    {
        public static void AddIgnoredFromSkill(ActorInstance performerActor, ActorInstance targetActor, ActorDataSkill skill)
        {
            ConditionCalculation.Input conditionCalculationInput = new ConditionCalculation.Input(performerActor, targetActor, skill);
            if (skill != null)
            {
                AddDefinitionIgnored(performerActor, targetActor, conditionCalculationInput, skill.TokenIgnores, false);
            }
            AddPersistentIgnored(performerActor, targetActor, conditionCalculationInput);
        }

        public static void AddMultiHitSharedIgnoredFromSkill(ActorInstance performerActor, ActorInstance targetActor, ActorDataSkill skill)
        {
            ConditionCalculation.Input conditionCalculationInput = new ConditionCalculation.Input(performerActor, targetActor, skill);
            if (skill != null)
            {
                AddDefinitionIgnored(performerActor, targetActor, conditionCalculationInput, skill.MultiHitSharedTokenIgnores, true);
            }
        }

        static void AddDefinitionIgnored
        (
            ActorInstance performerActor,
            ActorInstance targetActor,
            ConditionCalculation.Input conditionCalculationInput,
            IReadOnlyList<TokenIgnoreDefinition> definitionTokenIgnores,
            bool definitionIsMultiHitSharedIgnored
         )
        {
            // Shared multi-hit rules go to the performer only and are kept when unmet. Ordinary
            // skill rules go to both actors and are removed when unmet.
            bool addToPerformer = definitionIsMultiHitSharedIgnored ? true : true;
            bool addToTarget = definitionIsMultiHitSharedIgnored ? false : true;
            bool removeIfConditionNotMet = !definitionIsMultiHitSharedIgnored;
            foreach (TokenIgnoreDefinition tokenIgnore in definitionTokenIgnores)
            {
                AddIgnored(performerActor, addToPerformer, targetActor, addToTarget, conditionCalculationInput, removeIfConditionNotMet, tokenIgnore);
            }
        }
        /// <summary>
        /// Persistent rules are gathered twice: first from the performer's containers as source,
        /// then from the target's.
        /// </summary>
        static void AddPersistentIgnored(ActorInstance performerActor, ActorInstance targetActor, ConditionCalculation.Input conditionCalculationInput)
        {
            AddPersistentIgnored(performerActor, targetActor, true, conditionCalculationInput);
            AddPersistentIgnored(performerActor, targetActor, false, conditionCalculationInput);
        }
        static void AddPersistentIgnored
        (
            ActorInstance performerActor,
            ActorInstance targetActor,
            bool isSourcePerformer,
            ConditionCalculation.Input conditionCalculationInput
        )
        {
            ActorInstance sourceActor = isSourcePerformer ? performerActor : targetActor;
            if (sourceActor != null)
            {
                foreach (IActorContainer container in sourceActor.Containers)
                {
                    foreach (TokenIgnoreDefinition tokenIgnore in container.PersistentTokenIgnores)
                    {
                        // A rule applies on this pass when its source flag matches the side whose
                        // containers are being read. It is added to whichever actors the rule's
                        // own flags select, and removed from them when its conditions are unmet.
                        if (tokenIgnore.m_IsInstanceSourcePerformer == isSourcePerformer ||
                            tokenIgnore.m_IsInstanceSourceTarget == !isSourcePerformer)
                        {
                            AddIgnored(performerActor, tokenIgnore.m_IsInstanceAddedToPerformer, targetActor, tokenIgnore.m_IsInstanceAddedToTarget, conditionCalculationInput, true, tokenIgnore);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Conditions are evaluated once, and the single result is used for both actors.
        /// </summary>
        static void AddIgnored(ActorInstance performerActor, bool addToPerformer, ActorInstance targetActor, bool addToTarget, ConditionCalculation.Input conditionCalculationInput, bool removeIfConditionNotMet, TokenIgnoreDefinition tokenIgnore)
        {
            bool isConditionMet = true;
            isConditionMet &= ConditionCalculation.IsAllConditionsMet(tokenIgnore.AllConditions, conditionCalculationInput);
            isConditionMet &= ConditionCalculation.IsAnyConditionsMet(tokenIgnore.AnyConditions, conditionCalculationInput);
            if (addToPerformer)
            {
                AddIgnored(performerActor, isConditionMet, removeIfConditionNotMet, tokenIgnore);
            }
            if (addToTarget)
            {
                AddIgnored(targetActor, isConditionMet, removeIfConditionNotMet, tokenIgnore);
            }
        }
        /// <summary>
        /// A null actor is skipped. A met rule is added. An unmet rule is removed only when
        /// removeIfConditionNotMet is set; otherwise the container keeps its current state.
        /// </summary>
        static void AddIgnored(ActorInstance actor, bool isConditionMet, bool removeIfConditionNotMet, TokenIgnoreDefinition tokenIgnore)
        {
            if (actor != null)
            {
                if (isConditionMet)
                {
                    actor.TokenContainer.AddCalculationTokenIgnore(tokenIgnore);
                }
                else if (removeIfConditionNotMet)
                {
                    actor.TokenContainer.RemoveCalculationTokenIgnore(tokenIgnore);
                }
            }
        }
    }

    /// <summary>
    /// A library element keyed by m_Id. Its CSV handler fills only the any/all condition lists, and
    /// any other key returns false.
    /// </summary>
    public class TokenIgnoreDefinition : Library.ILibraryElement<string>
    {
        public readonly string m_Id;
        public readonly List<TokenType> m_IgnoredTokenTypes;
        public readonly IReadOnlyList<string> m_IgnoredTokenIds;
        public readonly bool m_IsVisible;
        List<ConditionDefinition> m_AnyConditions;
        List<ConditionDefinition> m_AllConditions;
        public readonly bool m_IsInstanceSourcePerformer;
        public readonly bool m_IsInstanceSourceTarget;
        public readonly bool m_IsInstanceAddedToPerformer;
        public readonly bool m_IsInstanceAddedToTarget;

        public TokenIgnoreDefinition(string id, string csvText)
        {
            m_Id = id;
            m_IgnoredTokenTypes = new List<TokenType>();
            m_IgnoredTokenIds = new List<string>();
            m_AnyConditions = new List<ConditionDefinition>();
            m_AllConditions = new List<ConditionDefinition>();

            Utils.CsvUtils.ParseText(csvText, m_Id, this, true,
                (string key, string[] cells) =>
                {
                    bool success = false;
                    switch (key)
                    {
                        case "any_conditions":
                            success = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_AnyConditions);
                            break;
                        case "all_conditions":
                            success = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_AllConditions);
                            break;
                    }
                    return success;
                }
            );
        }
        public void Init()
        {

        }
        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }
        public string GetKey()
        {
            return m_Id;
        }
        public bool Validate()
        {
            return true;
        }
        public IReadOnlyList<ConditionDefinition> AllConditions
        {
            get { return m_AllConditions; }
        }
        public IReadOnlyList<ConditionDefinition> AnyConditions
        {
            get { return m_AnyConditions; }
        }
        /// <summary>
        /// A rule is usable on a container instance only when at least one source side and at least
        /// one receiving side are flagged.
        /// </summary>
        public bool IsValidOnActorContainerInstance
        {
            get
            {
                return (m_IsInstanceSourcePerformer || m_IsInstanceSourceTarget) &&
                    (m_IsInstanceAddedToPerformer || m_IsInstanceAddedToTarget);
            }
        }
    }
}
