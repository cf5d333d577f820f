/*
 * Collects the skill-effect and external-buff data of chosen torch levels under one TORCH-sourced
 * container, so an actor can reference them as a single unit; Clear empties it.
 */
using Assets.Code.Data;
using Assets.Code.Source;

namespace Assets.Code.Torch
{
    public class TorchActorData
    {
        // Copy in the data that actor can reference to be managed
        private DataContainer m_ActorData;

        public TorchActorData()
        {
            m_ActorData = new DataContainer(SourceType.TORCH);
        }

        /// <summary>
        /// Adds only the parts the level actually resolved in its Init; a level with neither adds
        /// nothing.
        /// </summary>
        public void AddDefinition(TorchLevelDefinition torchLevelDefinition)
        {
            if (torchLevelDefinition.ActorDataSkillEffects != null)
            {
                m_ActorData.AddChild(torchLevelDefinition.ActorDataSkillEffects);
            }

            if (torchLevelDefinition.ActorDataExternalBuffs != null)
            {
                m_ActorData.AddChild(torchLevelDefinition.ActorDataExternalBuffs);
            }
        }

        public void Clear()
        {
            m_ActorData.Clear();
        }

        public DataContainer ActorData { get { return m_ActorData; } }
    }
}
