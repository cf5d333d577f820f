/*
 * A trinket set bonus parsed from CSV text. Init looks up external buffs and actor effects in the
 * global libraries, by explicit id or else the set's own id, and attaches whichever are found as
 * children of one DataContainer, which TrinketItemInventory attaches when the set is active. That
 * container carries no data until Init has run.
 */
using Assets.Code.Buff;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Actor;

namespace Assets.Code.Trinket
{
    public class TrinketSetDefinition : ILibraryElement<string>
    {
        public readonly string m_Id;
        private DataContainer m_DataContainer;

        private readonly string m_ExternalBuffsId;
        private DataExternalBuffs m_DataExternalBuffs;

        private readonly string m_ActorDataEffectId;
        private ActorDataEffects m_ActorDataEffects;

        /// <summary>
        /// Only reachable through the parsing constructor, which chains here so the container
        /// exists before parsing.
        /// </summary>
        private TrinketSetDefinition()
        {
            m_DataContainer = new DataContainer();
        }

        public TrinketSetDefinition(string id, string csvText) : this()
        {
            m_Id = id;
            CsvUtils.ParseText(csvText, id, this);
        }

        public void Init()
        {
            // A set with id "s" and no external buffs id looks up "s"; an empty lookup simply
            // leaves that part out of the container.
            string externalBuffId = m_ExternalBuffsId != null ? m_ExternalBuffsId : m_Id;
            m_DataExternalBuffs = SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.Instance.GetLibraryElement(externalBuffId);
            if (m_DataExternalBuffs != null)
            {
                m_DataContainer.AddChild(m_DataExternalBuffs);
            }

            string effectDataId = m_ActorDataEffectId != null ? m_ActorDataEffectId : m_Id;
            m_ActorDataEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(effectDataId);
            if(m_ActorDataEffects != null)
            {
                m_DataContainer.AddChild(m_ActorDataEffects);
            }
        }

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        /// <summary>
        /// No ids are checked, so a link that resolved to nothing only leaves its part out of
        /// DataContainer.
        /// </summary>
        public bool Validate()
        {
            // Always valid...
            return true;
        }

        public DataContainer DataContainer { get { return m_DataContainer; } }
        public DataExternalBuffs DataExternalBuffs { get { return m_DataExternalBuffs; } }
        public ActorDataEffects ActorDataEffects { get { return m_ActorDataEffects; } }
    }
}
