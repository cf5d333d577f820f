/*
 * Registers one dependency at construction by passing the dependee value and the dependent pref
 * with its value to the dependee's AddDependency; the object keeps no state.
 */
namespace Assets.Code.Utils
{
	public class TextBasedEditorPrefDependencyDescriptor
	{
		public TextBasedEditorPrefDependencyDescriptor(TextBasedEditorPrefsBaseType dependee, string dependeeValue, TextBasedEditorPrefsBaseType dependent, string dependentValue)
		{
			dependee.AddDependency(dependeeValue, dependent, dependentValue);
		}
	}
}
