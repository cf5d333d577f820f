/*
 * Resolves the node replacement ids listed in one CSV row into definitions from the node
 * replacement library and appends them to a caller's list.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Generation.Node
{
    public static class NodeReplacementParse
    {
        public const string CSV_KEY_NODE_REPLACEMENTS = "node_replacements";
        
        /// <summary>
        /// Reading starts at index 1, so the first cell is skipped. An id the library doesn't
        /// return is logged and skipped without stopping the loop. The result is true if at least
        /// one id resolved, so a row with only its first cell returns false.
        /// </summary>
        public static bool ParseTextIntoNodeReplacements(string[] cells, Type type, string id, List<NodeReplacementDefinition> destinationNodeReplacements)
        {
            bool succeeded = false;

            for (int i = 1; i < cells.Length; i++)
            {
                string nodeReplacementId = cells[i];
                NodeReplacementDefinition nodeReplacement =
                    SingletonMonoBehaviour<Library<string, NodeReplacementDefinition>>.Instance.GetLibraryElement(nodeReplacementId);
                if ( nodeReplacement != null)
                {
                    destinationNodeReplacements.Add(nodeReplacement);
                    succeeded = true;
                }
                else
                {
                    ValidationCheckUtils.LogValidationFail(type.Name + ": " + id + " has missing node replacement with id: " + nodeReplacementId);
                }
            }
            
            return succeeded;
        }
    }
}
