/*
 * One unlock, keyed by its id string and also identified by that string's hash, with requirement
 * ids and a cost reference filled from the resource text by CsvUtils. Its cost definition is
 * resolved only when Init runs.
 */
using System.Collections.Generic;
using Assets.Code.Cost;
using Assets.Code.Library;
using Assets.Code.Utils;

namespace Assets.Code.Unlock
{
    public class UnlockDefinition : ILibraryElement<string>
    {
        public readonly string m_Id;
        public readonly string m_CostId;

        private readonly List<string> m_RequirementIds;
        private CostDefinition m_CostDefinition;


        public UnlockDefinition(string id, string csvText)
        {
            m_Id = id;
            Id = m_Id.GetHashCode();

            m_RequirementIds = new List<string>();

            CsvUtils.ParseText(csvText, id, this);
        }

        public void Init()
        {
            // Falls back to the unlock's own id when no cost id was parsed, so an unlock and its
            // cost can share one id.
            m_CostDefinition = SingletonMonoBehaviour<Library<string, CostDefinition>>.Instance.GetLibraryElement(m_CostId != null ? m_CostId : m_Id);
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

        public IReadOnlyList<string> RequirementIds => m_RequirementIds;
        public int Id { get; }
        public CostDefinition CostDefinition => m_CostDefinition;
    }
}
