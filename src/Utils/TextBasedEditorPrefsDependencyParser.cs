/*
 * Applies dependency nodes in breadth-first waves, setting each pref to its node's value. If a
 * SetValue triggers another ApplyDependencies call, m_SearchInProgress turns that nested call into
 * a queue append. The outer loop then processes the queued nodes in its next wave. Within one
 * top-level call each pref is set at most once, so cycles end.
 */
using System.Collections.Generic;

namespace Assets.Code.Utils
{
    public class TextBasedEditorPrefsDependencyParser: Singleton<TextBasedEditorPrefsDependencyParser>
    {
        /// <summary>
        /// Prefs already set in this run; for a pref reached by several nodes, the first one
        /// processed decides the value.
        /// </summary>
        HashSet<TextBasedEditorPrefsBaseType> m_ChangedEditorPrefs = new HashSet<TextBasedEditorPrefsBaseType>();
        List<TextBasedEditorPrefsDependencyNode> m_NodesToProcess = new List<TextBasedEditorPrefsDependencyNode>();
        List<TextBasedEditorPrefsDependencyNode> m_NodesBeingProcessed = new List<TextBasedEditorPrefsDependencyNode>();

        bool m_SearchInProgress;

        public void ApplyDependencies(List<TextBasedEditorPrefsDependencyNode> dependencyList)
        {
            if (dependencyList != null)
            {
                // Nested calls made while a search is running are queued instead of recursing.
                if(m_SearchInProgress)
                {
                    m_NodesToProcess.AddRange(dependencyList);
                    return;
                }
                m_SearchInProgress = true;

                m_ChangedEditorPrefs.Clear();
                m_NodesToProcess.Clear();
                // Between runs this list is the empty queue left over from the last swap, so it
                // holds only the new nodes.
                m_NodesBeingProcessed.AddRange(dependencyList);
                // Discover all the dependencies greedily
                while (m_NodesBeingProcessed.Count > 0)
                {
                    foreach (var node in m_NodesBeingProcessed)
                    {
                        if (!m_ChangedEditorPrefs.Contains(node.m_Dependency))
                        {
                            m_ChangedEditorPrefs.Add(node.m_Dependency);
                            node.m_Dependency.SetValue(node.m_DependencyValue);
                        }
                    }
                    // Nested calls append to m_NodesToProcess, a different list from the one being
                    // enumerated, so iteration is never disturbed.
                    m_NodesBeingProcessed = m_NodesToProcess;
                    m_NodesToProcess = new List<TextBasedEditorPrefsDependencyNode>(); // Assigning it a new reference is faster than calling clear
                }
                m_SearchInProgress = false;
            }
        }

    }
}
