/*
 * Registers, in the constructor, ten dependencies from one dependee value, each setting a
 * different flag to "true": the four load and save disables, the create-profile and
 * intro-cinematic disables, skipping the prologue, the boss and full unlock profile tests, and all
 * tutorials. The instance holds no state; its only effect is the AddDependency calls made on the
 * dependee.
 */
namespace Assets.Code.Utils
{
	public class TextBasedEditorPrefDependencyDescriptorEnableSuperProfile
	{
		public TextBasedEditorPrefDependencyDescriptorEnableSuperProfile(TextBasedEditorPrefsBaseType dependee, string dependeeValue)
		{
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.DISABLE_LOAD_RUN, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.DISABLE_SAVE_RUN, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.DISABLE_LOAD_PROFILE, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.DISABLE_SAVE_PROFILE, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.DISABLE_CREATE_PROFILE, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.DISABLE_INTRO_CINEMATIC, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.RUN_TEST_SKIP_PROLOGUE, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.PROFILE_TEST_BOSS_UNLOCKS, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_UNLOCKS, "true");
			dependee.AddDependency(dependeeValue, TextBasedEditorPrefsBaseType.TEST_ALL_TUTORIALS, "true");
		}
	}
}
