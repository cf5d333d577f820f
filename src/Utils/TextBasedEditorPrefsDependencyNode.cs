/*
 * Pairs an editor pref with the string value to set on it; TextBasedEditorPrefsDependencyParser
 * applies such pairs through SetValue.
 */
namespace Assets.Code.Utils
{
    public class TextBasedEditorPrefsDependencyNode
    {

        public TextBasedEditorPrefsBaseType m_Dependency;
        public string m_DependencyValue;

        public TextBasedEditorPrefsDependencyNode(TextBasedEditorPrefsBaseType dependency, string dependencyValue)
        {
            m_Dependency = dependency;
            m_DependencyValue = dependencyValue;
        }

    }
}
