/*
 * Links one dependee value to four disable flags at once: the constructor registers "true" for the
 * run and profile load and save prefs through four AddDependency calls on the dependee.
 */
namespace Assets.Code.Utils
{
	public class TextBasedEditorPrefDependencyDescriptorDisableSaveLoad
	{
		public TextBasedEditorPrefDependencyDescriptorDisableSaveLoad(TextBasedEditorPrefsBaseType dependee, string dependeeValue)
		{
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.DISABLE_LOAD_RUN, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.DISABLE_SAVE_RUN, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.DISABLE_LOAD_PROFILE, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.DISABLE_SAVE_PROFILE, "true");
		}
	}
}
