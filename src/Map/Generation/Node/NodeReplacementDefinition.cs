/*
 * One replacement rule: a source node type, the type it is replaced with, lists of bark override
 * node types and preferred actor data ids, and a visibility flag that starts true. The readonly
 * fields are filled by CsvUtils.ParseText from the definition's CSV text.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Generation.Node
{
    public class NodeReplacementDefinition : SerializedLibraryElement<NodeReplacementDefinition>
    {
        public readonly NodeType m_FromNodeType;
        public readonly NodeType m_ToNodeType;
        public readonly List<NodeType> m_NodeExitBarkOverrideNodeTypes;
        public readonly List<string> m_NodeExitBarkPreferredActorDataIds;
        public readonly bool m_IsVisible = true;

        public NodeReplacementDefinition( string id, string csvText ) : base(id)
        {
            // No row handler is passed, so parsing relies on CsvUtils alone to fill the fields.
            CsvUtils.ParseText( csvText, id, this, true, null );
        }

        public void Init()
        {
            
        }

        /// <summary>
        /// All three checks run regardless of earlier failures, so one definition can log several
        /// errors, each tagged with its id.
        /// </summary>
        public override bool Validate()
        {
            bool isValid = true;

            if (m_FromNodeType == null)
            {
                Debug.LogError($"NodeReplacement: [{m_Id}] Missing m_FromNodeType");
            }
            
            if (m_ToNodeType == null)
            {
                Debug.LogError($"NodeReplacement: [{m_Id}] Missing m_ToNodeType");
            }

            if (m_FromNodeType == m_ToNodeType)
            {
                Debug.LogError($"NodeReplacement: [{m_Id}] m_FromNodeType is the same as  m_ToNodeType");
            }
            
            return isValid;
        }
    }
}
